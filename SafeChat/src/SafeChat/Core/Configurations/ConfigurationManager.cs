/*
 * Chooses the settings object on each GetCurrent call and returns a new instance every time. The
 * process variable SAFECHAT_ENVIRONMENT equal to "Local" wins first. Next, the environment saved
 * in user settings selects Sales or Office. Any other value, including null or empty, gives
 * Production, so Test and UAT are never returned here.
 */
using Core.Config;
using SafeChat.Core.Helpers;
using SafeChat.DataAccess.Managers;
using SafeChat.Services;

namespace SafeChat.Core.Configurations
{
    public class ConfigurationManager : IConfigurationManager
    {
        private IUserSettingsService userSettingsService;

        public ConfigurationManager(IUserSettingsService userSettingsService)
        {
            this.userSettingsService = userSettingsService;
        }

        public IConfigurations GetCurrent()
        {
            // 0) This machine's server stand-in, chosen by the process environment
            if (System.Environment.GetEnvironmentVariable("SAFECHAT_ENVIRONMENT") == "Local")
                return new LocalConfigurations();

            // 1) Passing Env Config via Preferences during Login
            if (!string.IsNullOrEmpty(userSettingsService.UserSettings.Environment) &&
                userSettingsService.UserSettings.Environment.Equals(AuthConstants.EnvironmentSales))
                return new SalesConfigurations();

            // Equals compares ordinally and case-sensitively, so a saved value that differs from
            // AuthConstants only in case falls through to Production.
            if (!string.IsNullOrEmpty(userSettingsService.UserSettings.Environment) &&
                userSettingsService.UserSettings.Environment.Equals(AuthConstants.EnvironmentOffice))
                return new OfficeConfigurations();
            
            // By default use Production Config
            return new ProductionConfigurations();
        }
    }
}
