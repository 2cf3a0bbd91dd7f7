using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Universal.Events
{
    /// <summary>
    /// A ValueChangedMessage whose int Value identifies the notification that was read.
    /// </summary>
    public class NotificationReadMessage(int value) : ValueChangedMessage<int>(value)
    {
    }
}
