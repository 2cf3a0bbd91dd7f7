/*
 * Shows the outcome of a password-reset email request; when the request failed, the constructor
 * swaps the heading text and hides the instructions and sign-in button. Tap handlers go back two
 * navigation levels to sign in, pop back to retry, or remove this page, and a help button opens
 * the mail composer with device, app and user details.
 */
using Microsoft.Maui.ApplicationModel.Communication;
using Universal.Utilities;

namespace Universal.Pages;

public partial class ForgotPasswordEmailSent : ContentPage
{
	AppShell _currentShell => Shell.Current as AppShell;

	public ForgotPasswordEmailSent(bool successfulEmail)
	{
		InitializeComponent();

		if (!successfulEmail)
		{
			lSent.Text = "Attempt unsuccessful";

			lInstructions.IsVisible = false;
			bSignIn.IsVisible = false;
		}
	}

	public async void SignIn_Tapped(object sender, EventArgs e)
	{
		// The relative route "../.." goes back two levels in the Shell stack, past this page and
		// the one beneath it.
		await Shell.Current.GoToAsync("../..");
	}

	public void ForgotPasswordTryAgain_Tapped(object sender, TappedEventArgs e)
	{
		Navigation.PopAsync();
	}

	public async void EmailHelp_Clicked(object sender, EventArgs e)
	{
		// On devices that cannot compose email, the tap does nothing.
		if (Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
		{
			var user = _currentShell.CardMemberUser;
			// A null signed-in user gives an empty name and phone instead of failing.
			var fullName = (user == null) ? "" : Universal.Utilities.Extensions.ToTitleCase(user.FirstName) + " " + Universal.Utilities.Extensions.ToTitleCase(user.LastName);
			var phone = (user == null) ? "" : user.PhoneNumber;
			var eMail = LoadedData.FeedbackEmail;
			var deviceId = _currentShell.DeviceId.ToString();
			var platform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform.ToString();
			var manufacturer = Microsoft.Maui.Devices.DeviceInfo.Manufacturer;
			var model = Microsoft.Maui.Devices.DeviceInfo.Model;
			var name = Microsoft.Maui.Devices.DeviceInfo.Name;
			var version = Microsoft.Maui.Devices.DeviceInfo.VersionString;
			var osver = Microsoft.Maui.Devices.DeviceInfo.Platform.ToString() + " " + Microsoft.Maui.Devices.DeviceInfo.VersionString;

			string body = $"Device ID: {deviceId}\n" +
				$"App Version: {Universal.Utilities.StaticUtilities.AppVersion} {platform}\n" +
				$"Account Id: {Universal.Utilities.StaticUtilities.StaticAccountIdString}\n" +
				$"Manufacturer: {manufacturer}\n" +
				$"Model ID: {model}\n" +
				$"Version: {version}\n" +
				$"OS Version: {osver}\n" +
				$"Name: {fullName}\n" +
				$"Phone: {phone}\n" +
				" \n";

			string subject = $"{AppInfo.Current.Name} App Help";

			// The recipient is whatever text the help button currently shows.
			var message = new EmailMessage
			{
				Subject = subject,
				Body = body,
				BodyFormat = EmailBodyFormat.PlainText,
				To = new List<string> { btnEmailCS.Text }
			};

			// Compose failures are only logged, so this async void handler does not throw.
			try { await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(message); }
			catch (Exception ex) { StaticUtilities.DebugMessage(ex.Message); }
		}

	}

	public void Back_Pressed(object sender, EventArgs e)
	{
		Navigation.RemovePage(this);
	}
}
