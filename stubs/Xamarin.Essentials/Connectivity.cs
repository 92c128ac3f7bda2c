// Stand-in for Xamarin.Essentials' Connectivity (device build): the network is on until the device
// screen switches it off (`offline` / `online` call SetNetworkAccess).

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public static class Connectivity
    {
        public static NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        /// <summary>Stand-in only: the device's network switch (the device screen's `offline`/`online`).</summary>
        public static void SetNetworkAccess(NetworkAccess access) => NetworkAccess = access;
    }
}
