/*
 * Shows tobacco brand buttons and opens each brand's offer website. A tapped button's AutomationId
 * is matched against the view model's brand lists to choose a handler. Each handler gets or builds
 * a URL and continues only if it parses as an absolute URI. On Android it then opens the URL in
 * the system launcher; on other platforms it pushes an in-app web view. The bound view model
 * reloads its data every time the page is navigated to.
 */
using Universal.Pages;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.Views;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Devices;

namespace Universal.Pages;

public partial class TobaccoManufacturerDeals : ContentPage
{
    protected AppShell _currentShell => Shell.Current as AppShell;
    private readonly TobaccoManufacturerDealsVM VM;
    public TobaccoManufacturerDeals(TobaccoManufacturerDealsVM vm)
    {
        InitializeComponent();
        BindingContext = VM = vm;
    }

    #region Event Handlers
    /// <summary>
    /// The checks are separate ifs, not else-ifs, so an id that appears in several lists runs each
    /// matching handler.
    /// </summary>
    async void HandleBrandClick(object sender, EventArgs e)
    {
        if (sender is ImageButton imgBut)
        {
            if (VM.TalrizoBrands.Contains(imgBut.AutomationId))
                HandleTalrizoBrandClick(imgBut.AutomationId);
            if (VM.CyrotorBrands.Contains(imgBut.AutomationId))
                HandleCYROTORBrandClick(imgBut.AutomationId);
            if (VM.ItgBrands.Contains(imgBut.AutomationId))
                HandleITGClicked(imgBut.AutomationId);
            if (VM.ZynBrands.Contains(imgBut.AutomationId))
                HandleZynClicked();
            if (VM.JuulBrands.Contains(imgBut.AutomationId))
                HandleJuulClicked();
            if (VM.JtiBrands.Contains(imgBut.AutomationId))
                HandleJtiClicked(imgBut.AutomationId);
        }
    }
    /// <summary>
    /// The URL comes from the view model asynchronously, and a click analytics event is recorded
    /// only when that URL is a valid absolute URI.
    /// </summary>
    async void HandleTalrizoBrandClick(string brandName)
    {
        var uri = await VM.GetTalrizoBrandUrl(brandName);
        if (Uri.TryCreate(uri, UriKind.Absolute, out var validUri))
        {
            Utilities.StaticUtilities.RegisterDigitalDataEvent("Click", _currentShell!, brandName, "TobaccoManufacturerDeals", "", "Brand URL");
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                await Launcher.OpenAsync(uri);
            else
                await VM.NavigateAsync(new WebView(validUri, "Age Restricted Offers"));
        }
    }
    async void HandleCYROTORBrandClick(string brandName)
    {
        // This update is awaited before the URL is read, so the lookup runs only after the update
        // has finished.
        await VM.UpdateCyrotorAccountId();
        string? uri = VM.GetCyrotorBrandUrl(brandName);
        if (Uri.TryCreate(uri, UriKind.Absolute, out var validUri))
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                await Launcher.OpenAsync(uri);
            else
                await VM.NavigateAsync(new WebView(validUri, "Age Restricted Offers"));
        }
    }
    async void HandleITGClicked(string brandName)
    {
        var accessor = $"{brandName}Website";
        var website = StaticUtilities.GetPropValue<string>(typeof(LoadedData), accessor);
        var uri = $"https://{website}";
        if (Uri.TryCreate(uri, UriKind.Absolute, out var validUri))
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                await Launcher.OpenAsync(uri);
            else
                await Navigation.PushAsync(new WebView(validUri, "Age Restricted Offers"));
        }
    }
    async void HandleZynClicked()
    {
        // An empty or null website stops here, before any URL is built.
        if (string.IsNullOrEmpty(LoadedData.zynWebsite))
            return;
        var uri = $"https://{LoadedData.zynWebsite}";
        if (Uri.TryCreate(uri, UriKind.Absolute, out var validUri))
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                await Launcher.OpenAsync(uri);
            else
                await VM.NavigateAsync(new WebView(validUri, "Age Restricted Offers"));
        }
    }
    async void HandleJuulClicked()
    {
        if (string.IsNullOrEmpty(LoadedData.juulWebsite))
            return;
        var uri = $"https://{LoadedData.juulWebsite}";
        if (Uri.TryCreate(uri, UriKind.Absolute, out var validUri))
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                await Launcher.OpenAsync(uri);
            else
                await VM.NavigateAsync(new WebView(validUri, "Age Restricted Offers"));
        }
    }
    async void HandleJtiClicked(string brandName)
    {
        // The empty check reads LDWebsite directly, and the URL below reads the same property by
        // name through reflection.
        if (string.IsNullOrEmpty(LoadedData.LDWebsite))
            return;
        var accessor = "LDWebsite";
        var website = StaticUtilities.GetPropValue<string>(typeof(LoadedData), accessor);
        var uri = $"https://{website}";
        if (Uri.TryCreate(uri, UriKind.Absolute, out var validUri))
        {
            if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                await Launcher.OpenAsync(uri);
            else
                await VM.NavigateAsync(new WebView(validUri, "Age Restricted Offers"));
        }
    }
    void HandleCancel(object sender, EventArgs e) => Navigation.PopAsync();
    /// <summary>
    /// The hardware back button is routed through HandleCancel, which pops this page. Returning
    /// true marks the press as handled.
    /// </summary>
    protected override bool OnBackButtonPressed() { HandleCancel(default, default); return true; }
    #endregion

    #region Lifecycle
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // The busy flag is cleared before loading. The impression loop below waits until LoadData
        // has completed, then records one event per Talrizo brand.
        VM.IsWorking = false;
        await VM.LoadData();
        foreach (var brand in VM.TalrizoBrands)
            Utilities.StaticUtilities.RegisterDigitalDataEvent("Impression", _currentShell!, brand, "TobaccoManufacturerDeals", "", "Brand URL");
    }
    #endregion
}
