/*
 * Hands out the settings for the environment in use.
 */
using Core.Config;

namespace SafeChat.Core.Configurations
{
    public interface IConfigurationManager
    {
        IConfigurations GetCurrent();
    }
}
