/*
 * Contract for checking connectivity, either at once or asynchronously, and for registering a
 * change callback.
 */
using Microsoft.Maui.Networking;

namespace Universal.Services
{
    public interface IConnectivityService
    {
        public bool GetConnectivity();
        public Task<bool> GetConnectivityAsync();
        public void SetEventHandler(Action<object, ConnectivityChangedEventArgs> connectivityChangedEvent);
    }
}
