using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;

namespace Universal.Pages;

public partial class AgeRestrictedTalrizo : ContentPage
{
	private readonly AgeVerifyVM vm;

	private AppShell _currentShell => Shell.Current as AppShell;

	public AgeRestrictedTalrizo(AgeVerifyVM vm)
	{
		this.vm = vm;

		InitializeComponent();

		try
		{
			CardMemberUser cardMemberUser = _currentShell.CardMemberUser;
			lblLoyaltyId.Text += cardMemberUser.CardNumber;

			ibTalrizoAgeVerify.IsVisible = LoadedData.EaivEnabled == "Y";

			// An empty brand setting still yields one entry, so one button with an empty name is
			// added.
			var brandImages = LoadedData.TobaccoPromotionBrands.Split('|');
			// Create and add an ImageButton for each brand in our list
			foreach (string brand in brandImages)
			{
				var ib = new ImageButton
				{
					AutomationId = brand,
					Source = $"{brand}.png",
					HeightRequest = 100
				};
				ib.Clicked += HandleBrandClick;

				vslTalrizoBrands.Add(ib);
			}
		}
		catch (Exception ex)
		{
			// A missing shell or card member ends setup here, and buttons already added stay on
			// the page.
			StaticUtilities.DebugMessage(ex.Message);
		}
		
	}

	private void Handle21PlusPromoClick(object sender, EventArgs e)
	{
		// Without a card member there is no loyalty data, so nothing opens.
		if (_currentShell.CardMemberUser == null) return;

		vm.PopulateFromCardMemberUser();
		MainThread.BeginInvokeOnMainThread(async () => await Navigation.PushAsync(new TalrizoAgeVerified(vm)));
	}

	private async void HandleBrandClick(object sender, EventArgs e)
	{
		if (_currentShell.CardMemberUser == null) return;

		var rdcId = LoadedData.TalrizoRdcId;
		// Default to rdc 1 if none is set
		if (string.IsNullOrEmpty(rdcId)) rdcId = "1";

		// Lookup failures come back as an empty TalrizoOdaRdc rather than an exception, so its
		// empty keys make the check below skip opening a link.
		Models.TalrizoOdaRdc talrizoOdaRdc = await GetTalrizoOdaRdc(rdcId);

		var loyaltyId = _currentShell.CardMemberUser.CardNumber;
		var brand = "";

		// If we somehow don't have a OdaKey or AccessToken it would ruin the URL, which would be both not work, and expose these useful values
		if (!string.IsNullOrEmpty(talrizoOdaRdc.oda_key) && !string.IsNullOrEmpty(talrizoOdaRdc.oauth_token_prod))
		{
			// The brand name was stored in AutomationId when the button was built.
			brand = (sender as ImageButton).AutomationId; // Could also compare on our source, but AutomationId works fine
			var builder = new System.Text.StringBuilder(LoadedData.TalrizoOdaBaseUrl);
			// Should end with a question mark by itself
			// ...but just in case you didn't
			if (!builder.ToString().EndsWith('?')) builder.Append('?');
			builder
				.Append("&brand=").Append(brand)
				.Append("&lat=&lon=&color=")
				.Append("&loyalty_id=").Append(loyaltyId)
				.Append("&subscription-key=").Append(talrizoOdaRdc.oda_key)
				.Append("&access-token=").Append(talrizoOdaRdc.oauth_token_prod);

			// TryCreate fails silently if it's not a valid URL
			var uriString = builder.ToString();
			if (Uri.TryCreate(uriString, UriKind.Absolute, out Uri uri))
			{
				if (DeviceInfo.Platform == DevicePlatform.Android)
					// Android will detect that it's a valid URL and launch their Chrome app
					Launcher.OpenAsync(uriString);
				else
					// Putting the link into a webview works fine on iOS
					_ = Navigation.PushAsync(new WebView(uri, "Age Restricted Offers"));
			}
		}

		// This is recorded even when no link was opened, and then the brand is an empty string.
		StaticUtilities.RegisterDigitalDataEvent("Clicked Promotion Link", _currentShell, brand);
	}

	private async Task<TalrizoOdaRdc> GetTalrizoOdaRdc(string rdcId)
	{
		try
		{
			return await SharedClient.SelectTalrizoRdcById(rdcId);
		}
		catch (Exception ex)
		{
			// No keys, so no link is opened
			StaticUtilities.DebugMessage(ex.Message);
			return new TalrizoOdaRdc();
		}
	}

	private void HandleCancel(object sender, EventArgs e)
	{
		_currentShell.Navigation.PopAsync();
	}

	protected override void OnAppearing()
	{
		base.OnAppearing();
	}
}
