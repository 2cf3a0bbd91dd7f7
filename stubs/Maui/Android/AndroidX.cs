// Stand-in for the AndroidX bindings (Xamarin.AndroidX.Core, .AppCompat) that src/Universal/Platforms/Android calls.
// Permissions (every one granted), NotificationCompat.Builder and AppCompatTextView.
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Text;

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        /// <summary>Every permission is granted, as by a user who allowed what the app asked.</summary>
        public static Permission CheckSelfPermission(Context context, string permission) => Permission.Granted;
    }
}

namespace AndroidX.Core.App
{
    public static class ActivityCompat
    {
        /// <summary>The user is asked (printed) and allows: the activity gets the answer, as Android gives it.</summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            StandIn.Log.Write($"[permission] {string.Join(", ", permissions)} -> {Permission.Granted}");
            activity.OnRequestPermissionsResult(requestCode, permissions, permissions.Select(_ => Permission.Granted).ToArray());
        }
    }

    public static class NotificationCompat
    {
        public class Builder : Java.Lang.Object
        {
            string _title, _text;
            PendingIntent _contentIntent;

            public Builder(Context context, string channelId) { }

            public Builder SetSmallIcon(int icon) => this;
            public Builder SetTicker(string tickerText) => this;
            public Builder SetWhen(long when) => this;
            public Builder SetShowWhen(bool show) => this;
            public Builder SetAutoCancel(bool autoCancel) => this;
            public Builder SetPriority(int priority) => this;
            public Builder SetColor(int argb) => this;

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
}

namespace AndroidX.AppCompat.Widget
{
    /// <summary>The Android text view behind a MAUI Label.</summary>
    public class AppCompatTextView : Java.Lang.Object
    {
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public int MaxLines { get; private set; } = -1;

        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
    }
}
