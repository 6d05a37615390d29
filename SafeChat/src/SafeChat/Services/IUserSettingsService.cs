/*
 * Holds and saves user settings and profile; the login check receives the device, authentication
 * and crypto services as arguments.
 */
namespace SafeChat.Services
{
    public interface IUserSettingsService
    {
        UserSettings UserSettings { get; }

        UserProfile UserProfile { get; }
        void Save(UserSettings userSettings);
        void Save(UserProfile userProfile);
        bool isLoggedIn(IDeviceInfoService deviceInfo, IAuthenticationService authService, ICryptoService cryptoService);
    }
}
