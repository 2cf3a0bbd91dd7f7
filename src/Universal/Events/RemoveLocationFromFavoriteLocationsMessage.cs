using CommunityToolkit.Mvvm.Messaging.Messages;

namespace Universal.Events
{
    /// <summary>
    /// A ValueChangedMessage whose int Value identifies the location to drop from favorites.
    /// </summary>
    public class RemoveLocationFromFavoriteLocationsMessage(int value) : ValueChangedMessage<int>(value)
    {
    }
}
