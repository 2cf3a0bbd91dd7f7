/*
 * Full-screen page for lost connectivity that hides the tab bar and back button and blocks back
 * presses; each tap reloads configuration through its view model and broadcasts
 * RefreshConnectionMessage(true) once the shell reports success.
 */
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.ViewModels;

namespace Universal.Pages;

public partial class NoInternet : ContentPage
{
    private static AppShell _currentShell => Shell.Current as AppShell;
    public NoInternet(NoInternetVM vm)
    {
        InitializeComponent();
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsEnabled = false, IsVisible = false });
        BindingContext = NoInternetVM = vm;
    }

    public NoInternet()
    {
        InitializeComponent();
        Shell.SetTabBarIsVisible(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior { IsEnabled = false, IsVisible = false });
        BindingContext = NoInternetVM = new NoInternetVM();
    }

    public NoInternetVM NoInternetVM { get; private set; }

    /// <summary>
    /// Returning true marks the back press as handled, so the hardware back button cannot leave
    /// this page.
    /// </summary>
    protected override bool OnBackButtonPressed() => true;

    private async void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {
        // Taps during a running load are ignored, so loads never overlap.
        if (NoInternetVM.IsWorking)
            return;

        //refreshing all configurations in order to check for an internet connection
        await NoInternetVM.LoadConfigurationData();
        if (_currentShell._ConfigurationsLoadedSuccessfully)
            WeakReferenceMessenger.Default.Send(new RefreshConnectionMessage(true));
    }
}
