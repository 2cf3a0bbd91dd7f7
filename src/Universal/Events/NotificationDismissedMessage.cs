using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Universal.Events
{
    /// <summary>
    /// A ValueChangedMessage whose int Value identifies the dismissed notification.
    /// </summary>
    public class NotificationDismissedMessage(int value) : ValueChangedMessage<int>(value)
    {
    }
}
