/*
 * Loads the tobacco deals screen. It fetches several kinds of age-restricted offers at the same
 * time from the shared web client and keeps only those whose age restriction reads "tobacco". It
 * merges them into one list and groups that list by category name, and the category names become
 * the header tabs. When the fetched HTML offer is non-empty, the personalized tab goes in front of
 * them. Choosing a tab fills CurrentItems from the grouped dictionary. Saved-deal, sign-out and
 * tab-selection messages arrive through the weak reference messenger and update the IsFavorite
 * flags on the same deal objects that both the dictionary and the visible list hold.
 */
using System.Collections.ObjectModel;
using Microsoft.Maui.Controls;
using Universal.Enums;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Pages.ContentViews;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Universal.Models;
using Universal.Utilities;
using CommunityToolkit.Maui.Core.Extensions;
using Universal;

namespace Universal.ViewModels
{
    public partial class TobaccoDealsVM : BaseVM
    {
        [ObservableProperty]
        public CustomizableDealsTabVM[] _tobaccoTabs;

        /// <summary>
        /// Name of the extra leading tab. SetCurrentTab compares the upper-cased selected tab name
        /// against it to decide whether the HTML offer is shown.
        /// </summary>
        public const string PERSONALIZED_TAB_NAME = "YOUR OFFERS";
        [ObservableProperty]
        private string _favoriteStore;
        [ObservableProperty]
        private ObservableCollection<BaseDeal> _currentItems;
        [ObservableProperty]
        private HtmlWebViewSource _pPlusOffer;
        /// <summary>
        /// Set only when an offer fetch returns non-empty HTML. It is sent as the item id of the
        /// impression event logged when the personalized tab is selected.
        /// </summary>
        private int PPlusAssetId;
        [ObservableProperty]
        private bool _showPPlus;
        [ObservableProperty]
        public GenericDealHeaderContentView _tabHeader;
        [ObservableProperty]
        public bool _loadingDeals;
        [ObservableProperty]
        private bool _refreshBusy;
        public TabTypes.GenericTabs? CurrentTab { get; private set; }
        /// <summary>
        /// Maps a category name to its deals. Its keys become the header tab names, and
        /// UpdateCurrentList reads it to build CurrentItems.
        /// </summary>
        public Dictionary<string, List<BaseDeal>> _allDealsSorted = new Dictionary<string, List<BaseDeal>>();
        private List<BaseDeal> _allDealsUnsorted = new List<BaseDeal>();
        private List<BaseDeal> _allLfpsUnsorted = new List<BaseDeal>();
        /// <summary>
        /// Page number passed to every paged fetch. It is reset to 1 at the start of each load.
        /// </summary>
        private int _page = 1;

        public TobaccoDealsVM()
        {
            // Registration happens before loading starts. Because of that, the removal messages
            // sent by the processing methods during the load also reach this view model's own
            // handler.
            RegisterMessages();
            _LoadData();
        }

