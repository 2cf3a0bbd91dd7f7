/*
 * Code-behind for a page that passes user actions to the injected MoreVM. Taps on tiles run each
 * tile's ClickAction through the view model. Arriving at the page clears IsWorking and reloads
 * data. The home button and the hardware back button both go to the Home tab.
 */
using Universal.ViewModels;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using Universal.Views;
using CommunityToolkit.Maui.Views;

namespace Universal.Pages;

public partial class More : ContentPage
{
	readonly MoreVM MoreVM;

	AppShell? _currentShell => Shell.Current as AppShell;

    public More(MoreVM vm)
	{
		InitializeComponent();
		BindingContext = MoreVM = vm;
	}

    private void HomeButton_Clicked(object sender, EventArgs e)
    {
        MoreVM.NavigateToTab("Home");
    }

    private async void ImageButton_Clicked(object sender, EventArgs e)
    {
        if(sender is ImageButton ib)
        {
            // The cast expects each tapped element to be bound to a MoreImageTabVM; any other
            // binding context throws InvalidCastException.
            var imgTab = (MoreImageTabVM)ib.BindingContext;
            await MoreVM.InvokeAsyncTask(imgTab.ClickAction());
        }

        if (sender is Label l)
        {
            var lblTab = (MoreImageTabVM)l.BindingContext;
            await MoreVM.InvokeAsyncTask(lblTab.ClickAction());
        }

		if (sender is Grid g)
		{
			var gridTab = (MoreImageTabVM)g.BindingContext;
			await MoreVM.InvokeAsyncTask(gridTab.ClickAction());
		}
    }

    /// <summary>
    /// This overload handles tap gestures, while the EventArgs one handles Clicked, so buttons,
    /// labels and grids share the same behaviour.
    /// </summary>
    private async void ImageButton_Clicked(object sender, TappedEventArgs e)
    {
        if (sender is ImageButton ib)
        {
            var imgTab = (MoreImageTabVM)ib.BindingContext;
            await MoreVM.InvokeAsyncTask(imgTab.ClickAction());
        }

        if (sender is Label l)
        {
            var lblTab = (MoreImageTabVM)l.BindingContext;
            await MoreVM.InvokeAsyncTask(lblTab.ClickAction());
        }

        if (sender is Grid g)
        {
            var gridTab = (MoreImageTabVM)g.BindingContext;
            await MoreVM.InvokeAsyncTask(gridTab.ClickAction());
        }
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
	{
		base.OnNavigatedTo(args);
		MoreVM.IsWorking = false;
        await MoreVM.LoadData();
	}

    protected override bool OnBackButtonPressed()
    {
        MoreVM.NavigateToTab("Home");
        // Returning true marks the back press as handled, so the default back navigation is
        // replaced by the switch to Home.
        return true;
    }
}
