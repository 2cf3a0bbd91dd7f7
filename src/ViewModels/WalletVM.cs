/*
 * View model for the wallet of saved deals. _LoadData copies the shell's wallet deals into
 * SavedDeals, enables each against the member's points, sorts the list, and, when visit tiers are
 * configured and the user is signed in, fetches visit tracker data for the progress bar.
 * AddSavedDeal and RemoveSavedDeal match entries by Id and DealType and set IsFavorite to match
 * membership. OrganizeWallet replaces SavedDeals with a new sorted collection, so bindings receive
 * a new instance rather than item moves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui.Core.Extensions;
using System.Collections.ObjectModel;
using Universal.Models;
using Universal.Utilities;
using Universal.Enums;

namespace Universal.ViewModels
{
    public partial class WalletVM : BaseVM
    {
        #region Observable Collection
        [ObservableProperty]
        private ObservableCollection<BaseDeal> _savedDeals;
        #endregion

        #region Observable Properties
        [ObservableProperty]
        public bool _loadingDeals = true;
        [ObservableProperty]
        public bool _isRefreshing;
        [ObservableProperty]
        public bool _isVisit;
        [ObservableProperty]
        public int _maxVisits;
        [ObservableProperty]
        public int _currentMonthVisitCount;
        [ObservableProperty]
        public double _visitProgress;
        [ObservableProperty]
        public string imageUrl;
        [ObservableProperty]
        public string currentTier;
        #endregion

        #region Constructors
        public WalletVM() => SavedDeals = new ObservableCollection<BaseDeal>();
        #endregion

        #region Methods

        #region Overrides
        protected override async Task<bool> _LoadData()
        {
            // Without a shell there is no wallet source, so the load reports failure.
            if (_currentShell == null) return false;

            //Load wallet from client
            SavedDeals = new ObservableCollection<BaseDeal>();

            // LoadingDeals brackets only the copy from the shell, not the visit tracker fetch.
            LoadingDeals = true;

            if (_currentShell.WalletDeals != null && _currentShell.WalletDeals.Any())
                foreach (var deal in _currentShell.WalletDeals)
                    SavedDeals.Add(deal);

            LoadingDeals = false;

            UpdateCurrentPoints();

            OrganizeWallet();

            //Visit tracker tiers
            if (!string.IsNullOrEmpty(LoadedData.VisitTrackerTiers) && _currentShell.SignedIn) await CalculateProgressBar();


            return true;
        }
        #endregion

        public void UpdateCurrentPoints()
        {
            // When not signed in, each deal keeps whatever IsEnabled it already had.
            if (!_currentShell.SignedIn) return;

            //see if we have points
            if (!int.TryParse(_currentShell.CardMemberUser.CurrentPoints, out int points)) points = 0;

            //Apply each deal against membership point total
            foreach (var s in SavedDeals)
            {
                // With 500 points, a redemption needing 600 is disabled; unparsable points count
                // as 0, so only redemptions needing 0 or less stay enabled, and every other deal
                // type is always enabled.
                if (s is Redemption r)
                    s.IsEnabled = r.PointsNeeded <= points;
                else
                    s.IsEnabled = true;
            }

            return;
        }

        public void RemoveSavedDeal(int id, DealTypes dealType)
        {
            // SingleOrDefault throws if two entries share the same Id and DealType pair.
            var returnDeal = SavedDeals.SingleOrDefault(x => x.Id == id && x.DealType == dealType);

            if (returnDeal != null)
            {
                returnDeal.IsFavorite = false;
                SavedDeals.Remove(returnDeal);
            }

            return;
        }

        public void AddSavedDeal(BaseDeal deal)
        {
            if (deal == null)
            {
                // A null deal adds nothing and marks the data as not loaded.
                _isLoaded = false;
                return;
            }

            var sDeal = SavedDeals.SingleOrDefault(c => c.Id == deal.Id && c.DealType == deal.DealType);

            if (sDeal == null)
            {
                // An entry already present is left as is, but the list is re-sorted either way.
                deal.IsFavorite = true;
                SavedDeals.Add(deal);
            }

            OrganizeWallet();

            return;
        }

        public async Task CalculateProgressBar()
        {
            Models.VisitTracker visitTracker;

            // A missing or non-numeric card id is sent as 0.
            if (!int.TryParse(_currentShell.CardMemberUser?.CardID, out int id)) id = 0;
            visitTracker = await WebClients.SharedClient.GetVisitTrackerInfo(id);

            // The tier string is split on '|', and the last entry is taken as the maximum visit
            // count.
            var tiers = LoadedData.VisitTrackerTiers.Split("|");

            if (tiers.Length > 0 && visitTracker != null)
            {
                try
                {
                    // Example: tiers "5|10|15" with 6 visits give MaxVisits 15 and a progress of
                    // 0.4.
                    int.TryParse(tiers[tiers.Length - 1], out int max);
                    MaxVisits = max;
                    VisitProgress = (double)visitTracker.CurrentMonthVisitCount / MaxVisits;
                    CurrentMonthVisitCount = visitTracker.CurrentMonthVisitCount;
                    CurrentTier = visitTracker.CurrentTier;
                    ImageUrl = visitTracker.ImageUrl;
                    IsVisit = true;
                }
                catch (Exception ex)
                {
                    // Any failure clears the display values and hides the visit tracker.
                    VisitProgress = 0;
                    CurrentMonthVisitCount = 0;
                    CurrentTier = "";
                    ImageUrl = "";
                    IsVisit = false;
                    StaticUtilities.DebugMessage(ex);
                }
            }
            else IsVisit = false;
            return;
        }

        public void ClearWallet()
        {
            // Assigns a new empty collection rather than clearing the old one, and marks the data
            // as not loaded.
            SavedDeals = new ObservableCollection<BaseDeal>();
            _isLoaded = false;
        }

        #region Helper Methods
        //Organizes the saved deals in order and pushes the queued deals to top
        private void OrganizeWallet()
        {
            // Queued deals sort first because true orders before false when descending, then by
            // DealType enum order, then by Title.
            SavedDeals =
                SavedDeals
                .OrderByDescending(x => x.DealType == DealTypes.QueuedDeal)
                .ThenBy(x => x.DealType)
                .ThenBy(x => x.Title)
                .ToObservableCollection();
        }
        #endregion

        #endregion
    }
}
