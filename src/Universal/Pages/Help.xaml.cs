/*
 * A help page that shows the app version, support phone number, support email and expected reply
 * time, and lets the user call, email, open the FAQ or leave. The constructor fills the labels
 * once from LoadedData. The email handler builds a plain-text message of device and member details
 * addressed to whatever the email button shows, so it depends on the constructor having set that
 * text.
 */
using CommunityToolkit.Maui.Core;
using Universal.Utilities;

namespace Universal.Pages;

public partial class Help : ContentPage
{
    /// <summary>
    /// Captured once when the page is built; null when the current shell is not an AppShell.
    /// </summary>
    AppShell _currentShell = Shell.Current as AppShell;

    public Help()
	{
		InitializeComponent();
		lblVersionNumber.Text = "(v " + Microsoft.Maui.ApplicationModel.AppInfo.VersionString + ")";
		// Any exception here is swallowed, so the remaining lines are skipped and those labels
		// keep their XAML text.
		try
		{
			btnCallCS.Text = StaticUtilities.FormatPhoneNumber(LoadedData.HelpPhone);
			btnEmailCS.Text = LoadedData.HelpEmail;
			if (LoadedData.HelpResponseDays > 1)
			{
				// Rewrites the XAML text by plain replacement; with 3 days, "1 day" becomes "3
				// days".
				lResponseTime.Text = lResponseTime.Text.Replace("1", LoadedData.HelpResponseDays.ToString());
				lResponseTime.Text = lResponseTime.Text.Replace("day", "days");
			}
            lblDeviceId.Text += _currentShell.DeviceId.ToString();
        }
        catch (Exception)
        {
		}
	}

	public void PhoneHelp_Clicked(object sender, EventArgs e)
	{
		if (Microsoft.Maui.ApplicationModel.Communication.PhoneDialer.Default.IsSupported)
		{
			// Dials the button's displayed, formatted number rather than the raw HelpPhone value.
			Microsoft.Maui.ApplicationModel.Communication.PhoneDialer.Default.Open(btnCallCS.Text);
		}
	}

    public void FAQ_Clicked(object sender, EventArgs e)
    {
        _currentShell.Navigation.PushAsync(new FAQ());
    }

    public async void EmailHelp_Clicked(object sender, EventArgs e)
    {
        if (Microsoft.Maui.ApplicationModel.Communication.Email.Default.IsComposeSupported)
        {
            var memberUser = _currentShell.CardMemberUser;

            // Name and phone stay empty when no card member user is loaded.
            string fullName = memberUser == null ? "" : $"{memberUser.FirstName.ToTitleCase()} {memberUser.LastName.ToTitleCase()}";
            string phoneNumber = memberUser == null ? "" : memberUser.PhoneNumber;
            string email = LoadedData.FeedbackEmail;
            string deviceId = _currentShell.DeviceId.ToString();
            string platform = Microsoft.Maui.Devices.DeviceInfo.Current.Platform.ToString();
            string manufacturer = Microsoft.Maui.Devices.DeviceInfo.Manufacturer;
            string model = Microsoft.Maui.Devices.DeviceInfo.Model;
            string deviceName = Microsoft.Maui.Devices.DeviceInfo.Name;
            string version = Microsoft.Maui.Devices.DeviceInfo.VersionString;
            var osVersion = Microsoft.Maui.Devices.DeviceInfo.Platform.ToString() + " " + Microsoft.Maui.Devices.DeviceInfo.VersionString;

            string body = $"Device ID: {deviceId}\n" +
                $"App Version: {StaticUtilities.AppVersion} {platform}\n" +
                $"Account Id: {StaticUtilities.StaticAccountIdString}\n" +
                $"Manufacturer: {manufacturer}\n" +
                $"Model ID: {model}\n" +
                $"Version: {version}\n" +
                $"OS Version: {osVersion}\n" +
                $"Name: {fullName}\n" +
                $"Phone: {phoneNumber}\n" +
                $" \n";

            var subject = Microsoft.Maui.ApplicationModel.AppInfo.Current.Name + " App Help";

            // The recipient comes from the button text, which the constructor set from HelpEmail.
            var message = new Microsoft.Maui.ApplicationModel.Communication.EmailMessage
            {
                Subject = subject,
                Body = body,
                BodyFormat = Microsoft.Maui.ApplicationModel.Communication.EmailBodyFormat.PlainText,
                To = new List<string>(new[] { btnEmailCS.Text })
            };

            try
            {
                await Microsoft.Maui.ApplicationModel.Communication.Email.Default.ComposeAsync(message);
            }
            catch (Exception ex)
            {
                // Compose failures are only logged, and the user sees nothing.
                StaticUtilities.DebugMessage(ex.Message);
            }
        }
    }

    public void Back_Pressed(System.Object sender, System.EventArgs e)
    {
        // Removes this page from the stack directly instead of popping.
        Navigation.RemovePage(this);
    }
}
