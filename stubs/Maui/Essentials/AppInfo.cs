// Stand-in for Microsoft.Maui.ApplicationModel.AppInfo (the served Essentials throws on plain net10.0): the identity of
// the phone build (src/Universal.csproj).
namespace Microsoft.Maui.ApplicationModel;

public static class AppInfo
{
    public static string PackageName => "com.loyaltyexample.universal";
    public static string VersionString => "1.0.0";
}
