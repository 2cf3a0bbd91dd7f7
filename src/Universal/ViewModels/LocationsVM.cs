/*
 * Keeps two observable store lists for the Locations tab. Locations comes from
 * LoadedData.initialLocations or a server search, and FavoriteLocations is rebuilt from the
 * shell's WalletLocations. SyncFavoriteLocations runs after most rebuilds so each shown store's
 * IsFavorite matches wallet membership by StoreId, and two messenger handlers patch the lists when
 * a store is favourited or unfavourited elsewhere. _searchFor, set by SwapLocationLists, decides
 * whether a filter queries the server or filters the favourites locally. The _searches counter
 * makes a server reply that arrives after a newer search has begun leave the shown list alone.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.ViewModels;

/// <summary>
/// The list a search of the Locations page runs in.
/// </summary>
public enum SearchFor
{
    LocationsList,
    FavoriteList
}

/// <summary>
/// The Locations tab: the stores near the member (or matching a search) and the member's favourite stores.
/// </summary>
public partial class LocationsVM : BaseVM
{
    [ObservableProperty]
    private ObservableCollection<SyrenoAppLocation> _locations;

    [ObservableProperty]
    private ObservableCollection<SyrenoAppLocation> _favoriteLocations = [];

    [ObservableProperty]
    private bool _isRefreshing;

    /// <summary>
    /// The store whose details are shown.
    /// </summary>
    [ObservableProperty]
    private SyrenoAppLocation _selectedLocation;

    private SearchFor _searchFor = SearchFor.LocationsList;

    // The searches of the server begun; the list shows the stores of the last one (a button runs its command, then its handler).
    private int _searches;

    public LocationsVM()
    {
        // Locations stays null when no initial list exists, which is why later code reads it as
        // (Locations ?? []).
        if (LoadedData.initialLocations is not null)
            _locations = new ObservableCollection<SyrenoAppLocation>(LoadedData.initialLocations);

        SyncFavoriteLocations();

        // WeakReferenceMessenger holds the recipient weakly, so these registrations do not by
        // themselves keep the view model alive.
        WeakReferenceMessenger.Default.Register<AddLocationToFavoriteLocationsMessage>(this, HandleAddToFavoriteLocationsMessage);
        WeakReferenceMessenger.Default.Register<RemoveLocationFromFavoriteLocationsMessage>(this, HandleRemoveFromFavoriteLocationsMessage);
    }

    protected override Task<bool> _LoadData()
    {
        // A new collection replaces the old one, so the bound view gets a single property change
        // instead of per-item events.
        Locations = new ObservableCollection<SyrenoAppLocation>(LoadedData.initialLocations ?? []);
        SyncFavoriteLocations();

        return Task.FromResult(true);
    }

    /// <summary>
    /// Finds the device's location and lists the stores around it.
    /// </summary>
    [RelayCommand]
    private async Task LoadLocationsByCurrentLocation()
    {
        // Takes a token before any await. For example, search A takes 1 and search B takes 2; if
        // A's reply arrives last, 1 != 2 and A's stores are not shown.
        var search = ++_searches;
        IsWorking = true;

        try
        {
            // The device is only asked for a fix when permission is granted. A null fix keeps the
            // previous userLocation.
            if (_currentShell is not null && await _currentShell.CheckAndRequestLocationPermission() == PermissionStatus.Granted)
            {
                var request = new Microsoft.Maui.Devices.Sensors.GeolocationRequest(Microsoft.Maui.Devices.Sensors.GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
                LoadedData.userLocation = await Microsoft.Maui.Devices.Sensors.Geolocation.Default.GetLocationAsync(request) ?? LoadedData.userLocation;
            }

            // With no fix ever obtained, (0, 0) is used so GetLocations still has coordinates to
            // send.
            LoadedData.userLocation ??= new Microsoft.Maui.Devices.Sensors.Location(0, 0);

            // This is stored even when a newer search has overtaken it. It becomes the list an
            // empty filter and SwapLocationLists go back to.
            LoadedData.initialLocations = await GetLocations(string.Empty);
            if (search == _searches)
                Locations = new ObservableCollection<SyrenoAppLocation>(LoadedData.initialLocations);
            SyncFavoriteLocations();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
        finally
        {
            IsWorking = false;
            // Both flags are cleared whether the search succeeded, failed or was overtaken.
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Searches the stores by city, state or zip, or the favourites by any part of their name or address.
    /// </summary>
    [RelayCommand]
    private async Task LoadLocationsByFilter(string filter)
    {
        // A null filter and a filter of only spaces both become empty, which means "no filter".
        filter = filter?.Trim() ?? string.Empty;
        IsWorking = true;

        try
        {
            if (_searchFor == SearchFor.FavoriteList)
            {
                // The favourites are rebuilt before filtering, so each filter runs over the whole
                // wallet list. Filtering "main" and then "oak" does not search only the "main"
                // results.
                SyncFavoriteLocations();

                if (filter.Length > 0)
                    FavoriteLocations = new ObservableCollection<SyrenoAppLocation>(FavoriteLocations.Where(x => Matches(x, filter)));
            }
            else
            {
                // An empty filter takes no new token and makes no server call. With no await in
                // between, its check below always passes and the initial list is shown again.
                var search = filter.Length > 0 ? ++_searches : _searches;
                var locations = filter.Length > 0 ? await GetLocations(filter) : LoadedData.initialLocations ?? [];
                if (search == _searches)
                    Locations = new ObservableCollection<SyrenoAppLocation>(locations);
                SyncFavoriteLocations();
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
        finally
        {
            IsWorking = false;
            IsRefreshing = false;
        }
    }

    /// <summary>
    /// Switches the search (and the list shown) between all stores and the favourites.
    /// </summary>
    [RelayCommand]
    private void SwapLocationLists(SearchFor searchFor)
    {
        // Only the mode and the list change here; any filter text typed earlier is not reapplied.
        _searchFor = searchFor;

        if (searchFor == SearchFor.FavoriteList)
            SyncFavoriteLocations();
        else
            Locations = new ObservableCollection<SyrenoAppLocation>(LoadedData.initialLocations ?? []);
    }

    [RelayCommand]
    private void ClearSelected()
    {
        SelectedLocation = null;
    }

    private async Task<List<SyrenoAppLocation>> GetLocations(string keyword)
    {
        // A missing or non-numeric card ID is sent as 0.
        if (!int.TryParse(_currentShell?.CardMemberUser?.CardID, out int cardId))
            cardId = 0;

        var latitude = LoadedData.userLocation?.Latitude ?? 0;
        var longitude = LoadedData.userLocation?.Longitude ?? 0;

        // Only the first page is requested, and a null reply becomes an empty list.
        return await SharedClient.GetLocations(cardId, StaticUtilities.StaticAccountIdInt, keyword, latitude, longitude, 1) ?? [];
    }

    private static bool Matches(SyrenoAppLocation location, string filter)
    {
        // Case-insensitive substring match on six fields, skipping nulls. For example, "tx"
        // matches a store whose State is "TX", and "ain" matches "Main St".
        return new[] { location.Name, location.Nickname, location.Address1, location.City, location.State, location.ZipCode }
            .Any(x => x?.Contains(filter, StringComparison.OrdinalIgnoreCase) == true);
    }

    // The favourites are the wallet's stores; every store shown is marked when it is one of them.
    private void SyncFavoriteLocations()
    {
        // The new collection holds the same store objects as WalletLocations, so flags set on them
        // are seen through both.
        var walletLocations = _currentShell?.WalletLocations ?? [];
        FavoriteLocations = new ObservableCollection<SyrenoAppLocation>(walletLocations);

        // Matching is by StoreId, so a store in Locations that is a separate object from its
        // wallet copy is still marked.
        var ids = walletLocations.Select(x => x.StoreId).ToHashSet();
        // Wallet stores are included in the loop so they get IsFavorite = true themselves; stores
        // not in the wallet are set back to false.
        foreach (var location in (Locations ?? []).Concat(walletLocations))
            location.IsFavorite = ids.Contains(location.StoreId);
    }

    private void HandleAddToFavoriteLocationsMessage(object recipient, AddLocationToFavoriteLocationsMessage message)
    {
        var location = message.Value;
        if (location is null)
            return;

        // The flag is set on the object carried by the message. A store whose StoreId is already
        // among the favourites is not added twice.
        location.IsFavorite = true;
        if (!FavoriteLocations.Any(x => x.StoreId == location.StoreId))
            FavoriteLocations.Add(location);
    }

    private void HandleRemoveFromFavoriteLocationsMessage(object recipient, RemoveLocationFromFavoriteLocationsMessage message)
    {
        // The remove message carries a StoreId, so every store shown with that id is unmarked.
        foreach (var location in (Locations ?? []).Where(x => x.StoreId == message.Value))
            location.IsFavorite = false;

        // ToList takes a snapshot first, because removing items while enumerating the collection
        // itself would throw. Every favourite with the id is removed, duplicates included.
        foreach (var location in FavoriteLocations.Where(x => x.StoreId == message.Value).ToList())
            FavoriteLocations.Remove(location);
    }
}
