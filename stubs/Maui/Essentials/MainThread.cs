// Stand-in for Essentials' MainThread (Microsoft.Maui.ApplicationModel).
// There is no UI thread here, so every thread is the main thread and each action runs at once on the calling thread
// (what MAUI does when called on the main thread).
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static bool IsMainThread => true;

    public static void BeginInvokeOnMainThread(Action action) => action();

    public static Task InvokeOnMainThreadAsync(Action action)
    {
        action();
        return Task.CompletedTask;
    }

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => Task.FromResult(func());

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => funcTask();

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => funcTask();
}
