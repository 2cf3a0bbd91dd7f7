using CommunityToolkit.Mvvm.ComponentModel;

namespace Universal.Models
{
    // Store details as the API returns them. The amenity fields are comma-separated lists, StoreHours is
    // one line per "\r\n".
    public partial class SyrenoAppStoreDetail : ObservableObject
    {
        // LocationDetailsVM formats it after the details are already bound.
        [ObservableProperty] private string phone1;

        public string Name { get; set; }
        public string Address1 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string SecondaryBrandLogoFileName { get; set; }
        public string StoreHours { get; set; }
        public string FuelGrades { get; set; }
        public string Amenities { get; set; }
        public string FoodBev { get; set; }
        public string Restaurant { get; set; }
        public string PaymentMethods { get; set; }
    }
}
