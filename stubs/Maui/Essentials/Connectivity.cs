// Stand-in for Microsoft.Maui.Networking (the served Essentials throws on plain net10.0).
namespace Microsoft.Maui.Networking;

public class ConnectivityChangedEventArgs : EventArgs { }
