using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Universal.Events
{
    /// <summary>
    /// A ValueChangedMessage carrying one bool as Value, with nothing else.
    /// </summary>
    public class RefreshConnectionMessage(bool value) : ValueChangedMessage<bool>(value)
    {
    }
}
