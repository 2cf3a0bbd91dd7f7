/*
 * Shows deals through a DealsVM, working out at construction which tabs exist from LoadedData
 * flags and passing that same set to the header view. Messenger handlers forward wallet
 * add/remove, points, sign-in/out and tab-selection messages to the view model. User actions such
 * as refresh, search, clear filter, tapping a deal and toggling the wallet switch the list's
 * empty-view text to a loading message around the view-model call. A requested starting tab is
 * held in _defaultTab until the page is showing, then applied and cleared.
 */
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Enums;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

[QueryProperty("GoToRewardsTab", "goToRewardsTab")]
public partial class Deals : ContentPage
{
    /// <summary>
    /// Tab name waiting to be applied to the header; set by GoToRewardsTab and used once, then
    /// reset to null, either in that setter or in OnNavigatedTo.
    /// </summary>
    string _defaultTab = null;

    public DealsVM DealsVM { get; private set; }

    private AppShell _currentShell => Shell.Current as AppShell;


    public Deals(DealsVM vm)
    {
        InitializeComponent();

        BindingContext = DealsVM = vm;

        WeakReferenceMessenger.Default.Register<AddDealToSavedDealsMessage>(this, HandleAddToWalletDealsMessage);
        WeakReferenceMessenger.Default.Register<RemoveDealFromSavedDealsMessage>(this, HandleRemoveFromSavedDealsMessage);
        WeakReferenceMessenger.Default.Register<UpdatePointsMessage>(this, HandleUpdatePointsMessage);
        WeakReferenceMessenger.Default.Register<SignInMessage>(this, HandleSignInMessage);
        WeakReferenceMessenger.Default.Register<SignOutMessage>(this, HandleSignOutMessage);
        WeakReferenceMessenger.Default.Register<SelectedTabMessage<Enums.TabTypes.Deals>>(this, HandleSelectedTabMessage);

        // AllDeals and Deals are always present; the others are OR'd in from account data, e.g.
        // ShowPoints true, no clubs, no coupons and promotions not excluded gives
        // AllDeals|Deals|Redemptions|ForMeDeals.
        Enums.TabTypes.Deals filter = Enums.TabTypes.Deals.AllDeals | Enums.TabTypes.Deals.Deals;

        if (LoadedData.ShowPoints)
            filter |= Enums.TabTypes.Deals.Redemptions;

        if (LoadedData.AccountHasClubs)
            filter |= Enums.TabTypes.Deals.Clubs;

        if (LoadedData.AccountHasCoupons)
            filter |= Enums.TabTypes.Deals.Coupons;

        if (!LoadedData.ExcludeSyrenoPromotions)
            filter |= Enums.TabTypes.Deals.ForMeDeals;

        DealsVM.Readout = filter;

        // The header gets the same flag set as Readout so its tabs match the view model.
        cvHeader.SetVM(new DealHeaderContentVM(), filter);
    }

    public bool GoToRewardsTab
    {
        set
        {
            // A false value leaves any pending tab untouched.
            if (!value) return;

            // Rewards wins over Clubs; if neither tab exists, _defaultTab keeps whatever it
            // already held.
            if (DealsVM.HasReadout(Enums.TabTypes.Deals.Redemptions))
                _defaultTab = "REWARDS";
            else if (DealsVM.HasReadout(Enums.TabTypes.Deals.Clubs))
                _defaultTab = "CLUBS";

            // When the page is already showing, the tab is applied now; otherwise it waits for
            // OnNavigatedTo.
            if (_currentShell.CurrentPage == this)
            {
                cvHeader.SetCurrentTab(_defaultTab);

                _defaultTab = null;
            }
        }
    }

    [RelayCommand]
    private async void RefreshPage()
    {
        cvDeals.EmptyView = "Loading Deals...";

        // A null Text becomes an empty filter; surrounding spaces are trimmed.
        string filter = filterText.Text?.Trim() ?? string.Empty;

        await DealsVM.RefreshPage(filter);

        cvDeals.EmptyView = "No deals to display.";
    }

    /// <summary>
    /// Event-handler overload that delegates to the command method.
    /// </summary>
    private void RefreshPage(object sender, EventArgs e)
    {
        RefreshPage();
    }

    public async void LoadMoreDeals(object sender, EventArgs e)
    {
        await DealsVM.LoadMoreDeals();
    }

    /// <summary>
    /// Serves both the search button and the Entry's return key, reading the filter from
    /// CommandParameter or ReturnCommandParameter. A null parameter returns before the keyboard is
    /// hidden; any other sender skips filtering but still hides it.
    /// </summary>
    public async void BtnSearchDeals_Tapped(object sender, EventArgs e)
    {
        if (sender is ImageButton button)
        {
            if (button.CommandParameter is null)
                return;

            cvDeals.EmptyView = "Loading Deals...";

            await DealsVM.InvokeAsyncTask(DealsVM.FilterDeals(button.CommandParameter.ToString().Trim()));

            cvDeals.EmptyView = "No deals to display.";
        }
        else
        {
            if (sender is Entry entry)
            {
                if (entry.ReturnCommandParameter is null)
                    return;

                cvDeals.EmptyView = "Loading Deals...";

                await DealsVM.InvokeAsyncTask(DealsVM.FilterDeals(entry.ReturnCommandParameter.ToString().Trim()));

                cvDeals.EmptyView = "No deals to display.";
            }
        }

        await filterText.HideKeyboardAsync();
    }

