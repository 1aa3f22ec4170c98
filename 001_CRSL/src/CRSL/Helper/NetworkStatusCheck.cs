using System.Net.NetworkInformation;

namespace CRSL.Helper
{
    public static class NetworkStatusCheck
    {
        /// <summary>
        /// True when a network interface other than loopback is up.
        /// </summary>
        public static bool IsConnectedStatus => NetworkInterface.GetIsNetworkAvailable();
    }
}
