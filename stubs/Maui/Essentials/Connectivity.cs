// Stand-in for Essentials' Connectivity (Microsoft.Maui.Networking).
// The phone is on the internet unless a test says otherwise (StandIn.Network).
namespace Microsoft.Maui.Networking;

public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

public interface IConnectivity
{
    NetworkAccess NetworkAccess { get; }
    event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
}

public class ConnectivityChangedEventArgs : EventArgs
{
    public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

    public NetworkAccess NetworkAccess { get; }
}

public static class Connectivity
{
    public static IConnectivity Current => Implementation;

    internal static readonly ConnectivityImplementation Implementation = new();

    internal sealed class ConnectivityImplementation : IConnectivity
    {
        /// <summary>
        /// Starts at Internet whatever the machine's real network, and changes only through Change,
        /// unlike MAUI, which reports the device's actual access.
        /// </summary>
        public NetworkAccess NetworkAccess { get; private set; } = NetworkAccess.Internet;

        public event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        internal void Change(NetworkAccess access)
        {
            if (access == NetworkAccess)
                return;
            NetworkAccess = access;
            StandIn.Log.Write($"[network] {access}");
            ConnectivityChanged?.Invoke(this, new ConnectivityChangedEventArgs(access));
        }
    }
}
