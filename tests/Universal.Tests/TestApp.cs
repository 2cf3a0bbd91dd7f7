using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Universal.Events;
using Universal.ViewModels;
using Universal.WebClients;
using Universal.StandInHost;
using Universal.StandInServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Universal.Tests;

/// <summary>
/// The stand-in server on a free port and a fresh device folder, set up before anything of the app is touched; the app
/// itself started once in this process through the host, as the program starts it.
/// </summary>
public static class TestApp
{
    static readonly string[] UrlSettings = ["UNIVERSAL_API_URL", "UNIVERSAL_IMAGE_URL", "UNIVERSAL_PASSWORD_URL", "UNIVERSAL_IDENTITY_URL"];

    public static Server Server { get; }

    /// <summary>The app as the host started it (its Android activity).</summary>
    public static Host Started { get; private set; }
    public static string DeviceFolder { get; }

    // Before any test touches the app: its settings and device folder are read once, at first use.
    [System.Runtime.CompilerServices.ModuleInitializer]
    internal static void SetUp() => System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(TestApp).TypeHandle);

    static TestApp()
    {
        DeviceFolder = Directory.CreateTempSubdirectory("universal-device-").FullName;
        // Set before the app first asks for its data folder, which then lies in DeviceFolder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DeviceFolder);
        // Wrapped before the app prints anything, so Printed holds every line.
        Console.SetOut(new PrintedLines(Console.Out));
        Server = Server.Start();
        foreach (var setting in UrlSettings)
            Environment.SetEnvironmentVariable(setting, Server.BaseUrl);
    }

    /// <summary>The app, started once and shown with its shell.</summary>
    public static AppShell Shell
    {
        get
        {
            Started ??= Host.Start();
            // Waits for the first window to hold the shell with a page shown.
            Until(() => Application.Current?.Windows.FirstOrDefault()?.Page is AppShell { CurrentPage: not null });
            return (AppShell)Application.Current.Windows[0].Page;
        }
    }

    /// <summary>The member signed in: unless already, signs out whoever is signed in, then signs the member in as the SignIn
    /// page does (SignInVM checks the card and password with the server, then AppShell.OnSignIn) without keeping the login;
    /// returns once SignInMessage is sent.</summary>
    public static AppShell SignIn(string card, string password)
    {
        var shell = Shell;
        if (shell.SignedIn && shell.CardMemberUser?.CardNumber == card)
            return shell;
        if (shell.SignedIn)
            OnMainThread(shell.OnSignOut);
        using var sent = new ManualResetEventSlim();
        var recipient = new object();
        WeakReferenceMessenger.Default.Register<SignInMessage>(recipient, (_, _) => sent.Set());
        try
        {
            // RememberMe false, so this sign-in saves no login on the device.
            var vm = new SignInVM { UserNameInput = card, PasswordInput = password, RememberMe = false };
            // CompleteSignIn runs only if AuthenticateUser succeeds.
            var signedIn = MainThread.InvokeOnMainThreadAsync(async () => await vm.AuthenticateUser() && await vm.CompleteSignIn());
            if (!signedIn.GetAwaiter().GetResult() || !sent.Wait(10_000))
                throw new InvalidOperationException($"{card} was not signed in");
        }
        finally
        {
            WeakReferenceMessenger.Default.Unregister<SignInMessage>(recipient);
        }
        return shell;
    }

    /// <summary>Gives a new device this process's secure storage, where Encryption keeps the install's key: a login that a test
    /// saves there with Encryption is then that device's own.</summary>
    public static void ShareSecureStorage(string device)
    {
        // Called first so the key file exists before the copy. File.Copy throws when the device
        // already holds one, so this is called once per device.
        Universal.Utilities.Encryption.Encrypt("key"); // the key is made at first use
        var storage = Directory.CreateDirectory(Path.Combine(device, "SecureStorage")).FullName;
        foreach (var file in Directory.GetFiles(Path.Combine(DeviceFolder, "SecureStorage")))
            File.Copy(file, Path.Combine(storage, Path.GetFileName(file)));
    }

    /// <summary>A member's points as the server has them now (Alice's by default): other tests spend them.</summary>
    public static int Points(string cardNumber = "636326033300000011") =>
        int.Parse(Universal.WebClients.SharedClient.GetCurrentPoints(cardNumber).GetAwaiter().GetResult());


    static readonly List<string> _printed = new();

    /// <summary>The lines the app printed in this process (the stand-ins' [toast], [alert], [navigate] ...), oldest first.</summary>
    public static string[] Printed { get { lock (_printed) return _printed.ToArray(); } }

    // Console.Out as it was, keeping a copy of each line written.
    sealed class PrintedLines(TextWriter inner) : TextWriter
    {
        public override System.Text.Encoding Encoding => inner.Encoding;
        /// <summary>
        /// Single characters are forwarded but not kept; only whole WriteLine(string) lines reach
        /// Printed.
        /// </summary>
        public override void Write(char value) => inner.Write(value);
        public override void WriteLine(string value)
        {
            lock (_printed) _printed.Add(value);
            inner.WriteLine(value);
        }
    }

    /// <summary>The page on top: the last one pushed, else the shell's current page.</summary>
    public static Page Top => Shell.Navigation.NavigationStack.LastOrDefault() ?? Shell.CurrentPage;

    /// <summary>Waits until the page on top is a T.</summary>
    public static T Shows<T>() where T : Page
    {
        Until(() => Top is T);
        return (T)Top;
    }

    // Walked on the main thread, which changes the tree.
    public static T Find<T>(Element root, Func<T, bool> match) where T : Element =>
        StandIn.UiThread.InvokeAsync(() => ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>().First(match)).GetAwaiter().GetResult();

    /// <summary>Runs what a test does to the app on its main thread, as the phone runs it, and waits for it.</summary>
    public static void OnMainThread(Action action) => StandIn.UiThread.Invoke(action);

    public static Task OnMainThread(Func<Task> action) => MainThread.InvokeOnMainThreadAsync(action);

    /// <summary>Taps the view while the server holds the answers of the method's route, and hands back what the work queued
    /// behind the tap saw when it ran: a tap that waits for that answer on the main thread holds the work back (a timeout).</summary>
    public static T TapWhileHeld<T>(string method, VisualElement view, Func<T> next)
    {
        // RunContinuationsAsynchronously keeps the waiting test from resuming inline on the main
        // thread.
        var seen = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var release = Server.Hold(method);
        try
        {
            StandIn.UiThread.BeginInvoke(() =>
            {
                // Queued before the tap, so it runs once the tap's handler gives back the main
                // thread. A tap that blocks there on the held answer keeps it from running, and
                // WaitAsync throws after 10 s.
                StandIn.UiThread.BeginInvoke(() => seen.SetResult(next()));
                StandIn.Touch.Tap(view);
            });
            return seen.Task.WaitAsync(TimeSpan.FromSeconds(10)).GetAwaiter().GetResult();
        }
        finally
        {
            // In finally, so a timeout does not leave the route held for later tests.
            release();
        }
    }

    /// <summary>A tap from outside the main thread; false when the main thread did not run it within ten seconds (it was held).</summary>
    public static bool Tapped(VisualElement view) => Task.Run(() => StandIn.Touch.Tap(view)).Wait(10_000);

    /// <summary>The back end (with identity, the identity service) slow to answer: the app's calls wait at a relay, which
    /// hands on the calls of a route, or all from then on, at Answer. Disposed, it points the app back at the server; calls
    /// still waiting then fail, as on a dropped connection. Asked lists the routes called, in order.</summary>
    public sealed class SlowServer : IDisposable
    {
        readonly TcpListener _listener = new(IPAddress.Loopback, 0);
        readonly List<string> _asked = new();
        readonly List<(string Route, TaskCompletionSource<bool> Answered)> _waiting = new();
        readonly bool _identity;
        readonly string _url;
        /// <summary>
        /// Null until a release for all routes. From then on, each new call gets that answer at
        /// once.
        /// </summary>
        bool? _all;

        public SlowServer(bool identity = false)
        {
            _identity = identity;
            _url = identity ? SharedLexisNexisClient._identityUrl : SharedClient._secureWebApiUrl;
            _listener.Start();
            PointAt($"http://127.0.0.1:{((IPEndPoint)_listener.LocalEndpoint).Port}/");
            _ = Relay();
        }

        public string[] Asked { get { lock (_waiting) return _asked.ToArray(); } }

        public void Answer(string route = null) => Release(route, true);

        void Release(string route, bool answered)
        {
            lock (_waiting)
            {
                // ??= keeps the first answer for all routes: Dispose's refusal does not undo an
                // earlier Answer().
                if (route == null)
                    _all ??= answered;
                // Copied so entries can be removed while looping.
                foreach (var call in _waiting.Where(w => route == null || w.Route == route).ToList())
                {
                    call.Answered.TrySetResult(answered);
                    _waiting.Remove(call);
                }
            }
        }

        void PointAt(string url)
        {
            if (_identity) SharedLexisNexisClient._identityUrl = url;
            else SharedClient._secureWebApiUrl = url;
        }

        async Task Relay()
        {
            while (true)
            {
                TcpClient caller;
                try { caller = await _listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; } // stopped
                _ = Task.Run(async () =>
                {
                    using (caller)
                    {
                        // "POST /api/{route} HTTP/1.1" comes first
                        var start = new byte[8192];
                        int read = await caller.GetStream().ReadAsync(start);
                        // The route is the last segment of the request line's path: "POST
                        // /api/GetDeals HTTP/1.1" gives "GetDeals". The request line must arrive
                        // in the first read.
                        string route = System.Text.Encoding.ASCII.GetString(start, 0, read).Split(' ')[1].Split('/').Last();
                        var answered = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
                        lock (_waiting)
                        {
                            _asked.Add(route);
                            if (_all is { } all) answered.SetResult(all);
                            else _waiting.Add((route, answered));
                        }
                        // A refused call is closed unanswered, as a dropped connection would be.
                        if (!await answered.Task)
                            return;
                        using var server = new TcpClient();
                        await server.ConnectAsync(IPAddress.Loopback, Server.Port);
                        // The bytes already read are sent on first, since the copies below start
                        // after them.
                        await server.GetStream().WriteAsync(start.AsMemory(0, read));
                        // Ends when either direction ends; both connections are then closed.
                        await Task.WhenAny(caller.GetStream().CopyToAsync(server.GetStream()), server.GetStream().CopyToAsync(caller.GetStream()));
                    }
                });
            }
        }

        public void Dispose()
        {
            // Pointed back before stopping, so no new call reaches the closed listener.
            PointAt(_url);
            _listener.Stop();
            Release(null, false);
        }
    }

    /// <summary>
    /// Polls every 20 ms on the caller's thread and throws TimeoutException after the given
    /// seconds.
    /// </summary>
    public static void Until(Func<bool> condition, int seconds = 10)
    {
        var watch = Stopwatch.StartNew();
        while (!condition())
        {
            if (watch.Elapsed.TotalSeconds > seconds)
                throw new TimeoutException("the app did not get there");
            Thread.Sleep(20);
        }
    }

    /// <summary>Until the condition holds; a condition that reads a list the app is changing on its own thread reads it again.</summary>
    public static void Eventually(Func<bool> condition, int seconds = 10) =>
        Until(() => { try { return condition(); } catch (InvalidOperationException) { return false; } }, seconds);

    /// <summary>The start's loads done (the stores around the device, the device's id, and Home's deals when Home is on top):
    /// nothing of the start asks the back end any more.</summary>
    public static void StartDone()
    {
        _ = Shell;
        Until(() => Universal.Utilities.LoadedData.initialLocations != null && App.DeviceSpecRepo.TryGetDeviceSpecValue("device_id", out _));
        if (Top is not Universal.Pages.Home home)
            return;
        Until(() => !home.HomeVM.IsWorking);
        // Checked again after a pause, because a second load can start just after the first ends.
        Thread.Sleep(300);
        Until(() => !home.HomeVM.IsWorking);
    }

    /// <summary>Android starts MainActivity anew with the intent (a tap on a notification, a launch after the user left the
    /// app): its OnCreate runs on the main thread and opens a window of its own, closed once <paramref name="whileOpen"/> is
    /// done. False when OnCreate has not returned within 5 s.</summary>
    public static bool StartActivity(Android.Content.Intent intent, Action whileOpen = null)
    {
        // Windows open before; any the activity adds are closed in finally, even after a timeout.
        int windows = Application.Current.Windows.Count;
        try
        {
            if (!StandIn.UiThread.InvokeAsync(() => new MainActivity { Intent = intent }.PerformCreate(null)).Wait(5000))
                return false;
            whileOpen?.Invoke();
            return true;
        }
        finally
        {
            OnMainThread(() =>
            {
                while (Application.Current.Windows.Count > windows)
                    Application.Current.CloseWindow(Application.Current.Windows[^1]);
            });
        }
    }

    /// <summary>Runs the host as its own program (a fresh process and device folder), its output read line by line.</summary>
    public sealed class HostProcess : IDisposable
    {
        readonly Process _process;
        readonly List<string> _lines = new();

        public HostProcess(string apiUrl, string deviceFolder)
        {
            var start = new ProcessStartInfo("dotnet", HostProgram)
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
                UseShellExecute = false,
            };
            foreach (var setting in UrlSettings)
                start.Environment[setting] = apiUrl;
            start.Environment["XDG_DATA_HOME"] = deviceFolder;
            _process = Process.Start(start);
            // Data is null at the end of the output.
            _process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (_lines) _lines.Add(e.Data); };
            _process.BeginOutputReadLine();
        }

        // The host as its own build left it (stubs/Host/bin/<configuration>/<framework>), beside this test build's twin.
        static string HostProgram
        {
            get
            {
                // BaseDirectory ends with a separator, which is trimmed so that Name is the last
                // folder. For <root>/tests/Universal.Tests/bin/Debug/<framework>, five parents up
                // is <root>, and the host is <root>/stubs/Host/bin/Debug/<framework>/Host.dll.
                var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd('/'));
                var root = output.Parent.Parent.Parent.Parent.Parent.FullName;
                return Path.Combine(root, "stubs", "Host", "bin", output.Parent.Name, output.Name, "Host.dll");
            }
        }

        public string[] Lines { get { lock (_lines) return _lines.ToArray(); } }

        public bool Printed(string line, int seconds = 20)
        {
            try { Until(() => Lines.Contains(line), seconds); return true; }
            catch (TimeoutException) { return false; }
        }

        public void Dispose()
        {
            // Kill(true) also ends the host's child processes.
            if (!_process.HasExited)
                _process.Kill(true);
            _process.Dispose();
        }
    }
}
