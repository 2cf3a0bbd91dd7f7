/*
 * Shows a deal header whose tab buttons sit in grid rows, driven by a view model that SetVM
 * attaches after construction. Tapping a button passes its text to that view model to select the
 * tab, so SetVM must run before any tap.
 */
using Universal.ViewModels;
using Universal.Enums.TabTypes;
using Mopups.Services;
using Universal.Models;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System.Net.NetworkInformation;

namespace Universal.Pages.ContentViews;

public partial class GenericDealHeaderContentView : ContentView
{
    public void SetVM(GenericDealHeaderContentVM vm, GenericTabs tabTypeMask, List<string> tabNames)
    {
        BindingContext = GenericDealHeaderContentVM = vm;
        // Tabs load before the row counts below are read, since those counts depend on the loaded
        // tabs.
        GenericDealHeaderContentVM.LoadTabs(tabTypeMask, tabNames);

        // A row with no tabs collapses to zero height and takes no space.
        if (vm.RowTwoTabsCount == 0)
        {
            grdRowTwo.Height = 0;
        }
        if (vm.RowThreeTabsCount == 0)
        {
            grdRowThree.Height = 0;
        }
    }
    public GenericDealHeaderContentVM GenericDealHeaderContentVM { get; private set; }
    public GenericDealHeaderContentView()
    {
        InitializeComponent();

    }

    private void ButtonTab_Tapped(object sender, EventArgs e)
    {
        var btn = sender as Button;
        if(btn != null)
        {
            // The tab is chosen by the button's visible text.
            GenericDealHeaderContentVM.SelectTab(btn.Text);
        }
    }
}
