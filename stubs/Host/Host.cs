// Stand-in for the Android host: what Android does when the app starts (the Application, then the launcher Activity),
// Firebase's part of a push message and the user's tap on a notification; then the app runs until stopped.
using Android.Runtime;
using Firebase.Messaging;
using Universal.Platforms.Android;

namespace Universal.StandInHost;

public sealed class Host
{
    public MainApplication Application { get; private init; }
    public MainActivity Activity { get; private init; }

    /// <summary>Android starts the process: MainApplication makes the MauiApp and the App, then MainActivity.OnCreate runs
    /// and opens the App's window, on the main thread.</summary>
    public static Host Start() => StandIn.UiThread.InvokeAsync(() =>
    {
        var application = new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer);
        application.OnCreate();
        var activity = new MainActivity();
        activity.PerformCreate(null);
        return new Host { Application = application, Activity = activity };
    }).GetAwaiter().GetResult();

    /// <summary>Firebase hands a push message's data to the app's messaging service.</summary>
    public static void Push(IDictionary<string, string> data) =>
        new AppFirebaseMessagingService().OnMessageReceived(new RemoteMessage(data));

    /// <summary>The user taps the notification shown last: Android hands its intent to MainActivity.</summary>
    public void Tap() => StandIn.Touch.TapNotification(Activity);

    /// <summary>Starts the app and keeps it running; each line "push title|message" on standard input is a push message,
    /// a line "tap" taps the notification shown last.</summary>
    public static void Main()
    {
        var host = Start();
        var stopped = new ManualResetEventSlim();
        Console.CancelKeyPress += (_, e) => { e.Cancel = true; stopped.Set(); };
        AppDomain.CurrentDomain.ProcessExit += (_, _) => stopped.Set();

        string line;
        while (!stopped.IsSet && (line = Console.ReadLine()) != null)
        {
            if (line.StartsWith("push ", StringComparison.Ordinal))
            {
                var parts = line[5..].Split('|');
                var message = parts.Length > 1 ? parts[1] : parts[0];
                Push(new Dictionary<string, string> { ["title"] = parts[0], ["body"] = message, ["message"] = message });
            }
            else if (line == "tap")
                host.Tap();
        }

        stopped.Wait();
    }
}
