/*
 * Keeps one list per list tab in _lists, with the last page loaded for it in _pages. LoadLists
 * fetches the first page of every offered tab in parallel, replaces both dictionaries, then
 * reapplies points, favourites and the current tab. SetCurrentTab rebuilds CurrentItems from the
 * stored lists whose flags the tab covers, and LoadMoreDeals appends later pages to both. The
 * filter set by RefreshPage or FilterDeals is sent with every later fetch, paging included.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Enums;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.ViewModels;

/// <summary>
/// The Rewards tab: one list per tab type (deals, coupons, for-me deals, clubs, redemptions), searched and
/// paged on the server; the selected tab's list is <see cref="CurrentItems"/>.
/// </summary>
public partial class DealsVM : BaseVM
{
    [ObservableProperty]
    private ObservableCollection<BaseDeal> _currentItems = [];

    [ObservableProperty]
    private bool _refreshBusy;

    [ObservableProperty]
    private int _currentPoints;

    /// <summary>
    /// The tabs the account offers.
    /// </summary>
    public TabTypes.Deals Readout { get; set; }

    public TabTypes.Deals? CurrentTab { get; private set; }

    /// <summary>
    /// This order is the order in which a tab covering several lists shows them, e.g. deals before
    /// clubs.
    /// </summary>
    private static readonly TabTypes.Deals[] _listTabs =
        [TabTypes.Deals.Deals, TabTypes.Deals.Coupons, TabTypes.Deals.ForMeDeals, TabTypes.Deals.Clubs, TabTypes.Deals.Redemptions];

    private readonly Dictionary<TabTypes.Deals, List<BaseDeal>> _lists = [];
    private readonly Dictionary<TabTypes.Deals, int> _pages = [];
    private string _filter = string.Empty;
    private bool _loadingMore;

    public bool HasReadout(TabTypes.Deals tab) => Readout.HasFlag(tab);

    protected override async Task<bool> _LoadData()
    {
        if (_currentShell is null)
            return false;

        await LoadLists();
        return true;
    }

    /// <summary>
    /// Shows the list of <paramref name="tab"/> (all the lists it covers for ALL DEALS).
    /// </summary>
    public void SetCurrentTab(TabTypes.Deals tab)
    {
        CurrentTab = tab;

        List<BaseDeal> items = [];
        // Lists of tabs not in Readout were never loaded, so the ContainsKey check skips them.
        foreach (var listTab in _listTabs.Where(x => tab.HasFlag(x) && _lists.ContainsKey(x)))
            items.AddRange(_lists[listTab]);

        CurrentItems = new ObservableCollection<BaseDeal>(items);
    }

    public async Task RefreshPage(string filter)
    {
        RefreshBusy = true;

        try
        {
            // A null filter becomes empty before it reaches every SharedClient call.
            _filter = filter ?? string.Empty;
            await LoadLists();
        }
        finally
        {
            RefreshBusy = false;
        }
    }

    public async Task FilterDeals(string filter)
    {
        _filter = filter ?? string.Empty;
        await LoadLists();
    }

    /// <summary>
    /// Appends the next page of each list the current tab shows.
    /// </summary>
    public async Task LoadMoreDeals()
    {
        // Guards against overlapping calls, e.g. repeated end-of-list events while a fetch is
        // still running.
        if (_loadingMore || !CurrentTab.HasValue)
            return;

        _loadingMore = true;

        try
        {
            foreach (var tab in _listTabs.Where(x => CurrentTab.Value.HasFlag(x) && _pages.ContainsKey(x)))
            {
                // The list is captured before the await so a LoadLists that replaced it meanwhile
                // can be detected below.
                var list = _lists[tab];
                var more = await LoadList(tab, _pages[tab] + 1);
                // An empty page leaves the counter unchanged, so the next call asks for the same
                // page again; a page fetched for a replaced list is dropped.
                if (more.Count == 0 || list != _lists.GetValueOrDefault(tab))
                    continue;

                _pages[tab]++;
                _lists[tab].AddRange(more);

                // CurrentItems is a separate collection built by SetCurrentTab, so new items must
                // be added to it as well.
                foreach (var deal in more)
                    CurrentItems.Add(deal);
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
        finally
        {
            _loadingMore = false;
        }
    }

    public void ToggleSavedDeal(int? id, DealTypes dealType, bool isFavorite)
    {
        if (id == null || id <= 0)
            return;

        // Matches on Id and DealType together, as the lists do elsewhere; the same deal in several
        // lists is updated in each.
        foreach (var deal in _lists.Values.SelectMany(x => x).Where(x => x.Id == id && x.DealType == dealType))
            deal.IsFavorite = isFavorite;
    }

    public void ClearFavorites()
    {
        _isLoaded = false;

        foreach (var deal in _lists.Values.SelectMany(x => x))
            deal.IsFavorite = false;
    }

    /// <summary>
    /// Reads the member's points and enables the redemptions they can afford.
    /// </summary>
    public void UpdateCurrentPoints()
    {
        // A missing or non-numeric value counts as 0 points.
        CurrentPoints = int.TryParse(_currentShell?.CardMemberUser?.CurrentPoints, out int points) ? points : 0;

        if (_lists.TryGetValue(TabTypes.Deals.Redemptions, out var redemptions))
        {
            // With 500 points, a redemption needing 500 is enabled and one needing 501 is not.
            foreach (var redemption in redemptions.OfType<Redemption>())
                redemption.IsEnabled = redemption.PointsNeeded <= CurrentPoints;
        }
    }

    // Loads the first page of every list the account offers, then shows the current tab again.
    private async Task LoadLists()
    {
        var tabs = _listTabs.Where(HasReadout).ToList();
        // Task.WhenAll keeps the input order, so lists[i] belongs to tabs[i].
        var lists = await Task.WhenAll(tabs.Select(x => LoadList(x, 1)));

        // Cleared only after every fetch finishes, so the old lists stay in place during the wait;
        // a tab no longer in Readout loses its list.
        _lists.Clear();
        _pages.Clear();

        for (int i = 0; i < tabs.Count; i++)
        {
            _lists[tabs[i]] = lists[i];
            _pages[tabs[i]] = 1;
        }

        // Points and favourites are set on the new deal objects before SetCurrentTab shows them.
        UpdateCurrentPoints();
        SyncListsWithFavorites();

        if (CurrentTab.HasValue)
            SetCurrentTab(CurrentTab.Value);
    }

    private async Task<List<BaseDeal>> LoadList(TabTypes.Deals tab, int page)
    {
        var user = _currentShell?.CardMemberUser;

        // A missing or non-numeric CardID is sent as 0.
        if (!int.TryParse(user?.CardID, out int cardId))
            cardId = 0;

        string cardNumber = user?.CardNumber ?? string.Empty;
        int accountId = StaticUtilities.StaticAccountIdInt;

        // Coupons drop those for which IsSpecialLimit1 is true; any other tab gets an empty list.
        return tab switch
        {
            TabTypes.Deals.Deals => ProcessSyrenoAppDeals(await SharedClient.GetDeals(cardId, accountId, _filter, page)),
            TabTypes.Deals.Coupons => ProcessSyrenoAppDeals((await SharedClient.GetCoupons(cardId, accountId, _filter, page))?.Where(x => !x.IsSpecialLimit1()).ToList()),
            TabTypes.Deals.ForMeDeals => ProcessSyrenoAppDeals(await SharedClient.GetForMeDeals(cardId, _filter, page)),
            TabTypes.Deals.Clubs => ProcessSyrenoCardClubs(await SharedClient.GetClubs(cardNumber, _filter, page)),
            TabTypes.Deals.Redemptions => ProcessSyrenoRedemptions(await SharedClient.GetRedemptions(cardNumber, _filter, page)),
            _ => []
        };
    }

    // Maps each promotion by its type, as HomeVM does for the home lists.
    private static List<BaseDeal> ProcessSyrenoAppDeals(List<SyrenoAppDeal> deals)
    {
        if (deals == null)
            return [];

        List<BaseDeal> result = [];

        foreach (var deal in deals)
        {
            // The deal is still mapped and listed after the removal message is sent; a default
            // DealType is reported as PromoDeal.
            if (deal.RemoveFromWallet)
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.PromotionId, deal.DealType != default ? deal.DealType : DealTypes.PromoDeal));

            // A rebate is mapped as a Rebate whatever type the API gave.
            if (deal.IsRebate())
                deal.DealType = DealTypes.RebateDeal;

            BaseDeal mappedDeal = deal.DealType switch
            {
                DealTypes.ForMeDeal => ForMeDeal.MapFromSyrenoAppDeal(deal),
                DealTypes.Coupons => Coupon.MapFromSyrenoAppDeal(deal),
                DealTypes.RebateDeal => Rebate.MapFromSyrenoAppDeal(deal),
                _ => Deal.MapFromSyrenoAppDeal(deal),
            };

            // A deal whose Id and DealType repeat keeps only its first occurrence; a null mapping
            // is dropped.
            if (mappedDeal is not null && result.FirstOrDefault(x => x.Id == mappedDeal.Id && x.DealType == mappedDeal.DealType) is null)
                result.Add(mappedDeal);
        }

        return result;
    }

    private static List<BaseDeal> ProcessSyrenoCardClubs(List<SyrenoAppClub> clubs)
    {
        if (clubs == null)
            return [];

        // Highest percentage first, ties ordered by title.
        return [.. clubs
            .Select(CardClub.MapFromSyrenoCardClub)
            .Where(x => x != null)
            .OrderByDescending(x => x.Percentage)
            .ThenBy(x => x.Title)];
    }

    private static List<BaseDeal> ProcessSyrenoRedemptions(List<SyrenoAppRedemption> redemptions)
    {
        if (redemptions == null)
            return [];

        // Cheapest redemption first.
        return [.. redemptions
            .Select(Redemption.MapFromSyrenoRedemption)
            .Where(x => x != null)
            .OrderBy(x => x.PointsNeeded)];
    }

    private void SyncListsWithFavorites()
    {
        // When not signed in, every deal ends up unmarked.
        var walletDeals = _currentShell?.SignedIn == true ? _currentShell.WalletDeals : null;

        // A deal counts as saved only if a wallet deal matches both its Id and its DealType.
        foreach (var deal in _lists.Values.SelectMany(x => x))
            deal.IsFavorite = walletDeals?.Exists(x => x.Id == deal.Id && x.DealType == deal.DealType) ?? false;
    }
}
