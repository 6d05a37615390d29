/*
 * Holds the one app version string that every environment's settings report.
 */
namespace Core.Config
{
    public static class CommonConfigurations
    {
        public static string Version => "2.7.1";
    }
}
