/*
 * Location detail page: shell navigation supplies a SyrenoAppLocation under the
 * "SyrenoAppLocation" key, and the setter hands it to cvLocationDetails, which holds the injected
 * view model.
 */
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

[QueryProperty(nameof(Location), "SyrenoAppLocation")]
public partial class LocationDetails : ContentPage
{
    private AppShell? _currentShell
    {
        get => Shell.Current as AppShell;
    }

    public LocationDetails(LocationDetailsVM vm)
    {
        InitializeComponent();
        cvLocationDetails.LocationDetailsVM = vm;

        try
        {
            // Any exception here, including one from a null shell, is only logged, so the page
            // still opens.
            _currentShell!.UserSignedInCheck("Location Details");
        }
        catch (Exception e)
        {
            e.Message.DebugMessage();
        }
    }

    public SyrenoAppLocation Location
    {
        set
        {
            cvLocationDetails.SetLocation(value);
        }
    }

    // BACK BUTTON BUTTON
    public void Back_Pressed(object sender, EventArgs e)
    {
        // Removes this page from the navigation stack.
        _currentShell!.Navigation.RemovePage(this);
    }
}
