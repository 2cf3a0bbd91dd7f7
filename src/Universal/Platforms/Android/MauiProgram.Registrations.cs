/*
 * Android-specific MauiAppBuilder extensions. RegisterFirebaseServices initializes the Firebase
 * plugin when an activity is created and exposes its auth object as a singleton. RegisterServices
 * uses reflection over this assembly to register every non-abstract ObservableObject subclass as a
 * singleton and every ContentPage subclass as transient, so pages and view models can be
 * constructor-injected. AllowMultiLineTruncation hooks label mapping so that end-ellipsized labels
 * keep their MaxLines on the native view.
 */
using Android.Text;
using AndroidX.AppCompat.Widget;
using CommunityToolkit.Maui;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.LifecycleEvents;
using Microsoft.Maui.Maps;
using Plugin.Firebase.Auth;
using Plugin.Firebase.Core.Platforms.Android;
using Universal.Services;
using ZXing.Net.Maui.Controls;
using _Size = Microsoft.Maui.Graphics.Size;

namespace Universal;
public static partial class MauiProgram
{
    static MauiAppBuilder RegisterFirebaseServices(this MauiAppBuilder builder)
    {
        builder.ConfigureLifecycleEvents(events =>
        {
            // Initialization runs in each activity's OnCreate.
            events.AddAndroid(android => android.OnCreate((activity, _) =>
                CrossFirebase.Initialize(activity)));
        });
        // The factory runs on first resolution, after the plugin has been initialized.
        builder.Services.AddSingleton<IFirebaseAuth>((s) =>
        {
            return CrossFirebaseAuth.Current;
        });

        return builder;
    }

    public static MauiAppBuilder RegisterServices(this MauiAppBuilder builder)
    {
        var thisAssembly = System.Reflection.Assembly.GetExecutingAssembly();

        builder.Services.AddSingleton<IConnectivityService>(new ConnectivityService(Connectivity.Current));
        builder.Services.AddTransient(typeof(AppShell));

        // As singletons, each view model instance is shared by every page that resolves it, so its
        // state persists across navigation.
        foreach (var type in thisAssembly.DefinedTypes.Where(e => e.IsSubclassOf(typeof(ObservableObject)) && !e.IsAbstract))
        {
            builder.Services.AddSingleton(type.AsType());//DependencyInjection
        }

        // Transient: every resolution creates a new page instance.
        foreach (var type in thisAssembly.DefinedTypes.Where(e => e.IsSubclassOf(typeof(ContentPage))))
        {
            builder.Services.AddTransient(type.AsType());//DependencyInjection
        }

        return builder;
    }
    static void AllowMultiLineTruncation()
    {
        // The line limit is copied to the native view only when it ellipsizes at the end and
        // MaxLines is not -1.
        static void UpdateMaxLines(ILabelHandler handler, ILabel label)
        {
            AppCompatTextView platformView = handler.PlatformView;
            if (label is Label formsLabel
                && platformView.Ellipsize == TextUtils.TruncateAt.End
                && formsLabel.MaxLines != -1)
            {
                platformView.SetMaxLines(formsLabel.MaxLines);
            }
        }

        // Hooked to both properties so that changing either one reapplies the limit, whichever is
        // set last.
        LabelHandler.Mapper.AppendToMapping("LineBreakMode", UpdateMaxLines);
        LabelHandler.Mapper.AppendToMapping(nameof(Label.MaxLines), UpdateMaxLines);
    }
}
