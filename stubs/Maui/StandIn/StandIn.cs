// Stand-in only (no MAUI counterpart): what the stand-ins print, the answers a test queues for dialogs, and a user's tap
// (on a view or a notification).
using Microsoft.Maui.Controls;

namespace StandIn;

/// <summary>Everything the stand-ins print goes through here: one line to Console.Out.</summary>
public static class Log
{
    static readonly object Gate = new();

    public static void Write(string line)
    {
        line = (line ?? "").Replace("\r", " ").Replace("\n", " ");
        lock (Gate)
            Console.Out.WriteLine(line);
    }
}

/// <summary>The phone's main thread: one thread that runs the work handed to it one piece at a time, in order. What it runs
/// goes on there after each await; an exception that would end the app on the phone is printed as "[crash] ..." instead.</summary>
public sealed class UiThread : SynchronizationContext
{
    static readonly UiThread Context = new();
    static readonly System.Collections.Concurrent.BlockingCollection<Action> Work = new();
    static readonly Thread Main = StartMain();

    static Thread StartMain()
    {
        var main = new Thread(() =>
        {
            SetSynchronizationContext(Context);
            foreach (var work in Work.GetConsumingEnumerable())
                work();
        }) { IsBackground = true, Name = "main" };
        main.Start();
        return main;
    }

    public static bool IsCurrent => Thread.CurrentThread == Main;

    /// <summary>Runs the action on the main thread later; what it throws is a crash.</summary>
    public static void BeginInvoke(Action action) => Work.Add(() =>
    {
        try
        {
            action();
        }
        catch (Exception e)
        {
            Log.Write($"[crash] {e.GetType().Name}: {e.Message}");
        }
    });

    /// <summary>Runs the function on the main thread and hands back its result, or what it threw, to the caller.</summary>
    public static Task<T> InvokeAsync<T>(Func<T> func)
    {
        if (IsCurrent)
        {
            try { return Task.FromResult(func()); }
            catch (Exception e) { return Task.FromException<T>(e); }
        }
        var result = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Work.Add(() =>
        {
            try { result.SetResult(func()); }
            catch (Exception e) { result.SetException(e); }
        });
        return result.Task;
    }

    public static Task InvokeAsync(Action action) => InvokeAsync(() => { action(); return true; });

    /// <summary>Runs the action on the main thread and waits for it (a caller on the main thread runs it at once).</summary>
    public static void Invoke(Action action) => InvokeAsync(action).GetAwaiter().GetResult();

    public override void Post(SendOrPostCallback d, object state) => BeginInvoke(() => d(state));

    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));

    public override SynchronizationContext CreateCopy() => this;
}

/// <summary>Answers for alerts, action sheets, prompts (and the other dialogs the stand-ins show), taken in order.
/// Without a queued answer a dialog answers as a user who presses cancel.</summary>
public static class Dialogs
{
    static readonly Queue<object> Answers = new();

    public static void Enqueue(object answer)
    {
        lock (Answers)
            Answers.Enqueue(answer);
    }

    public static bool TryDequeue(out object answer)
    {
        lock (Answers)
            return Answers.TryDequeue(out answer);
    }

    public static void Clear()
    {
        lock (Answers)
            Answers.Clear();
    }
}

/// <summary>What a user's finger does to a view: a button is pressed, released and clicked; any other view runs its tap
/// gesture recognizers, on the main thread. A disabled or invisible view ignores it.</summary>
public static class Touch
{
    public static void Tap(VisualElement view) => UiThread.Invoke(() =>
    {
        if (!view.IsEnabled || !view.IsVisible)
            return;
        switch (view)
        {
            case Button button:
                button.SendPressed();
                button.SendReleased();
                button.SendClicked();
                break;
            case ImageButton imageButton:
                imageButton.SendPressed();
                imageButton.SendReleased();
                imageButton.SendClicked();
                break;
            case View v:
                foreach (var tap in v.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                    tap.SendTapped(v);
                break;
        }
    });

    /// <summary>A tap on the notification shown last: Android hands its content intent to the activity, which runs already
    /// and is single-top (MainActivity), through OnNewIntent on the main thread. No notification shown, nothing happens.</summary>
    public static void TapNotification(Android.App.Activity activity)
    {
        if (Android.App.NotificationManager.Shared.Last?.ContentIntent is { } sent)
            UiThread.Invoke(() => activity.PerformNewIntent(sent.Intent));
    }
}
