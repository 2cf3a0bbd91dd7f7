/*
 * Maps an API redemption into the app's deal model, adding the points cost and instant-redemption
 * flag to the shared BaseDeal fields.
 */
using Universal.Enums;
using Universal.WebClients;

namespace Universal.Models
{
    public class Redemption : BaseDeal
    {
        public int PointsNeeded { get; set; }
        public bool IsInstantRedemption { get; set; }

        public override DealTypes DealType { get; set; }

        /// <summary>
        /// Returns null for null input; otherwise every redemption comes back enabled, wallet
        /// compatible and typed as Redemptions.
        /// </summary>
        public static Redemption MapFromSyrenoRedemption(SyrenoAppRedemption redemption)
        {
            if (redemption is null)
                return null;

            // A null EndDate gives a null ExpirationDate and the subtext "Expires " alone; the
            // image is SharedClient._imageUrl + "Images/" + the file name; a null CategoryName
            // becomes "OTHER" and a null CategoryId 0.
            return new Redemption
            {
                Id = redemption.PromotionId,
                Description = redemption.Subtitle,
                DealType = DealTypes.Redemptions,
                ExpirationDate = redemption.EndDate,
                ImageSource = SharedClient._imageUrl + "Images/" + redemption.ImageFileName,
                IsEnabled = true,
                IsFavorite = redemption.isWallet,
                IsInstantRedemption = redemption.IsInstantRedemption,
                PointsNeeded = redemption.PointsNeeded,
                Subtext = $"Expires {redemption.EndDate:MM/dd/yyyy}",
                Title = redemption.Title,
                // Same UPC rule as Deal: RedemptionDetailsContentVM matches it against queued wallet deals.
                UPC = UpcFromPLUCode(redemption.PLUCode),
                WalletCompatibleFlag = true,
                CategoryId = redemption.CategoryId ?? 0,
                CategoryName = redemption.CategoryName?.ToUpper() ?? "OTHER"
            };
        }
    }
}
