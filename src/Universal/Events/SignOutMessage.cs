using CommunityToolkit.Mvvm.Messaging.Messages;
using Universal.Models;

namespace Universal.Events
{
    /// <summary>
    /// A ValueChangedMessage whose Value is the CardMemberUser being signed out.
    /// </summary>
    public class SignOutMessage(CardMemberUser value) : ValueChangedMessage<CardMemberUser>(value)
    {
    }
}
