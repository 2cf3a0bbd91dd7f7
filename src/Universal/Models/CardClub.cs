/*
 * A buy-N club deal mapped from the API's SyrenoAppClub, carrying purchase counts and a per-item
 * progress bar.
 */
using Universal.Enums;
using Universal.WebClients;

namespace Universal.Models
{
    public class CardClub : BaseDeal
    {
        public int CurrentItems { get; set; }
        public int ItemsNeeded { get; set; }
        /// <summary>
        /// For example, 3 of 5 gives 0.6. An ItemsNeeded of zero or less gives 0 instead of
        /// dividing by zero.
        /// </summary>
        public double Percentage => ItemsNeeded > 0 ? (double)CurrentItems / ItemsNeeded : 0;

        public override DealTypes DealType { get; set; }

        public static CardClub MapFromSyrenoCardClub(SyrenoAppClub club)
        {
            // A null DTO maps to null, so callers must skip nulls.
            if (club is null)
                return null;

            // ProgressBar has one slot per needed item, true for each one bought: 2 of 4 gives
            // [true, true, false, false], and a negative ItemsNeeded gives an empty bar. The
            // category falls back to 0 and "OTHER", and its name is upper-cased.
            return new CardClub
            {
                Id = club.PromotionId,
                Description = club.Subtitle,
                DealType = DealTypes.Clubs,
                ExpirationDate = club.EndDate,
                ImageSource = SharedClient._imageUrl + "Images/" + club.ImageFileName,
                IsEnabled = true,
                IsFavorite = club.isWallet,
                CurrentItems = club.CurrentItems,
                ItemsNeeded = club.ItemsNeeded,
                ProgressBar = Enumerable.Range(0, Math.Max(club.ItemsNeeded, 0)).Select(i => i < club.CurrentItems).ToArray(),
                Subtext = $"Expires {club.EndDate:MM/dd/yyyy}",
                Title = club.Title,
                WalletCompatibleFlag = true,
                CategoryId = club.CategoryId ?? 0,
                CategoryName = club.CategoryName?.ToUpper() ?? "OTHER"
            };
        }
    }
}
