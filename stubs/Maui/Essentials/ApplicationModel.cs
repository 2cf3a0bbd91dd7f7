// Stand-in for Essentials' Launcher, Browser, Map, Permissions and Platform (Microsoft.Maui.ApplicationModel).
// Launcher, Browser and Map print what they were asked and answer success; every permission is granted.
using Microsoft.Maui.Devices.Sensors;

namespace Microsoft.Maui.ApplicationModel;

public static class Launcher
{
    public static Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));

    public static Task<bool> OpenAsync(Uri uri)
    {
        StandIn.Log.Write($"[launcher] {uri}");
        return Task.FromResult(true);
    }
}

public interface IBrowser
{
    Task<bool> OpenAsync(string uri);
}

public static class Browser
{
    public static IBrowser Default { get; } = new BrowserImplementation();

    sealed class BrowserImplementation : IBrowser
    {
        public Task<bool> OpenAsync(string uri)
        {
            StandIn.Log.Write($"[browser] {uri}");
            return Task.FromResult(true);
        }
    }
}

public class MapLaunchOptions
{
    public string Name { get; set; }
}

public interface IMap
{
    Task OpenAsync(Location location, MapLaunchOptions options);
}

/// <summary>The phone's maps app, opened on a place.</summary>
public static class Map
{
    public static IMap Default { get; } = new MapImplementation();

    sealed class MapImplementation : IMap
    {
        public Task OpenAsync(Location location, MapLaunchOptions options)
        {
            StandIn.Log.Write($"[map] {options?.Name} at {location.Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture)},{location.Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture)}");
            return Task.CompletedTask;
        }
    }
}

public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

/// <summary>Every permission is granted, as by a user who allows what the app asks.</summary>
public static class Permissions
{
    public abstract class BasePermission { }

    public class LocationWhenInUse : BasePermission { }

    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
        Task.FromResult(PermissionStatus.Granted);

    public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
    {
        StandIn.Log.Write($"[permission] {typeof(TPermission).Name} -> {PermissionStatus.Granted}");
        return Task.FromResult(PermissionStatus.Granted);
    }
}

/// <summary>Essentials' platform helpers: src/ names the type in a using alias and calls none of it.</summary>
public static class Platform { }