        /// <summary>
        /// Returns false without loading when there is no shell. Otherwise it returns true, both
        /// after a normal load and after an exception, which is caught and clears the shell's
        /// navigation stack.
        /// </summary>
        protected override async Task<bool> _LoadData()
        {
            if (_currentShell is null)
            {
                return false;
            }
            IsWorking = true;
            try
            {
                await LoadAllDealDataByType();
                var currentTab = TabTypes.GenericTabs.Zero;

                // PPlusOffer was set during the awaited load. Its HTML is empty when the user is
                // signed out, when the fetch failed or when no HTML came back. Example: with keys
                // "CIGARS" and "CHEW" and non-empty HTML, the tabs are "YOUR OFFERS", "CIGARS",
                // "CHEW".
                if (PPlusOffer.Html.Length == 0)
                {
                    TabHeader.SetVM(new GenericDealHeaderContentVM(), currentTab, _allDealsSorted.Keys.ToList());
                }
                else
                {
                    TabHeader.SetVM(new GenericDealHeaderContentVM(), currentTab,
                                    new List<string> {PERSONALIZED_TAB_NAME}.Concat(_allDealsSorted.Keys.ToList()).ToList() );
                }
                // Selects the first header tab. When HTML is present, that is the personalized
                // tab: it has no dictionary key, so CurrentItems becomes empty and ShowPPlus turns
                // on.
                if (TabHeader.GenericDealHeaderContentVM.RowOneTabs.Count() > 0)
                {
                    SetCurrentTab(currentTab, TabHeader.GenericDealHeaderContentVM.RowOneTabs.ElementAt(0).DisplayText);
                }
            }
            catch (Exception ex)
            { 
                _currentShell.ClearNavigationStack();
            }

            IsWorking = false;
            return true;
        }
        /// <summary>
        /// Starts eight fetches together and awaits them all. It then appends their results in a
        /// fixed order: for-me deals, deals, coupons, clubs, redemptions, rebates, then LFP deals.
        /// The sort by category id that follows is stable, so this order still holds within each
        /// category id.
        /// </summary>
        private async Task<bool> LoadAllDealDataByType()
        {
            LoadingDeals = true;
            _allDealsUnsorted.Clear();
            _page = 1;

            Task<List<ForMeDeal>> allSyrenoDealsTask = LoadAllSyrenoDeals();
            Task<List<Deal>> allDealsTask = LoadAllDeals();
            Task<List<Coupon>> allCouponsTask = LoadAllCoupons();
            Task<List<CardClub>> allClubsTask = LoadAllClubs();
            Task<List<Redemption>> allRedemptionsTask = LoadAllRedemptions();
            Task<List<Rebate>> allRebatesTask = LoadAllRebates();
            Task<List<BaseDeal>> loadLfpTask = LoadLfpDeals();
            Task loadPPlusTask = LoadPPlusData();
            // If any of these tasks throws, WhenAll rethrows and the exception reaches the catch
            // in _LoadData. The offer fetch catches its own exceptions, so it never causes this.
            await Task.WhenAll(allSyrenoDealsTask, allDealsTask, allCouponsTask, allClubsTask, allRedemptionsTask, allRebatesTask, loadLfpTask, loadPPlusTask);
            foreach (var deal in allSyrenoDealsTask.Result)
            {
                _allDealsUnsorted.Add(deal);
            }
            foreach (var deal in allDealsTask.Result)
            {
                _allDealsUnsorted.Add(deal);
            }
            foreach (var coupon in allCouponsTask.Result)
            {
                _allDealsUnsorted.Add(coupon);
            }
            foreach (var club in allClubsTask.Result)
            {
                _allDealsUnsorted.Add(club);
            }
            foreach (var redemption in allRedemptionsTask.Result)
            {
                _allDealsUnsorted.Add(redemption);
            }
            foreach (var rebate in allRebatesTask.Result)
            {
                _allDealsUnsorted.Add(rebate);
            }
            var lfps = loadLfpTask.Result.ToList();
            _allDealsUnsorted.AddRange(lfps);

            // SortDealsByCategory reads PPlusOffer, so it has to run after the offer task has
            // finished, which the WhenAll above ensures.
            SortDealsByCategory(_allDealsUnsorted);

            LoadingDeals = false;
            return true;
        }
        /// <summary>
        /// Maps every returned item to an LfpDeal and, unlike the other loaders, applies no tobacco
        /// filter.
        /// </summary>
        private async Task<List<BaseDeal>> LoadLfpDeals()
        {
            List<BaseDeal> results = [];
            var lfps = await WebClients.SharedClient.GetAgeRestrictedLfpDeals(string.Empty);
            foreach (var lfp in lfps)
            {
                results.Add(LfpDeal.MapFromSyrenoAppDeal(lfp));
            }
            return results;
        }
        private async Task LoadPPlusData()
        {
            var html = await GetModalHtml();
            // On iOS only, non-empty HTML is wrapped in a full document whose viewport is fixed to
            // the device width with zoom capped at 1. Empty HTML stays empty, so the empty checks
            // in _LoadData and SortDealsByCategory still see it as empty.
            if(Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                if(!string.IsNullOrEmpty(html))
                {
                    html = "<!DOCTYPE html><html><head> <meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/> <title>Talrizo Deals</title></head><body>"+ html + "</body></html>";
                }
            }
            PPlusOffer = new HtmlWebViewSource { Html =  html};

        }
        /// <summary>
        /// Returns an empty string in three cases: the user is signed out, the response has no
        /// non-modal HTML, or the call throws (the message is logged).
        /// </summary>
        private async Task<string> GetModalHtml()
        {
            if (!_currentShell.SignedIn)
            {
                return string.Empty;
            }
            var cardNumber = _currentShell.CardMemberUser.CardNumber;
            try
            {
                var result = await WebClients.SharedClient.GetTalrizoDigitalAssetByCardNumber(cardNumber);
                if (string.IsNullOrEmpty(result.NonmodalHtml)) { return string.Empty; }
                PPlusAssetId = result.TalrizoDigitalAssetId;
                return result.NonmodalHtml;

            }
            catch (System.Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
                return string.Empty;
            }
        }
        private async Task<List<ForMeDeal>> LoadAllSyrenoDeals()
        {
            // When the exclude-promotions setting in LoadedData is on, this source adds nothing to
            // the merged list.
            if(LoadedData.ExcludeSyrenoPromotions)
            {
                return [];
            }
            var result = await WebClients.SharedClient.GetAgeRestrictedDeals(string.Empty, _page);
            if (result == null)
            {
                return [];
            }
            // The comparison lower-cases the age restriction's string form, so "Tobacco" and
            // "TOBACCO" both match.
            var tobaccoDeals = result.Where(m => m.AgeRestriction.ToString().ToLower() == "tobacco").ToList();

            return ProcessSyrenoAppDealsAsForMe(tobaccoDeals);
        }
        private async Task<List<Deal>> LoadAllDeals()
        {
            var cardId = _currentShell.CardMemberUser.CardID;
            var result = await WebClients.SharedClient.GetProprietaryAgeRestrictedDeals(string.Empty, cardId, _page);
            if(result == null) { return []; }
            var tobaccoDeals = result.Where(m => m.AgeRestriction.ToString().ToLower() == "tobacco").ToList();

            return ProcessSyrenoAppDeals(tobaccoDeals);
        }
        private async Task<List<Coupon>> LoadAllCoupons()
        {
            var cardId = _currentShell.CardMemberUser.CardID;
            var cardNumber = _currentShell.CardMemberUser.CardNumber;
            // int.Parse throws a FormatException if the card id is not numeric, and that faults
            // this task.
            var result = await WebClients.SharedClient.GetAgeRestrictedCoupons(int.Parse(cardId), cardNumber, StaticUtilities.StaticAccountIdInt, _page, "");
            if (result == null) { return []; }
            var tobaccoCoupons = result.Where(m => m.AgeRestriction.ToString().ToLower() == "tobacco").ToList();
            List<SyrenoAppDeal> finalTobaccoCoupons = [];

            // Drops every item for which IsSpecialLimit1 returns true.
            foreach (var item in tobaccoCoupons)
            {
                if (!item.IsSpecialLimit1())
                {
                    finalTobaccoCoupons.Add(item);
                }
            }

            // After mapping, only results whose DealType is Coupons are kept.
            return ProcessSyrenoAppCoupons(finalTobaccoCoupons);
        }
        private async Task<List<CardClub>> LoadAllClubs()
        {
            var cardId = _currentShell.CardMemberUser.CardID;
            var result = await WebClients.SharedClient.GetAgeRestrictedClubs(_currentShell.CardMemberUser.CardNumber, _page);
            if (result == null) { return []; }
            var tobaccoClubs = result.Where(m => m.AgeRestriction.ToString().ToLower() == "tobacco").ToList();
            return ProcessSyrenoCardClubs(tobaccoClubs);
        }
        private async Task<List<Redemption>> LoadAllRedemptions()
        {
            var cardId = _currentShell.CardMemberUser.CardID;
            var result = await WebClients.SharedClient.GetAgeRestrictedRedemptions(_currentShell.CardMemberUser.CardNumber, _page);
            if (result == null) { return []; }
            var tobaccoRedemptions = result.Where(m => m.AgeRestriction.ToString().ToLower() == "tobacco").ToList();

            return ProcessSyrenoRedemptions(tobaccoRedemptions);
        }
        private async Task<List<Rebate>> LoadAllRebates()
        {
            var cardId = _currentShell.CardMemberUser.CardID;
            var result = await WebClients.SharedClient.GetAgeRestrictedRebates(string.Empty, cardId, _page);
            if (result == null) { return []; }
            var tobaccoRebates = result.Where(m => m.AgeRestriction.ToString().ToLower() == "tobacco").ToList();
            foreach (var rebate in tobaccoRebates)
            {
                // The deal type is set to RebateDeal on each source item before the mapping step.
                rebate.DealType = Enums.DealTypes.RebateDeal;
            }
            return ProcessSyrenoAppDealsAsRebates(tobaccoRebates);
        }

