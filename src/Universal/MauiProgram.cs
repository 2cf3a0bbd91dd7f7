/*
 * Configures one MAUI app builder with the app type, toolkit, maps, popup, barcode,
 * screen-security and service registrations, then builds the app.
 */
using CommunityToolkit.Maui;
using Mopups.Hosting;
using Plugin.Maui.ScreenSecurity;
using ZXing.Net.Maui.Controls;

namespace Universal;

public static partial class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();

        builder
            .UseMauiApp<App>()
            .UseMauiCommunityToolkit()
            .UseMauiMaps()
            .ConfigureMopups()
            .UseBarcodeReader()
            .UseScreenSecurity()
            .RegisterServices()
            .RegisterFirebaseServices();

        // Called before Build, so it runs before the app is created.
        AllowMultiLineTruncation();

        return builder.Build();
    }
}
