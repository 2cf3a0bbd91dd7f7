// Stand-in for Essentials' MainThread (Microsoft.Maui.ApplicationModel).
// There is no UI thread here, so every thread is the main thread and each action runs on the calling thread (what MAUI
// does when called on the main thread), one at a time, and not while the host is starting the app (StandIn.UiThread).
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static bool IsMainThread => true;

    public static void BeginInvokeOnMainThread(Action action) => Run(action);

    public static Task InvokeOnMainThreadAsync(Action action)
    {
        Run(action);
        return Task.CompletedTask;
    }

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => Task.FromResult(Run(func));

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => Run(funcTask);

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => Run(funcTask);

    static void Run(Action action)
    {
        lock (StandIn.UiThread.Gate)
            action();
    }

    static T Run<T>(Func<T> func)
    {
        lock (StandIn.UiThread.Gate)
            return func();
    }
}
