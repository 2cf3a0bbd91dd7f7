/*
 * Builds a page of offer buttons from LoadedData settings and turns each click into a URL for the
 * current card member. The constructor lays out either one all-in button or one button per brand
 * from a '|'-separated list. Both click handlers stop when the shell has no card member, then open
 * the URL externally on Android or push an in-app WebView page on other platforms.
 */
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

public partial class CYROTOROffers : ContentPage
{
	private readonly AgeVerifyVM vm;
    private AppShell? _currentShell => Shell.Current as AppShell;

	public CYROTOROffers(AgeVerifyVM vm)
	{
		this.vm = vm;
		InitializeComponent();
        // The shell's card member is read without a null check, so an AppShell with a card member
        // must be current when this page is built.
        lblLoyaltyId.Text += _currentShell.CardMemberUser.CardNumber;

        if (LoadedData.CyrotorUseAllInApp)
        {
            var ib = new ImageButton { Source = "cyrotor_all_in.png", HeightRequest = 200, Margin = 20 };
            ib.Clicked += HandleAppButtonClick;
            vslCyrotorBrands.Add(ib);
        }
        else
        {
            try
            {
                // For "abc|xyz" two buttons are added, and the one with AutomationId "abc" shows
                // "abc.png".
                var buttons = LoadedData.TobaccoPromotionBrandsCYROTOR.Split('|');
                foreach (var brand in buttons)
                {
                    var ib = new ImageButton { AutomationId = brand, Source = brand + ".png", HeightRequest = 100 };
                    ib.Clicked += HandleBrandClick;
                    vslCyrotorBrands.Add(ib);
                }
            }
            catch (Exception ex)
            {
                // An exception is only logged, and any buttons added before it stay on the page.
                StaticUtilities.DebugMessage(ex.Message);
            }
        }
    }

    private void HandleAppButtonClick(object sender, EventArgs e)
    {
        if (_currentShell?.CardMemberUser == null)
        {
            return;
        }

        string rbdsCode = LoadedData.CyrotorRbdsCode;
        string lid = _currentShell.CardMemberUser?.CardNumber;
        string url = $"https://goallinrewards.com/?RBDSCode={rbdsCode}&lid={lid}&optin=Y";

        // If the built string is not a valid absolute URI, the click does nothing.
        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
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

    private void HandleBrandClick(object sender, EventArgs e)
    {
        if (_currentShell?.CardMemberUser == null)
        {
            return;
        }
        var cmu = _currentShell.CardMemberUser;
        App.DeviceSpecRepo.TryGetDeviceSpecValue("device_id", out string deviceId);

        string rbdsCode = LoadedData.CyrotorRbdsCode;
        string sso = LoadedData.CyrotorSingleSignOn;
        // For AutomationId "abc", the host comes from the LoadedData property "abcWebsitePrefix".
        string propertyName = (sender as ImageButton).AutomationId + "WebsitePrefix";
        string computedPropValue = StaticUtilities.GetPropValue<string>(typeof(LoadedData), propertyName);
        string cardNumber = cmu.CardNumber;
        string url;
        // The card number and opt-in flag are sent only when single sign-on is "Y" and an RBDS
        // code is set.
        if (sso == "Y" && !string.IsNullOrEmpty(rbdsCode))
        {
            url = $"https://{computedPropValue}/?RBDSCode={rbdsCode}&lid={cardNumber}&optIn=Y";
        }
        else
        {
            url = "https://" + computedPropValue + "/?RBDSCode=" + rbdsCode;
        }

        if (Uri.TryCreate(url, UriKind.Absolute, out var uri))
        {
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
    protected override void OnAppearing() => base.OnAppearing();

    private void HandleCancel(object sender, EventArgs e) => _ = _currentShell.Navigation.PopAsync();
}
