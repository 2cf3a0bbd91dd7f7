/*
 * Empty message class whose type alone signals that age was verified.
 */
using CommunityToolkit.Mvvm.Messaging;

namespace Universal.Events
{
    internal class AgeVerifiedMessage
    { }
}
