// Stand-in for Plugin.Firebase and the Firebase Cloud Messaging binding (Xamarin.Firebase.Messaging).
// A token, the topics subscribed to, the service that receives pushes, and a push message the host builds from a
// dictionary.
using Android.App;

namespace Plugin.Firebase.Core.Platforms.Android
{
    public static class CrossFirebase
    {
        /// <summary>Firebase starts with the activity; nothing to start here.</summary>
        public static void Initialize(Activity activity) { }
    }
}

namespace Plugin.Firebase.Auth
{
    public interface IFirebaseAuth { }

    public static class CrossFirebaseAuth
    {
        public static IFirebaseAuth Current { get; } = new FirebaseAuthImplementation();

        sealed class FirebaseAuthImplementation : IFirebaseAuth { }
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        /// <summary>The registration token Firebase gives this install.</summary>
        const string Token = "stand-in-fcm-token";

        readonly List<string> _topics = new();

        FirebaseMessaging() { }

        public static FirebaseMessaging Instance { get; } = new();

        /// <summary>Stand-in only: the topics subscribed to, in order.</summary>
        public IReadOnlyList<string> SubscribedTopics
        {
            get
            {
                lock (_topics)
                    return _topics.ToList();
            }
        }

        public Android.Gms.Tasks.Task GetToken() => new(new Java.Lang.String(Token));

        public Android.Gms.Tasks.Task SubscribeToTopic(string topic)
        {
            lock (_topics)
                if (!_topics.Contains(topic))
                    _topics.Add(topic);
            StandIn.Log.Write($"[firebase] subscribed to topic {topic}");
            return new Android.Gms.Tasks.Task(null);
        }
    }

    /// <summary>A push message: its data payload.</summary>
    public class RemoteMessage : Java.Lang.Object
    {
        /// <summary>Stand-in only: the message the host delivers, from its data.</summary>
        public RemoteMessage(IDictionary<string, string> data) => Data = new Dictionary<string, string>(data);

        public IDictionary<string, string> Data { get; }
    }

    /// <summary>The service Firebase hands pushes and new tokens to; the host calls it as Firebase would.</summary>
    public class FirebaseMessagingService : Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }

        public virtual void OnNewToken(string token) { }
    }
}
