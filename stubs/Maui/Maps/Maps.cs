// Stand-in for .NET MAUI Maps (Microsoft.Maui.Maps, Microsoft.Maui.Controls.Maps, UseMauiMaps).
// A map that holds its pins and region; a pin raises its click events when told to (SendMarkerClick,
// SendInfoWindowClick).
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Hosting;
using Microsoft.Maui.Maps;

namespace Microsoft.Maui.Maps
{
    public readonly struct Distance
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters) => Meters = meters;

        public double Meters { get; }
        public double Miles => Meters / MetersPerMile;

        public static Distance FromMiles(double miles) => new(miles * MetersPerMile);
        public static Distance FromKilometers(double kilometers) => new(kilometers * 1000);

        public static Distance BetweenPositions(Location position1, Location position2) =>
            FromKilometers(Location.CalculateDistance(position1, position2, DistanceUnits.Kilometers));
    }

    public sealed class MapSpan
    {
        const double EarthRadiusKm = 6371;

        public MapSpan(Location center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Location Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>The span that shows a circle of that radius around the center.</summary>
        public static MapSpan FromCenterAndRadius(Location center, Distance radius)
        {
            var latitudeDegrees = radius.Meters / 1000 / EarthRadiusKm * 180 / Math.PI;
            var longitudeDegrees = latitudeDegrees / Math.Max(Math.Cos(center.Latitude * Math.PI / 180), 1e-6);
            return new MapSpan(center, 2 * latitudeDegrees, 2 * longitudeDegrees);
        }
    }
}

namespace Microsoft.Maui.Controls.Maps
{
    public enum PinType { Generic, Place, SavedPin, SearchResult }

    public class PinClickedEventArgs : EventArgs
    {
        public bool HideInfoWindow { get; set; }
    }

    public class Pin : Element
    {
        public string Label { get => Get<string>(); set => Set(value); }
        public string Address { get => Get<string>(); set => Set(value); }
        public Location Location { get => Get<Location>(); set => Set(value); }
        public PinType Type { get => Get(PinType.Generic); set => Set(value); }

        public event EventHandler<PinClickedEventArgs> MarkerClicked;
        public event EventHandler<PinClickedEventArgs> InfoWindowClicked;

        /// <summary>What a tap on the pin's marker does; true when the handler asked to hide the info window.</summary>
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }

        /// <summary>What a tap on the pin's info window does; true when the handler asked to hide it.</summary>
        public bool SendInfoWindowClick()
        {
            var args = new PinClickedEventArgs();
            InfoWindowClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }
    }

    public class Map : View
    {
        public Map() { }

        public Map(MapSpan region) => VisibleRegion = region;

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();
        public bool IsShowingUser { get => Get<bool>(); set => Set(value); }
        public bool IsScrollEnabled { get => Get(true); set => Set(value); }
        public bool IsZoomEnabled { get => Get(true); set => Set(value); }

        /// <summary>The region shown: the last one moved to.</summary>
        public MapSpan VisibleRegion { get => Get<MapSpan>(); private set => Set(value); }

        public void MoveToRegion(MapSpan mapSpan) => VisibleRegion = mapSpan;
    }
}

namespace Microsoft.Maui.Controls.Hosting
{
    public static class MapsAppHostBuilderExtensions
    {
        /// <summary>The maps need nothing registered here.</summary>
        public static MauiAppBuilder UseMauiMaps(this MauiAppBuilder builder) => builder;
    }
}
