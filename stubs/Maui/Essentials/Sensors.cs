// Stand-in for Essentials' Location and Geolocation (Microsoft.Maui.Devices.Sensors).
// Geolocation answers the device location given by the setting UNIVERSAL_DEVICE_LOCATION ("lat,lon"; by default
// Columbus, Ohio, near the seeded stores).
using System.Globalization;

namespace Microsoft.Maui.Devices.Sensors;

public enum DistanceUnits { Kilometers, Miles }

public class Location
{
    public Location() { }

    public Location(double latitude, double longitude)
    {
        Latitude = latitude;
        Longitude = longitude;
    }

    public double Latitude { get; set; }
    public double Longitude { get; set; }

    /// <summary>The great-circle (haversine) distance between two locations.</summary>
    public static double CalculateDistance(Location locationStart, Location locationEnd, DistanceUnits units)
    {
        const double earthRadiusKm = 6371;
        static double Radians(double degrees) => degrees * Math.PI / 180;
        var dLat = Radians(locationEnd.Latitude - locationStart.Latitude);
        var dLon = Radians(locationEnd.Longitude - locationStart.Longitude);
        var a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(Radians(locationStart.Latitude)) * Math.Cos(Radians(locationEnd.Latitude)) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
        var km = earthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        return units == DistanceUnits.Miles ? km / 1.609344 : km;
    }
}

public enum GeolocationAccuracy { Default, Lowest, Low, Medium, High, Best }

public class GeolocationRequest
{
    public GeolocationRequest() { }

    public GeolocationRequest(GeolocationAccuracy accuracy, TimeSpan timeout)
    {
        DesiredAccuracy = accuracy;
        Timeout = timeout;
    }

    public GeolocationAccuracy DesiredAccuracy { get; set; }
    public TimeSpan Timeout { get; set; }
}

public interface IGeolocation
{
    Task<Location> GetLastKnownLocationAsync();
    Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken);
}

public static class GeolocationExtensions
{
    public static Task<Location> GetLocationAsync(this IGeolocation geolocation, GeolocationRequest request) =>
        geolocation.GetLocationAsync(request, default);
}

public static class Geolocation
{
    const string LocationSetting = "UNIVERSAL_DEVICE_LOCATION";
    const double DefaultLatitude = 39.9612, DefaultLongitude = -82.9988;

    public static IGeolocation Default { get; } = new GeolocationImplementation();

    /// <summary>The setting read at each request, so that a run or a test can move the phone.</summary>
    static Location Current()
    {
        var setting = Environment.GetEnvironmentVariable(LocationSetting);
        var location = new Location(DefaultLatitude, DefaultLongitude);
        if (string.IsNullOrWhiteSpace(setting))
            return location;
        var parts = setting.Split(',');
        if (parts.Length == 2
            && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
            && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            return new Location(latitude, longitude);
        StandIn.Log.Write($"[geolocation] {LocationSetting}='{setting}' is not \"lat,lon\": the default location is used");
        return location;
    }

    sealed class GeolocationImplementation : IGeolocation
    {
        /// <summary>
        /// Never null here. Essentials gives null when the device has no cached location.
        /// </summary>
        public Task<Location> GetLastKnownLocationAsync() => Task.FromResult(Current());

        /// <summary>A fresh fix comes later, as a device's does, never within the caller's own step.</summary>
        public Task<Location> GetLocationAsync(GeolocationRequest request, CancellationToken cancelToken)
        {
            // The request's accuracy and timeout are not used here, and the token is checked only
            // once, before the work starts. Essentials applies the accuracy and timeout to the
            // fix.
            cancelToken.ThrowIfCancellationRequested();
            return Task.Run(Current);
        }
    }
}
