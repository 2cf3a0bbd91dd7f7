namespace Universal.Models
{
    // One group of a store's amenities on the location details page.
    public class Amenities
    {
        public string AmenityType { get; set; }
        public string[] AmenitiesNames { get; set; }
        // Key matched against LoadedData.AmenitiesSortOrder.
        public string SortOrderName { get; set; }
    }
}
