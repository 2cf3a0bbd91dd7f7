// Stand-in for Microsoft.Maui.ApplicationModel.AppInfo (Essentials; the served package throws on plain net10.0).
// The identity of the phone build (src/Universal.csproj: ApplicationTitle, ApplicationId, ApplicationDisplayVersion).
namespace Microsoft.Maui.ApplicationModel;

public interface IAppInfo
{
    string PackageName { get; }
    string Name { get; }
    string VersionString { get; }
    void ShowSettingsUI();
}

public static class AppInfo
{
    public static IAppInfo Current { get; } = new AppInfoImplementation();

    public static string PackageName => Current.PackageName;
    public static string VersionString => Current.VersionString;

    sealed class AppInfoImplementation : IAppInfo
    {
        public string PackageName => "com.loyaltyexample.universal";
        public string Name => "Universal";
        public string VersionString => "1.0.0";

        /// <summary>The phone opens the app's page in the system settings: printed here.</summary>
        public void ShowSettingsUI() => StandIn.Log.Write($"[app settings] {Name} ({PackageName})");
    }
}
