using CommunityToolkit.Mvvm.ComponentModel;

namespace Universal.Models
{
    // Store location as the API returns it; older code calls it FormiAppLocation or CymeNiaLocation.
    public partial class SyrenoAppLocation : ObservableObject
    {
        // Toggled on rows already shown (favourites, logo spinners).
        [ObservableProperty] private bool isFavorite;
        [ObservableProperty] private bool isLoading;

        public int StoreId { get; set; }
        public int AccountId { get; set; }
        public string RdcId { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
        public string Address { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        // Miles from the user; -1 when unknown (the list hides it then).
        public double Distance { get; set; }
        public bool FilterStatus { get; set; }
        public byte[] BrandLogoFileName { get; set; }
        public string BrandLogoFileNameUrl { get; set; }
        public byte[] CorporateLogoFileName { get; set; }
        public string CorporateLogoFileNameUrl { get; set; }
    }
}
