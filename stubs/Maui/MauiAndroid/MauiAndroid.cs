// Stand-in for the Android side of Microsoft.Maui that src/Universal/Platforms/Android calls.
// MauiApplication (makes the MauiApp and the app), MauiAppCompatActivity (runs the OnCreate lifecycle events, then
// opens the app's window), Microsoft.Maui.LifecycleEvents, LabelHandler's property mapper, and Controls' ViewRenderer.
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.AppCompat.Widget;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;

namespace Microsoft.Maui
{
    public abstract class MauiApplication : Android.App.Application, IPlatformApplication
    {
        protected MauiApplication(IntPtr handle, JniHandleOwnership ownership) : base(handle, ownership) { }

        public static MauiApplication Current { get; private set; }

        public IServiceProvider Services { get; private set; }
        public IApplication Application { get; private set; }

        protected abstract MauiApp CreateMauiApp();

        /// <summary>As MAUI does when the process starts: the MauiApp is built and the app (App) is made from its services.</summary>
        public override void OnCreate()
        {
            Current = this;
            IPlatformApplication.Current = this;
            Services = CreateMauiApp().Services;
            Application = Services.GetRequiredService<IApplication>();
            base.OnCreate();
        }
    }

    /// <summary>
    /// Derives from Activity here. MAUI's class derives from the AndroidX AppCompatActivity.
    /// </summary>
    public class MauiAppCompatActivity : Android.App.Activity
    {
        /// <summary>As MAUI does: the OnCreate lifecycle events registered with ConfigureLifecycleEvents run, then the app's
        /// window is made and opened (Application.CreateWindow).</summary>
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            var services = IPlatformApplication.Current?.Services ?? MauiApp.CurrentServices;
            if (services?.GetService<ILifecycleEventService>() is { } lifecycle)
                foreach (var onCreate in lifecycle.GetEventDelegates<AndroidLifecycle.OnCreate>(nameof(AndroidLifecycle.OnCreate)))
                    onCreate(this, savedInstanceState);
            var application = IPlatformApplication.Current?.Application ?? services?.GetService<IApplication>();
            // The activation state is null here, and the returned window is neither kept nor
            // shown. MAUI passes a state that holds the activity's context and saved bundle, then
            // sets the window's content on the activity.
            application?.CreateWindow(null);
        }
    }

    public interface IPropertyMapper<out TVirtualView, out TViewHandler>
        where TVirtualView : IElement where TViewHandler : IElementHandler { }

    /// <summary>The actions mapped to each property name; nothing maps here (there are no platform views).</summary>
    public class PropertyMapper<TVirtualView, TViewHandler> : IPropertyMapper<TVirtualView, TViewHandler>
        where TVirtualView : IElement where TViewHandler : IElementHandler
    {
        readonly Dictionary<string, List<Action<TViewHandler, TVirtualView>>> _mapping = new();

        internal void Append(string key, Action<TViewHandler, TVirtualView> method)
        {
            lock (_mapping)
            {
                if (!_mapping.TryGetValue(key, out var actions))
                    _mapping[key] = actions = new List<Action<TViewHandler, TVirtualView>>();
                actions.Add(method);
            }
        }
    }

    public static class PropertyMapperExtensions
    {
        public static void AppendToMapping<TVirtualView, TViewHandler>(this IPropertyMapper<TVirtualView, TViewHandler> propertyMapper, string key,
            Action<TViewHandler, TVirtualView> method) where TVirtualView : IElement where TViewHandler : IElementHandler =>
            ((PropertyMapper<TVirtualView, TViewHandler>)propertyMapper).Append(key, method);
    }
}

namespace Microsoft.Maui.Handlers
{
    public interface ILabelHandler : IViewHandler
    {
        new ILabel VirtualView { get; }
        new AppCompatTextView PlatformView { get; }
    }

    public class LabelHandler
    {
        public static IPropertyMapper<ILabel, ILabelHandler> Mapper { get; } = new PropertyMapper<ILabel, ILabelHandler>();
    }
}

namespace Microsoft.Maui.LifecycleEvents
{
    public interface ILifecycleBuilder
    {
        void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate;
    }

    public interface IAndroidLifecycleBuilder : ILifecycleBuilder { }

    public interface ILifecycleEventService
    {
        IEnumerable<TDelegate> GetEventDelegates<TDelegate>(string eventName) where TDelegate : Delegate;
    }

    public static class AndroidLifecycle
    {
        public delegate void OnCreate(Android.App.Activity activity, Bundle savedInstanceState);
    }

    /// <summary>The lifecycle callbacks the app registered, by event name.</summary>
    sealed class LifecycleEventService : ILifecycleEventService, IAndroidLifecycleBuilder
    {
        readonly Dictionary<string, List<Delegate>> _events = new();

        public void AddEvent<TDelegate>(string eventName, TDelegate action) where TDelegate : Delegate
        {
            lock (_events)
            {
                if (!_events.TryGetValue(eventName, out var list))
                    _events[eventName] = list = new List<Delegate>();
                list.Add(action);
            }
        }

        public IEnumerable<TDelegate> GetEventDelegates<TDelegate>(string eventName) where TDelegate : Delegate
        {
            lock (_events)
                return _events.TryGetValue(eventName, out var list) ? list.OfType<TDelegate>().ToList() : new List<TDelegate>();
        }
    }

    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder ConfigureLifecycleEvents(this MauiAppBuilder builder, Action<ILifecycleBuilder> configureDelegate)
        {
            var service = builder.Services.FirstOrDefault(d => d.ServiceType == typeof(ILifecycleEventService))?.ImplementationInstance as LifecycleEventService;
            if (service == null)
            {
                service = new LifecycleEventService();
                builder.Services.AddSingleton<ILifecycleEventService>(service);
            }
            configureDelegate?.Invoke(service);
            return builder;
        }
    }

    public static class AndroidLifecycleExtensions
    {
        public static ILifecycleBuilder AddAndroid(this ILifecycleBuilder builder, Action<IAndroidLifecycleBuilder> configureDelegate)
        {
            configureDelegate?.Invoke((IAndroidLifecycleBuilder)builder);
            return builder;
        }
    }

    public static class AndroidLifecycleBuilderExtensions
    {
        public static IAndroidLifecycleBuilder OnCreate(this IAndroidLifecycleBuilder lifecycle, AndroidLifecycle.OnCreate del)
        {
            lifecycle.AddEvent(nameof(AndroidLifecycle.OnCreate), del);
            return lifecycle;
        }
    }
}

namespace Microsoft.Maui.Controls.Handlers.Compatibility
{
    /// <summary>An Android view that renders a MAUI view; here it is in no view tree (Parent is null) and gets no touches.</summary>
    public abstract class ViewRenderer : Java.Lang.Object
    {
        protected ViewRenderer(Android.Content.Context context) { }

        public IViewParent Parent { get; }

        public virtual bool DispatchTouchEvent(MotionEvent e) => false;
    }
}
