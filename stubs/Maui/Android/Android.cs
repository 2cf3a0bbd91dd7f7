// Stand-in for the Android.* bindings of .NET for Android (Mono.Android) that src/Universal/Platforms/Android calls.
// The app, activity and service classes, intents, notifications (Notify prints the title and text and keeps the
// notification with its content intent, which StandIn.Touch.TapNotification hands on), the build and
// settings of a stand-in Pixel 8 on Android 14 (API 34), and the manifest attributes with their named properties.
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new();
    }

    public enum BuildVersionCodes { M = 23, O = 26, UpsideDownCake = 34 }

    public static class Build
    {
        public static string Manufacturer => "Google";
        public static string Model => "Pixel 8";
        /// <summary>"unknown", as Android 8 and later answer apps.</summary>
        public static string Serial => "unknown";

        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => BuildVersionCodes.UpsideDownCake;
            public static string Release => "14";
        }
    }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { ClearTop = 0x4000000 }

    public class ContentResolver : Java.Lang.Object
    {
        internal static readonly ContentResolver Shared = new();
    }

    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public virtual ContentResolver ContentResolver => ContentResolver.Shared;

        public virtual Java.Lang.Object GetSystemService(string name) =>
            name == NotificationService ? Android.App.NotificationManager.Shared : null;
    }

    public class Intent : Java.Lang.Object
    {
        public Intent() { }

        /// <summary>
        /// The target class is not recorded in this stub, unlike Android, where it becomes the
        /// intent's component.
        /// </summary>
        public Intent(Context packageContext, Type type) { }

        /// <summary>Null until an extra is put, as on Android.</summary>
        public Bundle Extras { get; private set; }

        /// <summary>
        /// Flags are ignored in this stub; Android sets them on the intent.
        /// </summary>
        public Intent AddFlags(ActivityFlags flags) => this;

        public Intent PutExtra(string name, bool value)
        {
            (Extras ??= new Bundle()).Values[name] = value;
            return this;
        }
    }
}

namespace Android.Content.PM
{
    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1 }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Density = 0x1000,
    }

    public enum Permission { Denied = -1, Granted = 0 }
}

namespace Android.Provider
{
    public sealed class Settings
    {
        public sealed class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The device's android id: the setting UNIVERSAL_ANDROID_ID, else a fixed stand-in id.</summary>
            public static string GetString(ContentResolver resolver, string name) =>
                name == AndroidId
                    ? Environment.GetEnvironmentVariable("UNIVERSAL_ANDROID_ID") is { Length: > 0 } id ? id : "5a1d2c3b4e5f6a7b"
                    : null;
        }
    }
}

namespace Android.Text
{
    public class TextUtils : Java.Lang.Object
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            TruncateAt() { }

            public static TruncateAt End { get; } = new();
        }
    }
}

namespace Android.Views
{
    public class MotionEvent : Java.Lang.Object { }

    public interface IViewParent
    {
        void RequestDisallowInterceptTouchEvent(bool disallowIntercept);
    }
}

namespace Android.Graphics
{
    /// <summary>The namespace of Android's graphics: src/ imports it and calls none of it.</summary>
    public static class BitmapFactory { }
}

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Theme { get; set; }
        public bool MainLauncher { get; set; }
        public LaunchMode LaunchMode { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) => Actions = actions;
        public string[] Actions { get; }
    }

    public class Application : Context
    {
        public Application() { }

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        /// <summary>What Android calls when the app's process starts.</summary>
        public virtual void OnCreate() { }
    }

    /// <summary>An activity. Android drives its lifecycle; here the host does, through the Perform* methods (named after
    /// Android's own performCreate and the rest).</summary>
    public class Activity : Context
    {
        /// <summary>The intent that started the activity: a plain launch has no extras.</summary>
        public Intent Intent { get; set; } = new();

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnNewIntent(Intent intent) { }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void PerformCreate(Bundle savedInstanceState) => OnCreate(savedInstanceState);
        public void PerformStart() => OnStart();
        public void PerformResume() => OnResume();
        public void PerformNewIntent(Intent intent) => OnNewIntent(intent);
    }

    public class Service : Context { }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4, Max = 5 }

    public enum NotificationPriority { Min = -2, Low = -1, Default = 0, High = 1, Max = 2 }

    [Flags]
    public enum PendingIntentFlags { Immutable = 0x4000000, OneShot = 0x40000000 }

    public sealed class PendingIntent : Java.Lang.Object
    {
        PendingIntent(Intent intent) => Intent = intent;

        /// <summary>What Android hands the activity when the pending intent is sent.</summary>
        internal Intent Intent { get; }

        /// <summary>
        /// Request code and flags are ignored in this stub, unlike Android, which uses them to
        /// match and restrict pending intents.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new(intent);
    }

    public class Notification : Java.Lang.Object
    {
        internal Notification(string title, string text, PendingIntent contentIntent)
        {
            Title = title;
            Text = text;
            ContentIntent = contentIntent;
        }

        internal string Title { get; }
        internal string Text { get; }
        /// <summary>What a tap on the notification sends.</summary>
        internal PendingIntent ContentIntent { get; }

        public class Builder : Java.Lang.Object
        {
            string _title, _text;
            PendingIntent _contentIntent;

            public Builder(Context context) { }

            public Builder SetSmallIcon(int icon) => this;
            public Builder SetTicker(string tickerText) => this;
            public Builder SetWhen(long when) => this;
            public Builder SetShowWhen(bool show) => this;
            /// <summary>
            /// Auto-cancel is ignored in this stub; on Android it dismisses the notification when
            /// it is tapped.
            /// </summary>
            public Builder SetAutoCancel(bool autoCancel) => this;

            public Builder SetContentIntent(PendingIntent intent)
            {
                _contentIntent = intent;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _text = text;
                return this;
            }

            public Notification Build() => new(_title, _text, _contentIntent);
        }
    }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { }

        public string Description { get; set; }
    }

    public class NotificationManager : Java.Lang.Object
    {
        internal static readonly NotificationManager Shared = new();

        NotificationManager() { }

        public static NotificationManager FromContext(Context context) => Shared;

        /// <summary>Channels only group notifications on the phone: nothing to keep here.</summary>
        public void CreateNotificationChannel(NotificationChannel channel) { }

        /// <summary>The notification shown last, which a tap reaches.</summary>
        internal Notification Last { get; private set; }

        /// <summary>The notification shows in the status bar: printed here.</summary>
        public void Notify(int id, Notification notification)
        {
            // The id is ignored: any notification replaces Last, whereas Android replaces only a
            // notification posted with the same id.
            Last = notification;
            StandIn.Log.Write($"[notification] {notification.Title}: {notification.Text}");
        }
    }
}
