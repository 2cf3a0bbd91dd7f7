using CommunityToolkit.Mvvm.Messaging.Messages;
using Universal.Models;

namespace Universal.Events
{
    /// <summary>
    /// A ValueChangedMessage whose Value is the location to add to favorites.
    /// </summary>
    public class AddLocationToFavoriteLocationsMessage(SyrenoAppLocation value) : ValueChangedMessage<SyrenoAppLocation>(value)
    {
    }
}