    private async void BtnClearFilter_Tapped(object sender, EventArgs e)
    {
        cvDeals.EmptyView = "Loading Deals...";

        // The text box is cleared first so it matches the empty filter sent next.
        filterText.Text = string.Empty;

        await DealsVM.InvokeAsyncTask(DealsVM.FilterDeals(string.Empty));

        cvDeals.EmptyView = "No deals to display.";
    }

    private async void Deal_Tapped(object sender, EventArgs e)
    {
        // Taps are ignored while the view model is working; the control's BindingContext must be a
        // BaseDeal for the cast.
        if (sender is BindableObject control && !DealsVM.IsWorking)
        {
            BaseDeal deal = (BaseDeal)control.BindingContext;

            await DealsVM.NavigateAsync(new DealDetails(deal));
        }
    }

    private async void Deal_TappedGesture(object sender, TappedEventArgs e)
    {
        if (sender is BindableObject control && !DealsVM.IsWorking)
        {
            BaseDeal deal = (BaseDeal)control.BindingContext;

            await DealsVM.NavigateAsync(new DealDetails(deal));
        }
    }

    private void HandleRemoveFromSavedDealsMessage(object recipient, RemoveDealFromSavedDealsMessage message)
    {
        DealsVM.ToggleSavedDeal(message.Id, message.DealType, false);
    }

    private void HandleAddToWalletDealsMessage(object recipient, AddDealToSavedDealsMessage message)
    {
        // A null Deal yields a null Id and DealType 0.
        DealsVM.ToggleSavedDeal(message.Deal?.Id, message.Deal?.DealType ?? 0, true);
    }

    private void HandleUpdatePointsMessage(object recipient, UpdatePointsMessage message)
    {
        DealsVM.UpdateCurrentPoints();
    }

    private void HandleSignInMessage(object recipient, SignInMessage message)
    {
        DealsVM.ClearFavorites();

        // Missing user or unparsable points give 0, e.g. "250" gives 250 and "abc" gives 0.
        DealsVM.CurrentPoints = int.TryParse(_currentShell.CardMemberUser?.CurrentPoints ?? string.Empty, out int points) ? points : 0;
    }

    private void HandleSignOutMessage(object recipient, SignOutMessage message)
    {
        DealsVM.ClearFavorites();

        DealsVM.CurrentPoints = 0;
    }

    private async void HandleSelectedTabMessage(object recipient, SelectedTabMessage<Enums.TabTypes.Deals> message)
    {
        // The tab row doubles from 55 to 110 when the external row is displayed.
        grdTabRow.Height = message.DisplayExternalRow ? 110 : 55;

        // The first tab selection is set directly; later ones go through InvokeAction.
        if (!DealsVM.CurrentTab.HasValue)
        {
            DealsVM.SetCurrentTab(message.SelectedTab);
        }
        else
        {
            await DealsVM.InvokeAction(() => DealsVM.SetCurrentTab(message.SelectedTab));
        }
    }

    public async void ToggleWallet_Tap(object sender, EventArgs e)
    {
        // Signed-out users get the sign-in prompt instead of a wallet change.
        if (_currentShell?.SignedIn == false)
        {
            _currentShell.UserSignedInCheck("Add to Wallet");

            return;
        }

        if (sender is ImageButton button)
        {
            BaseDeal deal = (BaseDeal)button.BindingContext;

            if (deal is Redemption redemption)
            {
                // An affordable instant redemption opens its details instead of toggling the
                // wallet, e.g. PointsNeeded 100 with points "150" navigates, while "50" or
                // unparsable text (0) falls through to UpdateWallet.
                if (redemption.IsInstantRedemption && redemption.PointsNeeded <= (int.TryParse(_currentShell.CardMemberUser?.CurrentPoints, out int points) ? points : 0))
                {
                    await DealsVM.NavigateAsync(new DealDetails(deal));
                    return;
                }
            }

            UpdateWallet(deal);
        }
    }

    /// <summary>
    /// This page is registered for both messages it sends, so its own handlers end up calling
    /// ToggleSavedDeal.
    /// </summary>
    private static void UpdateWallet(BaseDeal deal)
    {
        if (!deal.IsFavorite)
        {
            WeakReferenceMessenger.Default.Send(new AddDealToSavedDealsMessage(deal));
        }
        else
        {
            WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.Id, deal.DealType));
        }
    }

    protected async override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // Cleared so that deal taps are not blocked when returning to the page.
        DealsVM.IsWorking = false;

        if (_currentShell.SignedIn)
        {
            // Points are refreshed before the deal data loads.
            await _currentShell.UpdateCurrentPoints();
        }

        await DealsVM.LoadData();

        cvDeals.EmptyView = "No deals to display.";

        cvHeader.SetCurrentTab(_defaultTab);

        _defaultTab = null;
    }

    protected override bool OnBackButtonPressed()
    {
        // Returning true suppresses the default back navigation after switching to the Home tab.
        DealsVM.NavigateToTab("Home");

        return true;
    }
}
