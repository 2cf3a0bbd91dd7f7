/*
 * Hosts a tab header bound to a LocationHeaderContentVM. SetVM attaches the view model and loads
 * its tabs. Button taps then pass a tab name to SetCurrentTab, which selects that tab and resizes
 * the header strip.
 */
namespace Universal.Pages.ContentViews;

using Enums;
using ViewModels;

public partial class LocationHeaderContentView : ContentView
{
    public LocationHeaderContentVM LocationHeaderContentVM { get; private set; }
    public LocationHeaderContentView()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Call this before SetCurrentTab, which uses the view model without a null check.
    /// </summary>
    public void SetVM(LocationHeaderContentVM vm, TabTypes.Locations tabTypeMask)
    {
        LocationHeaderContentVM = vm;
        BindingContext = LocationHeaderContentVM;
        LocationHeaderContentVM.LoadTabs(tabTypeMask);
    }

    private void ButtonTab_Tapped(object sender, EventArgs e)
    {
        if (sender is Button button)
        {
            SetCurrentTab(button.Text);
        }
        else if (sender is ImageButton imageButton)
        {
            // A missing CommandParameter gives null, which selects the first tab only if none is
            // selected yet.
            var tabName = imageButton.CommandParameter?.ToString();
            SetCurrentTab(tabName);
        }
    }

    public bool HasReadout(TabTypes.Locations readout)
    {
        // Returns false, instead of throwing, until SetVM has run.
        return LocationHeaderContentVM != null && LocationHeaderContentVM.TabReadout.HasFlag(readout);
    }

    public void SetCurrentTab(string? tabName = null)
    {
        if (tabName != null)
        {
            LocationHeaderContentVM.SelectTab(tabName);
            // DETAILS gets a 100-high header spanning two grid rows. Any other name gets 25 and
            // one row.
            headerBorder.HeightRequest = tabName == "DETAILS" ? 100 : 25;
            Grid.SetRowSpan(headerBorder, tabName == "DETAILS" ? 2 : 1);
        }
        else if (LocationHeaderContentVM.SelectedTab == null)
        {
            // Keeps any existing selection.
            LocationHeaderContentVM.SelectTab(0);
        }
    }

    // Back to the first tab (the map), the header strip at its normal height: the Locations page calls it when it opens a store's details.
    public void ResetUiInteractions()
    {
        headerBorder.HeightRequest = 25;
        Grid.SetRowSpan(headerBorder, 1);

        if (LocationHeaderContentVM?.MainTabs is { Length: > 0 })
            LocationHeaderContentVM.SelectTab(0);
    }
}
