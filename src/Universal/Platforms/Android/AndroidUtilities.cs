using AndroidX.Core.App;
using Android.App;
using Android.Content;
using Android.OS;

namespace Universal.Platforms.Android;

public static class AndroidUtilities
{
    /// <summary>
    /// The id must match the one passed to NotificationCompat.Builder when posting. Creating an
    /// existing channel again does not duplicate it, and its user-set importance is kept.
    /// </summary>
    public static void CreateNotificationChannel(Context context, string CHANNEL_ID)
    {
        if (Build.VERSION.SdkInt < BuildVersionCodes.O)
        {
            return;
        }

        // Notification channels are new in API 26 (and not a part of the
        // support library). There is no need to create a notification
        // channel on older versions of Android.

        var channel = new NotificationChannel(CHANNEL_ID, "FCM Notifications", NotificationImportance.Default)
        {
            Description = "Firebase Cloud Messages appear in this channel"
        };

        var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
        notificationManager.CreateNotificationChannel(channel);
    }

}
