/*
 * Answers whether the app can reach its API by combining the platform's network-access state with
 * a ping through SharedClient. GetConnectivity checks once and pings synchronously.
 * GetConnectivityAsync returns at once when internet access is reported; otherwise it polls that
 * state with a cancellable token kept in _cancellationToken. A later call that finds internet
 * cancels the earlier poll, which then reports connected.
 */
using Microsoft.Maui.Networking;
using Universal.Utilities;
using Universal.WebClients;
using static System.Net.NetworkInformation.NetworkInterface;
using NetworkAccess = Microsoft.Maui.Networking.NetworkAccess;

namespace Universal.Services
{
    /// <summary>
    /// A service...defined by an interface...to test for internet connectivity.
    /// </summary>
    internal class ConnectivityService : IConnectivityService
    {
        IConnectivity _connectivity;
        CancellationTokenSource _cancellationToken;
        public ConnectivityService(IConnectivity connectivity)
        {
            _connectivity = connectivity;
        }

        public void SetEventHandler(Action<object, ConnectivityChangedEventArgs> connectivityChangedEvent)
        {
            _connectivity.ConnectivityChanged += (sender, e) =>
                                                 {
                                                     connectivityChangedEvent(sender, e);
                                                 };
        }

        /// <summary>
        /// Ping the application API endpoint.
        /// </summary>
        /// <returns></returns>
        public bool GetConnectivity()
        {
            if (_connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                return false;
            }

            return PingCheck();
        }

        /// <summary>
        /// Asynchronously determines connectivity and repeatidly checks every 1/2 second up to
        /// 5 times.
        /// </summary>
        /// <returns></returns>
        public async Task<bool> GetConnectivityAsync()
        {
            if (_connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Stops any poll still running from an earlier call, and that poll then returns
                // true.
                _cancellationToken?.Cancel();

                return true;
            }

            // The new source replaces the field, so a later call can cancel only the latest poll.
            _cancellationToken = new();
            return await RetryConnectivityAsync(_cancellationToken.Token).ConfigureAwait(false);
        }

        /// <summary>
        /// Repeatidly check of connection.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        async Task<bool> RetryConnectivityAsync(CancellationToken token)
        {
            var counter = 5;

            // counter-- > 0 passes for 5, 4, 3, 2 and 1, giving at most five 500 ms waits, about
            // 2.5 seconds, before giving up.
            while (!token.IsCancellationRequested && counter-- > 0 && _connectivity.NetworkAccess != NetworkAccess.Internet)
            {
                try
                {
                    // Cancellation throws here, and catching it lets the loop end on its next
                    // condition check.
                    await Task.Delay(500, token);
                }
                catch (OperationCanceledException) { }
            }
            
            // A cancelled token means a newer call saw internet access, so it counts as connected
            // without a ping.
            var isConnected = token.IsCancellationRequested;
            
            // When access appears within the window, the API ping gives the final answer;
            // otherwise the result is false.
            if (!isConnected && _connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                isConnected = await PingCheckAsync();
            }

            return isConnected;
        }

        /// <summary>
        /// Ping the application API endpoint to determine connectiviy.
        /// </summary>
        /// <returns></returns>
        static bool PingCheck()
        {
            try
            {
                // Blocks the caller until the ping completes; any exception is logged and read as
                // no connectivity.
                return  SharedClient.PingApi().GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);

                return false;
            }
        }

        /// <summary>
        /// Ping the application API endpoint to determine connectiviy asynchronously.
        /// </summary>
        /// <returns></returns>
        static async Task<bool> PingCheckAsync()
        {
            try
            {
                return await SharedClient.PingApi();
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);

                return false;
            }
        }
    }
}
