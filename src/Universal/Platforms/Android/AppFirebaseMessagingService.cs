/*
 * Receives Firebase Cloud Messaging events on Android and turns data messages into system
 * notifications. OnMessageReceived drops messages whose "messageOnly" flag reads as yes and passes
 * the rest to SendNotification. SendNotification reads the title and text from the data payload
 * and builds a notification that reopens MainActivity when tapped. OnNewToken saves a refreshed
 * token in the device spec store and reports it to the server when a device id is stored. It then
 * tries a topic subscription.
 */
using System;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Firebase.Messaging;
using Java.Interop;
using AndroidX.Core.App;

namespace Universal.Platforms.Android;


[Service(Exported=true)]
[IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
[IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
public class AppFirebaseMessagingService : FirebaseMessagingService
{
    public override void OnMessageReceived(RemoteMessage message)
    {
        // We want to ignore the messages that don't need to appear
        // as an actual push notification.
        if (message.GetDataAsBool("messageOnly"))
        {
            return;
        }

        SendNotification(message);
    }


    private void SendNotification(RemoteMessage payloadData)
    {
        try
        {
            var deviceName = GetDeviceName();

            // The Data indexer throws when a key is absent, so a payload missing body, title or
            // message ends in the catch and shows nothing.
            var messageBody = payloadData.Data["body"];
            var messageTitle = payloadData.Data["title"];
            var messageFull = payloadData.Data["message"];

            var intent = new Intent(this, typeof(MainActivity));

            intent.AddFlags(ActivityFlags.ClearTop);
            intent.PutExtra("FromNotification", true);
            // Immutable is required for pending intents on API 31 and later, and OneShot lets this
            // intent fire only once.
            var pendingIntent = PendingIntent.GetActivity(this, 0, intent, PendingIntentFlags.OneShot | PendingIntentFlags.Immutable);

            // Below API 23 the framework builder is used and the text comes from "message"; newer
            // versions show the "body" value instead.
            if (Build.VERSION.SdkInt < BuildVersionCodes.M)
            {

                Notification.Builder builder =
                    new Notification.Builder(this)
                    .SetSmallIcon(Resource.Drawable.logo_512x512)
                    .SetTicker(messageTitle)
                    .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                    .SetContentTitle(messageTitle)
                    .SetContentText(messageFull)
                    .SetShowWhen(true)
                    .SetAutoCancel(true)
                    .SetContentIntent(pendingIntent);

                var manager = (NotificationManager)GetSystemService(Context.NotificationService);
                // Id 0 is reused, so each new notification replaces the one still shown.
                manager.Notify(0, builder.Build());
            }
            else
            {
                // On API 26 and later this appears only if a channel with MainActivity.CHANNEL_ID
                // already exists.
                NotificationCompat.Builder builder =
                    new NotificationCompat.Builder(this, MainActivity.CHANNEL_ID)
                    .SetContentTitle(messageTitle)
                    .SetContentText(messageBody)
                    .SetSmallIcon(Resource.Drawable.logo_512x512)
                    .SetTicker(messageTitle)
                    .SetWhen(Java.Lang.JavaSystem.CurrentTimeMillis())
                    .SetAutoCancel(true)
                    .SetShowWhen(true)
                    .SetContentIntent(pendingIntent)
                    .SetPriority((int)NotificationPriority.High);
                if (deviceName.StartsWith("Google"))
                {
                    builder.SetColor(Microsoft.Maui.Graphics.Color.FromArgb("#ff0000").ToInt());
                }

                NotificationManager.FromContext(this).Notify(0, builder.Build());
            }
        }
        catch (Exception ex)
        {
            Utilities.StaticUtilities.DebugMessage(ex);
        }
    }

    public string GetDeviceName()
    {
        string manufacturer = Build.Manufacturer;
        string model = Build.Model;
        // Avoids repeating the maker, case-insensitively: manufacturer "Acme" with model "acme X1"
        // gives "acme X1", while model "X1" gives "Acme X1".
        return model.ToLower().StartsWith(manufacturer.ToLower()) ? model : manufacturer + " " + model;
    }

    public override void OnNewToken(string token)
    {
        var device_id_item = App.DeviceSpecRepo.ReadDeviceSpecByKeyName("device_id");

        if (device_id_item != null)
        {
            WebClients.SharedClient.UpdateDeviceInfo(token, Convert.ToInt32(device_id_item.KeyValue));
        }

        // The token is saved whether or not a device id was found.
        App.DeviceSpecRepo.UpSertDeviceSpec("fcm_token", token);

        TrySubscribeToTopic(token);
    }

    public static void TrySubscribeToTopic(string fcm_token)
    { 
        if (!string.IsNullOrEmpty(fcm_token) && !string.IsNullOrEmpty(Utilities.LoadedData.TopicBase))
        { 
            FirebaseMessaging.Instance.SubscribeToTopic(Utilities.StaticUtilities.StaticNotificationTopic);
        }
    }
}