        /// <summary>
        /// Each item flagged RemoveFromWallet triggers a removal message carrying its promotion id,
        /// here with type PromoDeal. Flagged items still stay in the returned list; only nulls from
        /// the mapper are dropped. The three processing methods below follow the same pattern with
        /// their own deal types.
        /// </summary>
        private List<Deal> ProcessSyrenoAppDeals(List<SyrenoAppDeal> deals)
        {
            if (deals == null) { return []; }
            var dealsToRemove = deals.Where(x => x.RemoveFromWallet).ToList();
            foreach (var deal in dealsToRemove)
            {
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.PromotionId, Enums.DealTypes.PromoDeal));
            }
            return [.. deals.Select(Deal.MapFromSyrenoAppDeal).Where(x => x != null)];
        }
        /// <summary>
        /// Same removal pattern as the method above, mapping to ForMeDeal and using type PromoDeal.
        /// </summary>
        private List<ForMeDeal> ProcessSyrenoAppDealsAsForMe(List<SyrenoAppDeal> deals)
        {
            if (deals == null) { return []; }
            var dealsToRemove = deals.Where(x => x.RemoveFromWallet).ToList();
            foreach (var deal in dealsToRemove)
            {
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.PromotionId, Enums.DealTypes.PromoDeal));
            }
            return [.. deals.Select(ForMeDeal.MapFromSyrenoAppDeal).Where(x => x != null)];
        }
        /// <summary>
        /// Same removal pattern, mapping to Rebate and using type RebateDeal.
        /// </summary>
        private List<Rebate> ProcessSyrenoAppDealsAsRebates(List<SyrenoAppDeal> deals)
        {
            if (deals == null) { return [];  }
            var dealsToRemove = deals.Where(x => x.RemoveFromWallet).ToList();
            foreach (var deal in dealsToRemove)
            {
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.PromotionId, Enums.DealTypes.RebateDeal));
            }
            return [.. deals.Select(Rebate.MapFromSyrenoAppDeal).Where(x => x != null)];
        }

        /// <summary>
        /// Same removal pattern, using type Coupons. It is static because it needs no instance
        /// state.
        /// </summary>
        private static List<Coupon> ProcessSyrenoAppCoupons(List<SyrenoAppDeal> coupons)
        {
            if (coupons == null) { return []; }
            var couponsToRemove = coupons.Where(x => x.RemoveFromWallet).ToList();
            foreach (var coupon in couponsToRemove)
            {
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(coupon.PromotionId, Enums.DealTypes.Coupons));
            }
            return coupons.Select(Coupon.MapFromSyrenoAppDeal).Where(x => x != null && x.DealType == Enums.DealTypes.Coupons).ToList();
        }
        /// <summary>
        /// Sorts by Percentage descending, then by Title. Example: (10%, "B"), (20%, "A"), (10%,
        /// "A") becomes (20%, "A"), (10%, "A"), (10%, "B").
        /// </summary>
        private static List<CardClub> ProcessSyrenoCardClubs(List<SyrenoAppClub> clubs)
        {
            return clubs.Select(CardClub.MapFromSyrenoCardClub)
                            .Where(x => x != null)
                            .OrderByDescending(x => x.Percentage)
                            .ThenBy(x => x.Title)
                            .ToList();
        }
        /// <summary>
        /// Orders redemptions by PointsNeeded ascending and enables each one the user can afford. A
        /// null card member or unparsable points counts as 0. Example: with 150 points, items
        /// needing 100, 150 and 200 come out enabled, enabled, disabled.
        /// </summary>
        private List<Redemption> ProcessSyrenoRedemptions(List<SyrenoAppRedemption> redemptions)
        {
            var allRedemptions = redemptions
                                    .Select(Redemption.MapFromSyrenoRedemption)
                                    .Where(x => x != null)
                                    .OrderBy(x => x.PointsNeeded).ToList();
            if(!int.TryParse(_currentShell.CardMemberUser?.CurrentPoints, out int userPoints))
            {
                userPoints = 0;
            }
            foreach (var redemption in allRedemptions)
            {
                redemption.IsEnabled = (redemption.PointsNeeded <= userPoints);
            }
            return allRedemptions;
        }

        /// <summary>
        /// Allows at most 8 distinct category tabs, or 7 when the offer HTML is non-empty because
        /// the personalized tab takes a slot. Deals whose category already has a key are added
        /// without using a slot. Each new name uses one slot. Once no slots remain, any deal with a
        /// new name is renamed "OTHER" and grouped there. Example: with 7 slots and 9 categories,
        /// every deal of the 8th and 9th categories (in id order) lands in "OTHER".
        /// </summary>
        private bool SortDealsByCategory(List<BaseDeal> allDealsUnsorted)
        {
            int discretionaryTabs = 8;

            if (!string.IsNullOrEmpty(PPlusOffer.Html))
            {
                discretionaryTabs--;
            }
            // Deals are visited by CategoryId ascending, with id 0 moved last through
            // Int32.MaxValue. This decides which categories get their own tab.
            foreach (BaseDeal deal in allDealsUnsorted.OrderBy(x => x.CategoryId == 0 ? Int32.MaxValue : x.CategoryId).ToList())
            {
                string categoryName = deal.CategoryName;
                if (_allDealsSorted.ContainsKey(categoryName))
                {
                    _allDealsSorted[categoryName].Add(deal);
                }
                else
                {
                    var initialDeals = new List<BaseDeal> { deal };
                    if (discretionaryTabs == 0)
                    {
                        // This changes CategoryName on the deal object itself, so every later
                        // reader sees "OTHER".
                        deal.CategoryName = "OTHER";
                    }
                    else
                    {
                        discretionaryTabs--;
                    }
                    // When a slot was free, the name is new and the else branch creates it. The
                    // first branch matters when "OTHER" already exists, or when a server category
                    // is literally named "OTHER".
                    if (_allDealsSorted.ContainsKey(deal.CategoryName))
                    {
                        _allDealsSorted[deal.CategoryName].Add(deal);
                    }
                    else
                    {
                        _allDealsSorted.Add(deal.CategoryName, initialDeals);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns early when the user is signed out or the wallet is null or empty. Otherwise it
        /// sets IsFavorite on every grouped deal according to whether its Id appears among the
        /// wallet ids; deal type is not compared here.
        /// </summary>
        public void SyncListsWithFavorites()
        {
            if (!_currentShell.SignedIn)
            {
                return;
            }
            if (_currentShell.WalletDeals is null)
            {
                return;
            }
            if (!_currentShell.WalletDeals.Any())
            {
                return;
            }
            var idDictionary = _currentShell.WalletDeals.GroupBy(x => x.DealType)
                                            .ToDictionary(x => x.Key, x => x.Select(y => y.Id));
            var idsList = new List<int>();
            // Gathers ids from each group whose key is a defined DealTypes value.
            foreach (Enums.DealTypes dealType in Enum.GetValues(typeof(Enums.DealTypes)).Cast<Enums.DealTypes>().ToList())
            {
                if (idDictionary.TryGetValue(dealType, out var ids))
                {
                    idsList.AddRange(ids);
                }
            }

            foreach (var list in _allDealsSorted)
            {
                foreach (var deal in list.Value)
                {
                    deal.IsFavorite = idsList.Contains(deal.Id);
                }
            }
        }
        public async Task RefreshPage()
        {
            RefreshBusy = true;
            RefreshBusy = false;
        }
        /// <summary>
        /// Ignores null or non-positive ids. It updates the grouped deals and the visible list in
        /// two background tasks that are not awaited, so the flags may change after this method
        /// returns. A match needs both the Id and the DealType to agree. SingleOrDefault throws if
        /// one list holds two matches, and that exception stays inside its task.
        /// </summary>
        public void ToggleSavedDeal(int? promoId, Enums.DealTypes dealType, bool isFavorite)
        {
            if (promoId is null or <= 0)
            {
                return;
            }
            Task.Run(() =>
            {
                foreach (var keyValuePair in _allDealsSorted)
                {
                    var tabDeal = keyValuePair.Value.SingleOrDefault(x => x.Id == promoId && x.DealType == dealType);
                    if (tabDeal is not null)
                    {
                        tabDeal.IsFavorite = isFavorite;
                    }
                }
                return;
            });
            Task.Run(() =>
            {
                var currentTabDeal = CurrentItems.SingleOrDefault(x => x.Id == promoId && x.DealType == dealType);
                if (currentTabDeal is not null)
                {
                    currentTabDeal.IsFavorite = isFavorite;

                }
                return;
            });
        }
        /// <summary>
        /// Marks the view model as not loaded and clears every IsFavorite flag in a background
        /// task. CurrentItems holds the same objects, so the visible items change as well.
        /// </summary>
        public void ClearFavorites()
        {
            _isLoaded = false;
            Task.Run(() =>
            {
                foreach (var keyValuePair in _allDealsSorted)
                {
                    foreach (var deal in keyValuePair.Value)
                    {
                        deal.IsFavorite = false;
                    }
                }
                return;
            });
        }
        /// <summary>
        /// Undoes the same four registrations made in RegisterMessages. Until then, the handlers
        /// keep running as long as the view model is alive.
        /// </summary>
        public void UnregisterMessages()
        {
            WeakReferenceMessenger.Default.Unregister<AddDealToSavedDealsMessage>(this);
            WeakReferenceMessenger.Default.Unregister<RemoveDealFromSavedDealsMessage>(this);
            WeakReferenceMessenger.Default.Unregister<SelectedGenericTabMessage<TabTypes.GenericTabs>>(this);
            WeakReferenceMessenger.Default.Unregister<SignOutMessage>(this);
        }
        public void RegisterMessages()
        {
            WeakReferenceMessenger.Default.Register<AddDealToSavedDealsMessage>(this, HandleAddToWalletDealsMessage);
            WeakReferenceMessenger.Default.Register<RemoveDealFromSavedDealsMessage>(this, HandleRemoveFromSavedDealsMessage);
            WeakReferenceMessenger.Default.Register<SelectedGenericTabMessage<TabTypes.GenericTabs>>(this, HandleSelectedGenericTabMessage);
            WeakReferenceMessenger.Default.Register<SignOutMessage>(this, HandleSignOutMessage);
        }
        /// <summary>
        /// A removal always sets the flag to false. This includes the removal messages sent by the
        /// processing methods during a load.
        /// </summary>
        private void HandleRemoveFromSavedDealsMessage(object recipient, RemoveDealFromSavedDealsMessage message)
        {
            ToggleSavedDeal(message.Id, message.DealType, false);
        }
        /// <summary>
        /// An add sets the flag to true, taking the id and type from the deal carried in the
        /// message.
        /// </summary>
        private void HandleAddToWalletDealsMessage(object recipient, AddDealToSavedDealsMessage message)
        {
            ToggleSavedDeal(message.Deal.Id, message.Deal.DealType, true);
        }
        private void HandleSignOutMessage(object recipient, SignOutMessage message)
        {
            ClearFavorites();
        }
        private void HandleSelectedGenericTabMessage(object recipient, SelectedGenericTabMessage<TabTypes.GenericTabs> message)
        {
            SetCurrentTab(message.SelectedTab, message.SelectedTabName);
        }
        /// <summary>
        /// Records the tab type and starts the background list update. The HTML offer is shown only
        /// for the personalized tab, matched regardless of case; for example, "your offers"
        /// matches. Showing it logs an impression carrying PPlusAssetId.
        /// </summary>
        public void SetCurrentTab(TabTypes.GenericTabs tabType, string tabName)
        {
            CurrentTab = tabType;
            UpdateCurrentList(tabName);
            if (tabName.ToUpper() == PERSONALIZED_TAB_NAME)
            {
                ShowPPlus = true;
                StaticUtilities.RegisterDigitalDataEvent("Impression", _currentShell, string.Empty, "TobaccoDeals", $"{PPlusAssetId}", "P+");
            }
            else
            {
                ShowPPlus = false;
            }
            
        }
        /// <summary>
        /// Logs one impression per LfpDeal in the given list, in a background task, using the
        /// deal's Id.
        /// </summary>
        private void HandleTabSwitchedDigitalDataEvents(List<BaseDeal> potentialLfps)
        {
            Task.Run(() =>
            {
                foreach (var lfp in potentialLfps.Where(x => x is LfpDeal).ToList())
                {
                    StaticUtilities.RegisterDigitalDataEvent("Impression", _currentShell, string.Empty, "TobaccoDeals", $"{lfp.Id}", "LFP");
                }
                return;
            });
        }
        /// <summary>
        /// A tab name with no dictionary key gives an empty list. LfpDeal items get sort key 0 and
        /// all others 1, and the sort is stable. Example: [Deal a, Lfp b, Coupon c, Lfp d] becomes
        /// [b, d, a, c]. Impressions are logged from a copy of the new list.
        /// </summary>
        private void UpdateCurrentList(string tabName)
        {
            Task.Run(() =>
            {
                _allDealsSorted.TryGetValue(tabName, out List<BaseDeal> result);
                if(result is null) { result = []; }
                CurrentItems = result.OrderBy(x => (x as LfpDeal) == null ? 1 : 0).ToObservableCollection();
                if (CurrentItems.Any())
                {
                    HandleTabSwitchedDigitalDataEvents([.. CurrentItems]);
                }
                return;
            });
        }
    }
}
