// Stand-in for Essentials' MainThread (Microsoft.Maui.ApplicationModel): the stand-in's main thread is StandIn.UiThread.
namespace Microsoft.Maui.ApplicationModel;

public static class MainThread
{
    public static bool IsMainThread => StandIn.UiThread.IsCurrent;

    public static void BeginInvokeOnMainThread(Action action)
    {
        // A posted action that throws is logged, not fatal as on a phone.
        if (IsMainThread)
            action();
        else
            StandIn.UiThread.BeginInvoke(action);
    }

    public static Task InvokeOnMainThreadAsync(Action action) => StandIn.UiThread.InvokeAsync(action);

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<T> func) => StandIn.UiThread.InvokeAsync(func);

    public static Task InvokeOnMainThreadAsync(Func<Task> funcTask) => StandIn.UiThread.InvokeAsync(funcTask).Unwrap();

    public static Task<T> InvokeOnMainThreadAsync<T>(Func<Task<T>> funcTask) => StandIn.UiThread.InvokeAsync(funcTask).Unwrap();
}
