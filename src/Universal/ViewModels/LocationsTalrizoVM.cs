/*
 * Supplies the location list for a second brand's locations screen, in the same way as
 * LocationsRJRVM but reading LoadedData.locationsTalrizo and paging through GetLocationsTalrizo.
 * ResetLocations rebuilds the bound collection and then syncs favorites against the shell's
 * WalletLocations by StoreId. LoadAnotherPage only appends.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.ViewModels
{
    public partial class LocationsTalrizoVM : BaseVM
    {
        [ObservableProperty]
        public ObservableCollection<SyrenoAppLocation> _locations;

        public LocationsTalrizoVM()
        {
            Locations = new ObservableCollection<SyrenoAppLocation>();
        }

        protected override async Task<bool> _LoadData()
        {
            await Task.Delay(0);
            ResetLocations();
            return true;
        }

        public void ResetLocations()
        {
            var allLocations = LoadedData.locationsTalrizo;

            Locations.Clear();
            foreach (var location in allLocations)
            {
                // The try wraps each location separately, so a failing item is logged through
                // DebugMessage and the loop continues.
                try
                {
                    // Both logo properties get a one-byte array when null, so bound views never
                    // see null logos for listed locations.
                    location.BrandLogoFileName ??= new byte[1];
                    location.CorporateLogoFileName ??= new byte[1];
                    Locations.Add(location);
                }
                catch (Exception ex)
                {
                    StaticUtilities.DebugMessage(ex.Message);
                }
            }

            SyncFavoriteLocations();
        }

        public void ToggleFavoriteLocation(int? locationId, bool isFavorite)
        {
            if (locationId is null or <= 0) { return; }
            // More than one location with this StoreId makes SingleOrDefault throw; an ID not in
            // the list leaves everything unchanged.
            var location = Locations.SingleOrDefault(x => x.StoreId == locationId);
            if (location is not null)
            {
                location.IsFavorite = isFavorite;
            }
        }

        public async Task LoadAnotherPage(string keyword, string latitude, string longitude, int page)
        {
            // Latitude and longitude strings go through double.Parse, which throws on non-numeric
            // text; any returned page is added after the existing items.
            var moreLocations = await SharedClient.GetLocationsTalrizo(keyword, double.Parse(latitude), double.Parse(longitude), page);
            if (moreLocations is not null && moreLocations.Count > 0)
            {
                foreach (var location in moreLocations)
                {
                    location.BrandLogoFileName ??= new byte[1];
                    location.CorporateLogoFileName ??= new byte[1];
                    Locations.Add(location);
                }
            }
        }
        
        public void SyncFavoriteLocations()
        {
            var walletLocations = _currentShell?.WalletLocations.Select(x => x.StoreId).ToList();
            foreach (var l in Locations)
            {
                // A null shell yields a null ID list, and the null-coalescing operator then sets
                // IsFavorite to false for every location.
                l.IsFavorite = walletLocations?.Contains(l.StoreId) ?? false;
            }
        }
    }
}
