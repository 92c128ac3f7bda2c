/*
 * Reports a connection only when connectivity is allowed (true at start) and Xamarin.Essentials
 * sees internet access.
 */
using Gallenex.Mobile.Core.Interfaces;
using Xamarin.Essentials;

namespace Gallenex.Mobile.Core.Services
{
    public class ConnectionService : IConnection
    {
        public bool IsConnected => AllowConnectivity && Connectivity.NetworkAccess == NetworkAccess.Internet;

        public bool AllowConnectivity { get; set; } = true;
    }
}
