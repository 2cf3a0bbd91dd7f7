/*
 * The Android launcher activity registers the device with a backend on first launch and keeps the
 * returned id in App.DeviceSpecRepo under "device_id". On later launches, once notification
 * permission is granted, it gets a Firebase messaging token if none is stored, reports it,
 * subscribes to a topic and records "RegisteredForInstallMessages" in the same repository. That
 * token setup can start from OnCreate, from the answer to permission request 1000, or from the
 * OnSuccess callback attached while the token is fetched. Launch intents that carry extras are
 * routed to the Notifications page. The file also holds the application class that builds the MAUI
 * app, and a renderer that keeps parent views from taking its touches.
 */
using System.Reflection;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Gms.Extensions;
using Android.Gms.Tasks;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Firebase.Messaging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls.Handlers.Compatibility;
using Microsoft.Maui.Controls.PlatformConfiguration;
using Universal.Events;
using Universal.Platforms.Android;
using Universal.SqliteEntities;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;

namespace Universal;

[Activity(Theme = "@style/Maui.SplashTheme", MainLauncher = true, LaunchMode = LaunchMode.SingleTop, ScreenOrientation = ScreenOrientation.Portrait, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
public class MainActivity : MauiAppCompatActivity, IOnSuccessListener
{
    /// <summary>
    /// Channel passed to CreateNotificationChannel before every token setup, so notifications have
    /// a channel to post to.
    /// </summary>
    internal static readonly string CHANNEL_ID = "my_notification_channel";
    internal static readonly int NOTIFICATION_ID = 100;

    /// <summary>
    /// Being async void, Android does not wait for this method: it returns to the lifecycle at the
    /// first await, and later failures are only caught by the try below.
    /// </summary>
    protected override async void OnCreate(Bundle? savedInstanceState)
    {
        base.OnCreate(savedInstanceState);
        var androidId = "";
        try
        {
            // If reading the secure setting throws, Build.Serial is used as the device identifier
            // instead.
            androidId = Settings.Secure.GetString(ContentResolver, Settings.Secure.AndroidId);
        }
        catch { androidId = Android.OS.Build.Serial; }
        try
        {
            // A missing, non-integer or -1 stored id all count as unregistered, so this branch
            // performs first registration.
            if (GetDeviceId().HasValue == false)
            {
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) != Permission.Granted)
                {
                    // Request code 1000 is matched in OnRequestPermissionsResult, which continues
                    // token setup once the user answers; registration below proceeds without
                    // waiting for that answer.
                    ActivityCompat.RequestPermissions(this, new string[] { Android.Manifest.Permission.PostNotifications }, 1000);
                }

                var deviceId = await SharedClient.RegisterDevice("", androidId);
                // Stored as text; GetDeviceId parses it back and treats -1 as no id.
                App.DeviceSpecRepo.UpSertDeviceSpec("device_id", $"{deviceId}");
            }
            else
            {
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) == Permission.Granted)
                {
                    var fcm_token = App.DeviceSpecRepo.ReadDeviceSpecByKeyName("fcm_token");

                    // A token is fetched again when none is stored, it is empty, or it reads
                    // BLACKLISTED in any letter case.
                    if (fcm_token == null || string.IsNullOrEmpty(fcm_token.KeyValue) || fcm_token.KeyValue.ToUpper() == "BLACKLISTED")
                    {
                        try
                        {
                            AndroidUtilities.CreateNotificationChannel(this, CHANNEL_ID);
                        }
                        catch { }
                        // The task is discarded, so exceptions inside FirebaseStuff are not caught
                        // by the surrounding try.
                        _ = FirebaseStuff().ConfigureAwait(false);
                    }
                    ProcessNotifications(this.Intent);
                }
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// Reports a new token only when the device id is positive and no
    /// "RegisteredForInstallMessages" entry exists; the listener attached here also triggers
    /// OnSuccess, which repeats the reporting without that flag check.
    /// </summary>
    async System.Threading.Tasks.Task FirebaseStuff()
    {
        var fcm_token = (string)await FirebaseMessaging.Instance.GetToken();
        await FirebaseMessaging.Instance.GetToken().AddOnSuccessListener(this);
        int DeviceId = GetDeviceId() ?? -1;
        if (DeviceId > 0 && !App.DeviceSpecRepo.TryGetDeviceSpecValue("RegisteredForInstallMessages", out string? x))
        {
            SharedClient.UpdateDeviceInfo(token: fcm_token, DeviceId);
            App.DeviceSpecRepo.UpSertDeviceSpec("fcm_token", fcm_token);
            // The topic subscription needs both a non-empty token and a non-empty
            // LoadedData.TopicBase.
            if (!string.IsNullOrEmpty(fcm_token) && !string.IsNullOrEmpty(LoadedData.TopicBase))
            {
                FirebaseMessaging.Instance.SubscribeToTopic(StaticUtilities.StaticNotificationTopic);
            }
            await SharedClient.RegisterForInstallMessages(DeviceId).ConfigureAwait(false);
            // Set only after RegisterForInstallMessages completes, so if that call throws the flag
            // stays unset and a later run tries again.
            App.DeviceSpecRepo.UpSertDeviceSpec("RegisteredForInstallMessages", "TRUE");
        }
    }

    /// <summary>
    /// With SingleTop launch mode, a notification tap while this activity is on top arrives here
    /// instead of creating a new activity.
    /// </summary>
    protected override void OnNewIntent(global::Android.Content.Intent? intent)
    {
        base.OnNewIntent(intent);
        ProcessNotifications(intent);
    }
    private void ProcessNotifications(Android.Content.Intent intent)
    {
        try
        {
            if (intent.Extras != null && intent.Extras != null)
            {
                // Before the Shell exists, a message is sent for a subscriber to act on later;
                // otherwise navigation happens directly.
                if (Shell.Current == null)
                {
                    WeakReferenceMessenger.Default.Send(new PushNotificationSelectedMessage());
                }
                else
                {
                    Shell.Current.GoToAsync("Notifications");
                }
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// Receives the token from the listener attached in FirebaseStuff; it needs only a stored
    /// device id, not the positive-id and flag checks FirebaseStuff applies.
    /// </summary>
    public void OnSuccess(Java.Lang.Object? result)
    {
        try
        {
            string fcm_token = result!.ToString()!;
            int? DeviceId = GetDeviceId();
            if (DeviceId != null)
            {
                SharedClient.UpdateDeviceInfo(token: fcm_token, Convert.ToInt32(DeviceId!));
                App.DeviceSpecRepo.UpSertDeviceSpec("fcm_token", fcm_token);
                if (!string.IsNullOrEmpty(fcm_token) && !string.IsNullOrEmpty(LoadedData.TopicBase))
                {
                    FirebaseMessaging.Instance.SubscribeToTopic(StaticUtilities.StaticNotificationTopic);
                }

                SharedClient.RegisterForInstallMessages(Convert.ToInt32(DeviceId!)).ConfigureAwait(false);
                App.DeviceSpecRepo.UpSertDeviceSpec("RegisteredForInstallMessages", "TRUE");
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }
    protected override void OnStart()
    {
        base.OnStart();
    }
    protected override void OnResume()
    {
        base.OnResume();
    }

    /// <summary>
    /// Code 1000 is the notification request from OnCreate; after handling it, location-when-in-use
    /// permission is checked and requested if not granted.
    /// </summary>
    public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
    {
        base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        if (requestCode == 1000)
        {
            if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) == Permission.Granted)
            {
                try
                {
                    AndroidUtilities.CreateNotificationChannel(this, CHANNEL_ID);
                }
                catch { }
                _ = FirebaseStuff().ConfigureAwait(false);
            }

            var res = Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>().GetAwaiter().GetResult();
            if (res != PermissionStatus.Granted)
            {
                Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
        }

        else if (permissions.Contains(Android.Manifest.Permission.AccessCoarseLocation) && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.PostNotifications) == Permission.Granted &&
            !App.DeviceSpecRepo.TryGetDeviceSpecValue("RegisteredForInstallMessages", out var found))
        {
            // Reached for a coarse-location result when notifications are allowed and
            // install-message registration has not been recorded yet.
            try
            {
                AndroidUtilities.CreateNotificationChannel(this, CHANNEL_ID);
            }
            catch { }
            _ = FirebaseStuff().ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Returns null for a missing, unparsable or -1 stored id, so callers treat all three as
    /// unregistered.
    /// </summary>
    private static int? GetDeviceId()
    {
        if (App.DeviceSpecRepo.TryGetDeviceSpecValue("device_id", out var value) && int.TryParse(value, out var num))
        {
            return (num == -1) ? null : num;
        }
        return null;
    }
}

/// <summary>
/// Android application entry point; building the MAUI app is handed to MauiProgram.CreateMauiApp.
/// </summary>
[Application]
public class MainApplication : MauiApplication
{
    public MainApplication(nint handle, JniHandleOwnership ownership) : base(handle, ownership)
    { }

    protected override MauiApp CreateMauiApp()
    {
        return MauiProgram.CreateMauiApp();
    }
}

/// <summary>
/// On every touch it asks the parent not to intercept, so enclosing scrolling containers do not
/// take gestures away from this view.
/// </summary>
public class AntiScrollMapRenderer : ViewRenderer
{
    public AntiScrollMapRenderer(Android.Content.Context context) : base(context)
    { }

    public override bool DispatchTouchEvent(Android.Views.MotionEvent? e)
    {
        Parent!.RequestDisallowInterceptTouchEvent(true);
        return base.DispatchTouchEvent(e);
    }
}
