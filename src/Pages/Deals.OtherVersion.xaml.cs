/*
 * Hosts the deals list bound to DealsViewModel. The VM's ScrollTopRequested event and the search
 * button both scroll cvDeals back to the top, and reaching the end of the list loads more deals.
 * When the page is opened with goToRewardsTab, completing a non-empty search sends its text to the
 * Rewards tab.
 */
using Universal.ViewModels;

namespace Universal.Pages;

[QueryProperty(nameof(GoToRewardsTab), "goToRewardsTab")]
public partial class Deals : ContentPage
{
    private DealsViewModel _dealsViewModel;

    public bool GoToRewardsTab { get; set; }

    public Deals(DealsViewModel dealsPageViewModel)
	{
		InitializeComponent();
		BindingContext = _dealsViewModel = dealsPageViewModel;
		_dealsViewModel.ScrollTopRequested += () => { cvDeals.ScrollTo(0, 0, ScrollToPosition.Start, false); };
		SetValue(Shell.NavBarHasShadowProperty, false);

        Title = ConstantsSettings.PageTabTitleDeals;
    }

	private void BtnSearchDeals_Tapped(object sender, EventArgs e)
	{
		cvDeals.ScrollTo(0, 0, ScrollToPosition.Start, false);
    }
	
	private void OnComplete(object sender, EventArgs e)
	{
		if (GoToRewardsTab && !string.IsNullOrEmpty(filterText.Text))
		{
			// The text is URL-escaped for the query, and the flag is cleared so later searches
			// stay on this page.
			Shell.Current.GoToAsync($"//{ConstantsSettings.PageTabTitleRewards}?search={Uri.EscapeDataString(filterText.Text)}", false);
            GoToRewardsTab = false;
        }
	}

	private void BtnClearFilter_Tapped(object sender, EventArgs e)
	{
		filterText.Text = string.Empty;
    }

	private void LoadMoreDeals(object sender, EventArgs e) => _dealsViewModel.LoadMoreNewDealsCommand.ExecuteAsync(null);
}
