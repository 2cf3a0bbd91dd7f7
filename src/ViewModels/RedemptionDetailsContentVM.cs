/*
 * Presents a points redemption deal and runs its redemption calls. The constructor copies the deal
 * into display properties. For favourites, it re-evaluates IsEnabled against the user's point
 * balance. GetInstantRedemptionDeal finds the matching queued wallet deal and flags fuel deals,
 * UseInstantRedemption sends card id, promotion and quantity through SharedClient, and
 * UpdatePoints asks the shell to refresh the balance.
 */
using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Enums;
using Universal.Models;
using Universal.WebClients;
using Universal.Utilities;

namespace Universal.ViewModels
{
    public partial class RedemptionDetailsContentVM : BaseVM
    {
        [ObservableProperty] private bool _isFavorite;
        [ObservableProperty] private bool _isEnabled;
        //This is for when the dashboard deal is an instant redemption deal
        [ObservableProperty] private bool _isInstantRedemption;
        //This is for instant redeeming a deal after selecting how much fuel to add
        public bool IsInstantFuelRedemption;

        public RedemptionDetailsContentVM(Redemption redemption)
        {
            BaseDeal = redemption;

            Title = redemption.Title;
            Description = redemption.Description;
            Subtext = redemption.Subtext;
            ExpirationDate = (redemption.ExpirationDate == null || redemption.ExpirationDate == DateTime.MinValue) ? "No expiration date" : $"Expires: {redemption.ExpirationDate:MM/dd/yyyy} CST";
            // For favourites this value is replaced by HandleFromWalletEligibility below, which
            // needs PointsNeeded assigned first.
            _isEnabled = redemption.IsEnabled;
            _isFavorite = redemption.IsFavorite;
            _isInstantRedemption = redemption.IsInstantRedemption;
            ItemNum = redemption.UPC;
            PointsNeeded = redemption.PointsNeeded;
            UPC = redemption.UPC;

            if(redemption.IsFavorite)
            { HandleFromWalletEligibility(); }
            
            ImageSource = Uri.TryCreate(redemption.ImageSource, UriKind.Absolute, out _) ? ImageSource.FromUri(new Uri(redemption.ImageSource)) : redemption.ImageSource;
        }

        public BaseDeal BaseDeal { get; private set; }

        /// <summary>
        /// Falls back to "0" when the shell has no card member user or the balance is null.
        /// </summary>
        public string CurrentPoints => _currentShell.CardMemberUser?.CurrentPoints ?? "0";
        /// <summary>
        /// Derived from IsEnabled and raises no change notification of its own.
        /// </summary>
        public bool NotEnoughPoints => !IsEnabled;

        public ImageSource ImageSource { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string Subtext { get; set; }
        public string ExpirationDate { get; set; }
        public string UPC { get; set; }
        public bool HasDescription => !string.IsNullOrEmpty(Description);

        public int PointsNeeded { get; set; }

        public string ItemNum { get; set; }


        protected override async Task<bool> _LoadData()
        { return false; }


        public bool QueuedDealExistsInWallet()
        {
            if (_currentShell.WalletDeals == null)
            return false;
            
            // True only for a queued deal with the same UPC; other deal types with that UPC do not
            // count.
            return _currentShell.WalletDeals.Exists(x => x.UPC == UPC && x.DealType == DealTypes.QueuedDeal);
        }


        protected void HandleFromWalletEligibility()
        {
            var incomingPoints = 0;

            // A signed-out user or a non-numeric balance leaves incomingPoints at 0. Example: 250
            // points against 300 needed disables the deal, while 300 or more enables it.
            if(_currentShell.SignedIn)
            { int.TryParse(_currentShell.CardMemberUser.CurrentPoints, out incomingPoints); }

            if (incomingPoints >= PointsNeeded)
            {
                IsEnabled = true;
            }
            else
            { IsEnabled = false; }
        }



        public async Task<RedemptionUsageResponse> UseInstantRedemption(int quantity, int promoId)
        {
            var cardId = _currentShell.CardMemberUser?.CardID;

            // Invalid input returns a failure response without calling the server.
            if (string.IsNullOrEmpty(cardId) || quantity <= 0)
            { return new RedemptionUsageResponse() { IsSuccess = false, Message = "Missing parameters" }; }

            var request = new RedemptionUsageRequest()
            {
                CardId = cardId,
                PromotionId = promoId,
                Quantity = quantity
            };

            return await SharedClient.UseInstantRedemption(request);
        }

        public async Task<Deal> GetInstantRedemptionDeal()
        {
            Deal deal = null;
            //This name is suffixed to the promo name of fuel deals when queued. It is used to indicate if a wallet deal contains a fuel deal.
            var fuelPromotionName = "RPFFD";
            var promoId = BaseDeal.Id.ToString();
            // The lookarounds require promoId as a whole digit run in the promotion name: id 12
            // matches "A12B" but not "A123" or "A112". The first matching queued deal wins, and no
            // match gives a null result.
            var walletDeal = (await SharedClient.GetQueuedDeals(StaticUtilities.StaticAccountIdInt)).FirstOrDefault(x => Regex.IsMatch(x.PromotionName, $@"(?<!\d){promoId}(?!\d)"));

            if(walletDeal != null)
            {
                deal = Deal.MapFromSyrenoAppDeal(walletDeal);

                if(walletDeal.PromotionName.Contains(fuelPromotionName))
                {                   
                    // Set only on a match; this method never resets it to false.
                    IsInstantFuelRedemption = true;
                }
            }

            return deal;
        }

        public async Task UpdatePoints()
        {
            await _currentShell.UpdateCurrentPoints();
        }
    }
}
