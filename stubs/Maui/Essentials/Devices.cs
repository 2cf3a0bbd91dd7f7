// Stand-in for Essentials' DeviceInfo and DevicePlatform (Microsoft.Maui.Devices).
// An Android phone, described by the stand-in of android.os.Build (Android/Android.cs).
using Android.OS;

namespace Microsoft.Maui.Devices;

public readonly struct DevicePlatform : IEquatable<DevicePlatform>
{
    readonly string _name;

    DevicePlatform(string name) => _name = name;

    public static DevicePlatform Android { get; } = new("Android");
    public static DevicePlatform iOS { get; } = new("iOS");

    public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);
    public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
    public override int GetHashCode() => _name?.GetHashCode() ?? 0;
    public override string ToString() => _name ?? "";

    public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
    public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
}

public interface IDeviceInfo
{
    string Model { get; }
    string Manufacturer { get; }
    string Name { get; }
    string VersionString { get; }
    Version Version { get; }
    DevicePlatform Platform { get; }
}

public static class DeviceInfo
{
    public static IDeviceInfo Current { get; } = new DeviceInfoImplementation();

    public static string Model => Current.Model;
    public static string Manufacturer => Current.Manufacturer;
    public static string Name => Current.Name;
    public static string VersionString => Current.VersionString;
    public static Version Version => Current.Version;
    public static DevicePlatform Platform => Current.Platform;

    sealed class DeviceInfoImplementation : IDeviceInfo
    {
        public string Model => Build.Model;
        public string Manufacturer => Build.Manufacturer;
        /// <summary>
        /// The model is returned as the name here. Essentials on Android reads the device name the
        /// user set and falls back to the model only when there is none.
        /// </summary>
        public string Name => Build.Model;
        public string VersionString => Build.VERSION.Release;
        public Version Version => Version.Parse(Build.VERSION.Release.Contains('.') ? Build.VERSION.Release : Build.VERSION.Release + ".0");
        public DevicePlatform Platform => DevicePlatform.Android;
    }
}
