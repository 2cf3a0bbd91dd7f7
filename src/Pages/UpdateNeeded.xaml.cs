using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

// Route "UpdateNeeded": AppShell.OnHomeLaunch goes here when the installed version is below LoadedData.RequiredAppVersion.
public partial class UpdateNeeded : ContentPage
{
    private static AppShell _currentShell => Shell.Current as AppShell;

    public UpdateNeededVM UpdateNeededVM { get; private set; }

    public UpdateNeeded(UpdateNeededVM vm)
    {
        InitializeComponent();
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsEnabled = false, IsVisible = false });
        BindingContext = UpdateNeededVM = vm;
    }

    protected override bool OnBackButtonPressed() => true;

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // The VM reloads the configuration, which may have lowered the required version since the app started.
        await UpdateNeededVM.LoadData();

        lblVersions.Text = $"Installed version: {StaticUtilities.AppVersion}\nRequired version: {LoadedData.RequiredAppVersion}";

        if (!IsUpdateNeeded())
        {
            await _currentShell.GoToAsync("..");
            _currentShell.OnHomeLaunch();
        }
    }

    // The same comparison as AppShell.OnHomeLaunch.
    private static bool IsUpdateNeeded()
    {
        if (string.IsNullOrWhiteSpace(LoadedData.RequiredAppVersion))
            return false;

        try
        {
            return new Version(StaticUtilities.AppVersion).CompareTo(new Version(LoadedData.RequiredAppVersion)) < 0;
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            return true;
        }
    }
}
