// Stand-in for Microsoft.Maui's element interfaces, Microsoft.Maui.Hosting (MauiApp, MauiAppBuilder, UseMauiApp) and Microsoft.Maui.Dispatching.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui
{
    public interface IElement { }

    public interface IView : IElement { }

    public interface ILabel : IView { }

    public interface IWindow : IElement { }

    public interface IMauiContext
    {
        IServiceProvider Services { get; }
    }

    public interface IElementHandler
    {
        object PlatformView { get; }
        IElement VirtualView { get; }
        IMauiContext MauiContext { get; }
    }

    public interface IViewHandler : IElementHandler
    {
        new IView VirtualView { get; }
    }

    public interface IActivationState
    {
        IMauiContext Context { get; }
    }

    public interface IApplication : IElement
    {
        IWindow CreateWindow(IActivationState activationState);
    }

    public interface IPlatformApplication
    {
        static IPlatformApplication Current { get; set; }
        IServiceProvider Services { get; }
        IApplication Application { get; }
    }

    public interface IVisualTreeElement
    {
        IReadOnlyList<IVisualTreeElement> GetVisualChildren();
        IVisualTreeElement GetVisualParent();
    }

    public static class VisualTreeElementExtensions
    {
        /// <summary>The element and everything below it, depth first.</summary>
        public static IReadOnlyList<IVisualTreeElement> GetVisualTreeDescendants(this IVisualTreeElement visualElement)
        {
            var all = new List<IVisualTreeElement>();
            void Walk(IVisualTreeElement e)
            {
                all.Add(e);
                foreach (var child in e.GetVisualChildren())
                    Walk(child);
            }
            Walk(visualElement);
            return all;
        }
    }

    /// <summary>The context a stand-in handler and activation state hand out: the app's services.</summary>
    sealed class StandInMauiContext : IMauiContext, IActivationState
    {
        public IServiceProvider Services => MauiApp.CurrentServices;
        public IMauiContext Context => this;
    }
}

namespace Microsoft.Maui.Hosting
{
    public sealed class MauiAppBuilder
    {
        internal MauiAppBuilder() { }

        public IServiceCollection Services { get; } = new ServiceCollection();

        public MauiApp Build()
        {
            var app = new MauiApp(Services.BuildServiceProvider());
            MauiApp.LastBuilt = app;
            return app;
        }
    }

    public sealed class MauiApp : IDisposable
    {
        internal static MauiApp LastBuilt;

        internal MauiApp(IServiceProvider services) => Services = services;

        public IServiceProvider Services { get; }

        /// <summary>
        /// useDefaults is ignored, and every builder starts with an empty service collection.
        /// MAUI's CreateBuilder registers its default services and handlers when useDefaults is
        /// true.
        /// </summary>
        public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();

        /// <summary>The services pages are created from: the platform application's, else those of the last MauiApp built.</summary>
        internal static IServiceProvider CurrentServices => IPlatformApplication.Current?.Services ?? LastBuilt?.Services;

        public void Dispose() => (Services as IDisposable)?.Dispose();
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>Registers the app as the IApplication singleton, as MAUI does; the host resolves it from MauiApp.Services.</summary>
        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : class, IApplication
        {
            builder.Services.TryAddSingleton<IApplication, TApp>();
            return builder;
        }

        public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder, Func<IServiceProvider, TApp> implementationFactory)
            where TApp : class, IApplication
        {
            builder.Services.TryAddSingleton<IApplication>(implementationFactory);
            return builder;
        }
    }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        bool IsDispatchRequired { get; }
        bool Dispatch(Action action);
        bool DispatchDelayed(TimeSpan delay, Action action);
        IDispatcherTimer CreateTimer();
    }

    public interface IDispatcherTimer
    {
        TimeSpan Interval { get; set; }
        bool IsRepeating { get; set; }
        bool IsRunning { get; }
        event EventHandler Tick;
        void Start();
        void Stop();
    }

    /// <summary>One dispatcher for the whole stand-in: it runs actions, delayed actions and timer ticks on the main thread
    /// (StandIn.UiThread).</summary>
    public sealed class Dispatcher : IDispatcher
    {
        static readonly Dispatcher Shared = new();

        Dispatcher() { }

        /// <summary>
        /// Every thread gets the same shared dispatcher here. MAUI gives null on a thread that has
        /// no dispatcher.
        /// </summary>
        public static IDispatcher GetForCurrentThread() => Shared;

        public bool IsDispatchRequired => !StandIn.UiThread.IsCurrent;

        public bool Dispatch(Action action)
        {
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(action);
            return true;
        }

        public bool DispatchDelayed(TimeSpan delay, Action action)
        {
            _ = Task.Delay(delay).ContinueWith(_ => StandIn.UiThread.BeginInvoke(action), TaskScheduler.Default);
            return true;
        }

        public IDispatcherTimer CreateTimer() => new Timer();

        sealed class Timer : IDispatcherTimer
        {
            System.Threading.Timer _timer;

            public TimeSpan Interval { get; set; }
            public bool IsRepeating { get; set; } = true;
            public bool IsRunning => _timer != null;
            public event EventHandler Tick;

            public void Start()
            {
                Stop();
                var period = IsRepeating ? Interval : System.Threading.Timeout.InfiniteTimeSpan;
                _timer = new System.Threading.Timer(_ => StandIn.UiThread.BeginInvoke(OnTick), null, Interval, period);
            }

            public void Stop()
            {
                _timer?.Dispose();
                _timer = null;
            }

            void OnTick()
            {
                if (!IsRepeating)
                    Stop();
                try
                {
                    Tick?.Invoke(this, EventArgs.Empty);
                }
                catch (Exception ex)
                {
                    StandIn.Log.Write($"[timer] {ex.GetType().Name}: {ex.Message}");
                }
            }
        }
    }
}
