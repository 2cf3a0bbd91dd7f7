/*
 * Holds the data for one store's detail view. LoadStoreDetail stores the chosen location, fetches
 * its details from SharedClient with the signed-in member's card ID, formats the primary phone
 * number and then calls LoadAllAmenities. LoadAllAmenities splits each comma-separated detail
 * field into a titled group and orders the groups by LoadedData.AmenitiesSortOrder. It sets
 * NoAmenities and AvailableAmenities together, so the view gets either the groups or one
 * placeholder message.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.ViewModels;

public partial class LocationDetailsVM : BaseVM
{
    [ObservableProperty]
    private SyrenoAppLocation _location;

    [ObservableProperty]
    private SyrenoAppStoreDetail _storeDetail;

    [ObservableProperty]
    private string[] _noAmenities;

    [ObservableProperty]
    private ObservableCollection<Amenities> _availableAmenities;

    public LocationDetailsVM()
    {
        _availableAmenities = new ObservableCollection<Amenities>();
    }

    public async Task LoadStoreDetail(SyrenoAppLocation location)
    {
        try
        {
            Location = location;
            // With no card member, or a card ID that is not a number, TryParse leaves userCardId
            // at 0 and that 0 is sent with the request.
            int.TryParse(_currentShell.CardMemberUser?.CardID, out var userCardId);
            StoreDetail = await SharedClient.GetStoreDetailsByStoreId(Location.StoreId, userCardId);

            if (!string.IsNullOrEmpty(StoreDetail?.Phone1))
            {
                StoreDetail.Phone1 = StaticUtilities.FormatPhoneNumber(StoreDetail.Phone1);
            }

            // A null result skips the amenity build, so AvailableAmenities and NoAmenities keep
            // the values from the previous call.
            if (StoreDetail is not null)
            {
                LoadAllAmenities();
            }
        }
        catch (Exception)
        {
            // Failures from the request and from LoadAllAmenities, which runs inside this try,
            // both end here as a long toast.
            await Toast.Make("Failed to load store details", ToastDuration.Long, 14).Show();
        }
    }

    private void LoadAllAmenities()
    {
        string[] amenities = new string[]
        {
            StoreDetail.FuelGrades,
            StoreDetail.Amenities,
            StoreDetail.FoodBev,
            StoreDetail.Restaurant,
            StoreDetail.PaymentMethods
        };

        string.Join(",", amenities);
        AvailableAmenities = new ObservableCollection<Amenities>();
        // Hours are split on line breaks as well as commas, so two lines of hours become two
        // entries, and empty pieces left by trailing separators are dropped.
        var storeHours = StoreDetail.StoreHours.Replace("\r\n", ",").Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        var foodAndBev = StoreDetail.FoodBev.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        var fuelAmenities = StoreDetail.FuelGrades.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        var amenitiesList = StoreDetail.Amenities.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        var restaurants = StoreDetail.Restaurant.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        var paymentMethods = StoreDetail.PaymentMethods.Split(',').Where(x => !string.IsNullOrEmpty(x)).ToArray();
        // Lowercased to match the lowercase SortOrderName values set below, so "Fuel|Hours"
        // becomes fuel and hours.
        var amenitiesSortOrder = LoadedData.AmenitiesSortOrder.ToLower().Split('|');

        if (!string.IsNullOrWhiteSpace(StoreDetail.StoreHours))
        {
            AvailableAmenities.Add(new Amenities() { AmenityType = "Store Hours", AmenitiesNames = storeHours, SortOrderName = "hours" });
        }

        if (fuelAmenities?.Length > 0)
        {
            AvailableAmenities.Add(new Amenities() { AmenityType = "Fuel Grades", AmenitiesNames = fuelAmenities, SortOrderName = "fuel" });
        }

        if (amenitiesList?.Length > 0)
        {
            AvailableAmenities.Add(new Amenities() { AmenityType = "Amenities", AmenitiesNames = amenitiesList, SortOrderName = "amenities" });
        }

        if (restaurants?.Length > 0)
        {
            AvailableAmenities.Add(new Amenities() { AmenityType = "Restaurants", AmenitiesNames = restaurants, SortOrderName = "restaurant" });
        }

        if (paymentMethods?.Length > 0)
        {
            AvailableAmenities.Add(new Amenities() { AmenityType = "Payment Methods", AmenitiesNames = paymentMethods, SortOrderName = "payment" });
        }

        if (foodAndBev?.Length > 0)
        {
            AvailableAmenities.Add(new Amenities() { AmenityType = "Food And Beverages", AmenitiesNames = foodAndBev, SortOrderName = "foodbev" });
        }

        // With no groups, only the placeholder message is set and the collection stays empty.
        if (AvailableAmenities.Count == 0)
        {
            NoAmenities = new string[] { "No Listed Amenities" };
            return;
        }

        // Join walks the sort keys in order and emits each group whose SortOrderName matches, so
        // keys fuel|hours with groups hours, fuel, amenities give fuel, hours. Unnamed groups are
        // then appended in the order they were added above, giving fuel, hours, amenities.
        var orderedAmenties = amenitiesSortOrder.Join(AvailableAmenities, a => a, b => b.SortOrderName, (a, b) => b).ToList();
        var orderedByUnspecifiedOrder = AvailableAmenities.Where(x => !orderedAmenties.Any(y => string.Equals(y.AmenityType, x.AmenityType))).ToList();
        orderedAmenties.AddRange(orderedByUnspecifiedOrder);

        AvailableAmenities = new ObservableCollection<Amenities>(orderedAmenties);
        NoAmenities = Array.Empty<string>();
    }

    protected override async Task<bool> _LoadData()
    {
        // Loads nothing and returns false; store details arrive only through LoadStoreDetail.
        await Task.Delay(0);
        return false;
    }
}
