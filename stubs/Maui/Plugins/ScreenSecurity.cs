// Stand-in for Plugin.Maui.ScreenSecurity.
// The protection against screenshots keeps its state (IsProtectionEnabled).
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Plugin.Maui.ScreenSecurity;

public interface IScreenSecurity
{
    bool IsProtectionEnabled { get; }
    void ActivateScreenSecurityProtection();
    void DeactivateScreenSecurityProtection();
}

public static class ScreenSecurity
{
    public static IScreenSecurity Default { get; } = new ScreenSecurityImplementation();

    /// <summary>
    /// Only a flag is toggled here; the real plugin also blocks screenshots and screen recording on
    /// the device.
    /// </summary>
    sealed class ScreenSecurityImplementation : IScreenSecurity
    {
        public bool IsProtectionEnabled { get; private set; }
        public void ActivateScreenSecurityProtection() => IsProtectionEnabled = true;
        public void DeactivateScreenSecurityProtection() => IsProtectionEnabled = false;
    }
}

public static class MauiAppBuilderExtensions
{
    public static MauiAppBuilder UseScreenSecurity(this MauiAppBuilder builder)
    {
        builder.Services.AddSingleton(ScreenSecurity.Default);
        return builder;
    }
}
