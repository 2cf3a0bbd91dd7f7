/*
 * Lists the ITG brands as image buttons and opens a brand's website on tap. The constructor splits
 * LoadedData.TobaccoPromotionBrandsITG on '|', and each name becomes both the button's
 * AutomationId and its image file. The click handler reads that AutomationId back to find the
 * LoadedData property named brand plus "Website".
 */
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

public partial class ITGOffers : ContentPage
{
    private readonly AgeVerifyVM vm;
    private AppShell? _currentShell => Shell.Current as AppShell;

    public ITGOffers(AgeVerifyVM vm)
    {
        this.vm = vm;
        InitializeComponent();

        // A null setting gives no buttons, and empty parts such as those in "a||b" are dropped.
        foreach (var brand in (LoadedData.TobaccoPromotionBrandsITG ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries))
        {
            var ib = new ImageButton { AutomationId = brand, Source = brand + ".png", HeightRequest = 100 };
            ib.Clicked += HandleBrandClick;
            vslItgBrands.Add(ib);
        }
    }

    private void HandleBrandClick(object sender, EventArgs e)
    {
        var website = StaticUtilities.GetPropValue<string>(typeof(LoadedData), (sender as ImageButton).AutomationId + "Website");
        var url = $"https://{website}";

        // An address that does not form an absolute URI does nothing.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
            // Android opens the site outside the app; every other platform pushes the in-app
            // WebView page.
            if (DeviceInfo.Platform == DevicePlatform.Android)
            {
                _ = Launcher.OpenAsync(url);
            }
            else
            {
                _ = _currentShell.Navigation.PushAsync(new WebView(uri, "Age Restricted Offers"));
            }
        }
    }

    private void HandleCancel(object sender, EventArgs e) => _ = _currentShell.Navigation.PopAsync();
}
