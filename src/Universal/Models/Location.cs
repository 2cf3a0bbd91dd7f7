// A namespace of its own: MAUI's implicit usings already bring Microsoft.Maui.Devices.Sensors.Location into every
// file, so a Location in Universal.Models or Universal.ViewModels would make `Location` ambiguous (CS0104) in the
// pages that import those namespaces and use MAUI's. TransactionsVM and TransactionDetailsVM alias this one.
namespace Universal.Models.Transactions
{
    // The store of a transaction, as the transactions pages show it.
    public class Location
    {
        public int LocationId { get; set; }
        public string LocationName { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string Amenities { get; set; }
        public string BrandLogoFileNameUrl { get; set; }
        public string CorporateLogoFileNameUrl { get; set; }
        // TransactionsVM fills it with the location's logo bytes (SyrenoAppLocation.CorporateLogoFileName).
        public byte[] StoreImagePath { get; set; }
    }
}
