/*
 * Builds one sorted list of alcohol-restricted offers for the signed-in card member from six kinds
 * of source data: app deals, proprietary deals, coupons, clubs, redemptions and rebates.
 * BaseVM.LoadData calls _LoadData, which starts every fetcher at once, awaits them together,
 * appends their results in a fixed order, then replaces the collection with a copy sorted by deal
 * type and title. Each fetcher keeps only items whose AgeRestriction text is "alcohol" in any
 * letter case. A matching Process method then maps the items to model types and drops nulls. _page
 * is shared by all fetchers and reset to 1 before each load. ClearFavorites resets _isLoaded so
 * the next LoadData refetches everything.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using System.Collections.ObjectModel;
using Universal.Enums;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.ViewModels
{
    public partial class AlcoholDealsVM : BaseVM
    {
        #region Properties

        /// <summary>
        /// Bound list of all loaded offers; _LoadData fills the current instance and then assigns a
        /// new sorted instance, which raises a change notification for the whole collection.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<BaseDeal> _alcoholDeals;

        /// <summary>
        /// True from the start of _LoadData until all results are merged, sorted and synced with
        /// favorites.
        /// </summary>
        [ObservableProperty]
        public bool _loadingDeals = false;

        [ObservableProperty]
        private bool _refreshBusy;

        #endregion Properties

        /// <summary>
        /// Page number sent to every SharedClient call; _LoadData sets it back to 1, so only the
        /// first page is ever requested here.
        /// </summary>
        private int _page = 1;

        public AlcoholDealsVM()
        {
            // Set through the backing field so AlcoholDeals is never null when _LoadData first
            // calls Clear on it.
            _alcoholDeals = [];
        }

        #region Data Loading Methods

        protected override async Task<bool> _LoadData()
        {
            // The fetchers read CardMemberUser from the shell, so without one nothing can load;
            // returning false keeps _isLoaded false and the next LoadData tries again.
            if (_currentShell == null)
                return false;

            LoadingDeals = true;

            // The old items are removed before the new results are appended, so reloading never
            // duplicates offers.
            AlcoholDeals.Clear();

            _page = 1;

            // Create the tasks but don't await them yet
            var allSyrenoDealsTask = LoadAllSyrenoDeals();
            var allDealsTask = LoadAllDeals();
            var allCouponsTask = LoadAllCoupons();
            var allClubsTask = LoadAllClubs();
            var allRedemptionsTask = LoadAllRedemptions();
            var allRebatesTask = LoadAllRebates();

            // Await all of them together
            await Task.WhenAll(allSyrenoDealsTask, allDealsTask, allCouponsTask, allClubsTask, allRedemptionsTask, allRebatesTask);

            // Now process the completed tasks
            foreach (var item in allSyrenoDealsTask.Result)
                AlcoholDeals.Add(item);

            foreach (var item in allDealsTask.Result)
                AlcoholDeals.Add(item);

            foreach (var item in allCouponsTask.Result)
                AlcoholDeals.Add(item);

            foreach (var item in allClubsTask.Result)
                AlcoholDeals.Add(item);

            foreach (var item in allRedemptionsTask.Result)
                AlcoholDeals.Add(item);

            foreach (var item in allRebatesTask.Result)
            {
                // The rebate mapper's DealType is overwritten so rebates sort as their own group
                // and match wallet entries saved with the RebateDeal type.
                item.DealType = DealTypes.RebateDeal;
                AlcoholDeals.Add(item);
            }

            // OrderBy is stable, so items with equal DealType and Title keep the append order
            // above; for example, two coupons both titled "Wine" stay in the order the coupon
            // service returned them. DealType sorts by its underlying enum value.
            AlcoholDeals = AlcoholDeals.OrderBy(x => x.DealType).ThenBy(x => x.Title).ToObservableCollection();

            // Sync favorites
            SyncListsWithFavorites();

            LoadingDeals = false;

            return true;
        }

        private async Task<List<Deal>> LoadAllSyrenoDeals()
        {
            // A configuration setting can turn off this whole source, which then contributes no
            // items.
            if (LoadedData.ExcludeSyrenoPromotions)
                return [];

            List<SyrenoAppDeal> restrictedDeals = await SharedClient.GetAgeRestrictedDeals(string.Empty, _page);
            if (restrictedDeals == null)
                return [];

            var alcoholDeals = restrictedDeals.Where(m => m.AgeRestriction.ToString().ToLower() == "alcohol").ToList();

            // Rebate-type items are left out here because LoadAllRebates supplies rebates; keeping
            // them would list the same offer twice.
            return ProcessSyrenoAppDeals(alcoholDeals.Where(x => x.DealType != DealTypes.RebateDeal).ToList());
        }

        private async Task<List<Deal>> LoadAllDeals()
        {
            var cardId = _currentShell.CardMemberUser.CardID;
            var restrictedDeals = await SharedClient.GetProprietaryAgeRestrictedDeals(string.Empty, cardId, _page);
            if (restrictedDeals == null)
                return [];

            var alcoholDeals = restrictedDeals.Where(m => m.AgeRestriction.ToString().ToLower() == "alcohol").ToList();

            return ProcessSyrenoAppDeals(alcoholDeals.Where(x => x.DealType != DealTypes.RebateDeal).ToList());
        }

        private async Task<List<Rebate>> LoadAllRebates()
        {
            var cardId = _currentShell.CardMemberUser.CardID;
            var restrictedRebates = await SharedClient.GetAgeRestrictedRebates(string.Empty, cardId, _page);
            if (restrictedRebates == null)
                return [];

            var alcoholRebates = restrictedRebates.Where(m => m.AgeRestriction.ToString().ToLower() == "alcohol").ToList();

            return ProcessRebates(alcoholRebates);
        }

        private async Task<List<Coupon>> LoadAllCoupons()
        {
            var cardId = _currentShell.CardMemberUser.CardID;
            var cardNumber = _currentShell.CardMemberUser.CardNumber;
            // int.Parse throws when CardID is not numeric; that exception surfaces from
            // Task.WhenAll and is caught and logged by BaseVM.LoadData, leaving the page unloaded.
            var restrictedCoupons = await SharedClient.GetAgeRestrictedCoupons(int.Parse(cardId), cardNumber, StaticUtilities.StaticAccountIdInt, _page, "");
            if (restrictedCoupons == null)
                return [];

            var alcoholCoupons = restrictedCoupons.Where(m => m.AgeRestriction.ToString().ToLower() == "alcohol").ToList();

            var finalAlcoholCoupons = new List<SyrenoAppDeal>();

            foreach (var c in alcoholCoupons)
            {
                // Coupons for which IsSpecialLimit1 returns true are never shown on this page.
                if (c.IsSpecialLimit1())
                    continue;

                finalAlcoholCoupons.Add(c);
            }

            return ProcessSyrenoAppCoupons(finalAlcoholCoupons);
        }

        private async Task<List<CardClub>> LoadAllClubs()
        {
            var cardId = _currentShell.CardMemberUser.CardID;

            var restrictedClubs = await SharedClient.GetAgeRestrictedClubs(_currentShell.CardMemberUser.CardNumber, _page);
            if (restrictedClubs == null)
                return [];

            var alcoholClubs = restrictedClubs.Where(m => m.AgeRestriction.ToString().ToLower() == "alcohol").ToList();

            return ProcessSyrenoCardClubs(alcoholClubs);
        }

        private async Task<List<Redemption>> LoadAllRedemptions()
        {
            var cardId = _currentShell.CardMemberUser.CardID;

            var restrictedRedemptions = await SharedClient.GetAgeRestrictedRedemptions(_currentShell.CardMemberUser.CardNumber, _page);
            if (restrictedRedemptions == null)
            {
                return [];
            }

            var alcoholRedemptions = restrictedRedemptions.Where(m => m.AgeRestriction.ToString().ToLower() == "alcohol").ToList();

            return ProcessSyrenoRedemptions(alcoholRedemptions);
        }

        #endregion Data Loading Methods

        #region Data Processing Methods

        private List<Deal> ProcessSyrenoAppDeals(List<SyrenoAppDeal> deals)
        {
            if (deals == null)
                return [];

            // For each deal flagged RemoveFromWallet, a message is broadcast so saved-deal lists
            // drop that promotion, keyed as PromoDeal. The deal itself still goes through mapping
            // below.
            foreach (var item in deals.Where(x => x.RemoveFromWallet).ToList())
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(item.PromotionId, DealTypes.PromoDeal));

            // The mapper may return null for an item it cannot convert; those are dropped rather
            // than added as empty rows.
            return [.. deals.Select(Deal.MapFromSyrenoAppDeal).Where(x => x != null)];
        }

        private static List<Coupon> ProcessSyrenoAppCoupons(List<SyrenoAppDeal> coupons)
        {
            if (coupons == null)
                return [];

            foreach (var item in coupons.Where(x => x.RemoveFromWallet).ToList())
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(item.PromotionId, DealTypes.Coupons));

            // Besides null results, anything the coupon mapper did not type as Coupons is
            // discarded.
            return [.. coupons.Select(Coupon.MapFromSyrenoAppDeal).Where(x => x != null && x.DealType == DealTypes.Coupons)];
        }

        private List<Rebate> ProcessRebates(List<SyrenoAppDeal> deals)
        {
            if (deals == null)
                return [];

            // Rebates being removed from the wallet are announced with the PromoDeal type, not
            // RebateDeal.
            foreach (var item in deals.Where(x => x.RemoveFromWallet).ToList())
                WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(item.PromotionId, DealTypes.PromoDeal));

            return [.. deals.Select(Rebate.MapFromSyrenoAppDeal).Where(x => x != null)];
        }

        private static List<CardClub> ProcessSyrenoCardClubs(List<SyrenoAppClub> clubs)
        {
            // Clubs is never null here because LoadAllClubs returns early on null. Highest
            // percentage first, ties by title; for example, 20% before 10%, and two 10% clubs in
            // title order.
            return [.. clubs
                .Select(CardClub.MapFromSyrenoCardClub)
                .Where(x => x != null)
                .OrderByDescending(x => x.Percentage)
                .ThenBy(x => x.Title),
            ];
        }

        private List<Redemption> ProcessSyrenoRedemptions(List<SyrenoAppRedemption> redemptions)
        {
            // Sorted by points needed in ascending order, so the cheapest rewards come first.
            var processedRedemptions =
            (from r in redemptions select Redemption.MapFromSyrenoRedemption(r)).Where(x => x != null).OrderBy(x => x.PointsNeeded).ToList();

            // A missing user or non-numeric CurrentPoints counts as 0 points, which enables only
            // redemptions needing 0 points or fewer.
            if (!int.TryParse(_currentShell.CardMemberUser?.CurrentPoints, out int points))
                points = 0;

            foreach (var p in processedRedemptions)
            {
                // For example, with CurrentPoints "150", a 100-point redemption is enabled and a
                // 200-point one is not.
                p.IsEnabled = p.PointsNeeded <= points;
            }

            return processedRedemptions;
        }

        #endregion Data Processing Methods

        #region List Index Manipulation

        private void SyncListsWithFavorites()
        {
            // When signed out or the wallet is empty, existing IsFavorite values are left
            // unchanged rather than cleared.
            if (!_currentShell.SignedIn || _currentShell.WalletDeals == null || !_currentShell.WalletDeals.Any())
                return;

            foreach (var item in AlcoholDeals)
            {
                // An offer counts as a favorite only when both Id and DealType match a wallet
                // entry, so equal ids of different types stay distinct.
                item.IsFavorite = _currentShell.WalletDeals.Exists(x => x.Id == item.Id && x.DealType == item.DealType);
            }
        }

        #endregion List Index Manipulation

        #region Toggle Save Methods

        public async Task RefreshPage()
        {
            RefreshBusy = true;

            RefreshBusy = false;
        }

        public void ToggleSavedDeal(int? promoId, DealTypes dealType, bool isFavorite)
        {
            // Null, zero and negative ids are ignored without changing any item.
            if (promoId == null || promoId <= 0)
                return;

            // SingleOrDefault throws if two loaded items share both Id and DealType. No match
            // leaves the list unchanged.
            var item = AlcoholDeals.SingleOrDefault(x => x.Id == promoId && x.DealType == dealType);
            if (item != null)
            {
                item.IsFavorite = isFavorite;
            }
        }

        public void ClearFavorites()
        {
            // Marking the view model unloaded makes the next LoadData call _LoadData again instead
            // of returning early.
            _isLoaded = false;

            foreach (var b in AlcoholDeals)
            {
                b.IsFavorite = false;
            }
        }

        #endregion Toggle Save Methods
    }
}
