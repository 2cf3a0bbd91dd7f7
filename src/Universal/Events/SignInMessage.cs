using CommunityToolkit.Mvvm.Messaging.Messages;
using Universal.Models;

namespace Universal.Events
{
    /// <summary>
    /// A ValueChangedMessage whose Value is the CardMemberUser who just signed in.
    /// </summary>
    public class SignInMessage(CardMemberUser value) : ValueChangedMessage<CardMemberUser>(value)
    {
    }
}
