// Stand-in only (no MAUI counterpart): what the stand-ins print, the answers a test queues for dialogs, and a user's tap.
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

/// <summary>The phone's main thread runs one thing at a time: the host holds it while Android starts the app, and work
/// handed to the main thread from other threads waits until then. What a thread that <see cref="Enter"/>s it starts
/// keeps it after each await; an exception that would end the app on the phone is printed as "[crash] ..." instead.</summary>
public sealed class UiThread : SynchronizationContext
{
    public static readonly object Gate = new();
    static readonly UiThread Context = new();

    public static void Enter() => SetSynchronizationContext(Context);

    public override void Post(SendOrPostCallback d, object state) => ThreadPool.QueueUserWorkItem(_ => Run(d, state));

    public override void Send(SendOrPostCallback d, object state) => Run(d, state);

    public override SynchronizationContext CreateCopy() => this;

    static void Run(SendOrPostCallback d, object state)
    {
        var previous = Current;
        SetSynchronizationContext(Context);
        try
        {
            d(state);
        }
        catch (Exception e)
        {
            Log.Write($"[crash] {e.GetType().Name}: {e.Message}");
        }
        finally
        {
            SetSynchronizationContext(previous);
        }
    }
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
/// gesture recognizers. A disabled or invisible view ignores it.</summary>
public static class Touch
{
    public static void Tap(VisualElement view)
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
    }
}
