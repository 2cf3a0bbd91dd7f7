// Stand-in for AsyncAwaitBestPractices' SafeFireAndForget.
// The task runs on; an exception it ends with is caught, printed and handed to onException.
namespace AsyncAwaitBestPractices;

public static class SafeFireAndForgetExtensions
{
    public static async void SafeFireAndForget(this Task task, Action<Exception> onException = null, bool continueOnCapturedContext = false)
    {
        try
        {
            await task.ConfigureAwait(continueOnCapturedContext);
        }
        catch (Exception ex)
        {
            StandIn.Log.Write($"[fire and forget] {ex.GetType().Name}: {ex.Message}");
            onException?.Invoke(ex);
        }
    }
}
