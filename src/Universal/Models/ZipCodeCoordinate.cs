/*
 * The latitude and longitude found for a ZIP code.
 */
namespace Universal.Models
{
    public class ZipCodeCoordinate
    {
        public double latitude { get; set; }
        public double longitude { get; set; }
    }
}
