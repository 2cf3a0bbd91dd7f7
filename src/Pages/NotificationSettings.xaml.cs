/*
 * Page with button handlers that open this app's page in the system settings or remove this page
 * from the navigation stack.
 */
namespace Universal.Pages;

public partial class NotificationSettings : ContentPage
{
	public NotificationSettings()
	{
		InitializeComponent();

	}

    public void OpenSettings(object sender, EventArgs e)
    {
        AppInfo.Current.ShowSettingsUI();
    }
    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }
}
