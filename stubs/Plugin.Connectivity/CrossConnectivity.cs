// Stands in for the Plugin.Connectivity package (Xam.Plugin.Connectivity): reports the device's
// network state, which the device stand-in sets through NetworkState.
namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        /// <summary>"wifi" (default), "cellular" or "none".</summary>
        public static string NetworkState { get; set; } = "wifi";

        public static IConnectivity Current { get; } = new ConnectivityImplementation();

        class ConnectivityImplementation : IConnectivity
        {
            public bool IsConnected => NetworkState != "none";
        }
    }
}

namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}
