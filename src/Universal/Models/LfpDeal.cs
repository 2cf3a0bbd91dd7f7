/*
 * Converts a SyrenoAppDeal into an LfpDeal by copying its fields, filling in defaults for a
 * missing image, category ID and category name, and building a 12-character UPC only when the PLU
 * code has exactly 12 characters.
 */
using Universal.Enums;
using Universal.Utilities;

namespace Universal.Models
{
    public class LfpDeal : BaseDeal
    {
        public string Terms { get; set; }
        public string ProductDescription { get; set; }
        public bool IsLocal { get; set; }
        public bool IsCoupon { get; set; }
        public override DealTypes DealType { get; set; }

        /// <summary>
        /// Returns null for a null source. Otherwise every mapped deal is enabled, typed as LFPDeal
        /// and not wallet-compatible.
        /// </summary>
        public static LfpDeal MapFromSyrenoAppDeal(SyrenoAppDeal deal)
        {
            if (deal == null)
                return null;

            string upc = string.Empty;
            // A null or empty code, or any other length, leaves UPC empty.
            if (!string.IsNullOrEmpty(deal.PLUCode) && deal.PLUCode.Length == 12)
            {
                // The 12th character is dropped and rebuilt from the first 11, so 012345678905
                // becomes 01234567890 followed by the digit GetCheckDigit returns.
                var upcDataPart = deal.PLUCode.Substring(0, 11);
                var checkDigit = StaticUtilities.GetCheckDigit(upcDataPart);
                upc = $"{upcDataPart}{checkDigit}";
            }
          
            // Create new deal assigning needed fields
            return new LfpDeal
            {
                Id = deal.PromotionId,
                Description = deal.Subtitle,
                DealType = DealTypes.LFPDeal,
                ExpirationDate = deal.EndDate,
                ImageSource = deal.ImageFileName ?? "",
                IsCoupon = deal.IsCoupon,
                IsEnabled = true,
                IsFavorite = deal.isWallet,
                IsRedeemed = deal.IsRedeemed,
                ProductDescription = deal.ProductDescription,
                Subtext = $"Expires {deal.EndDate:MM/dd/yyyy}",
                Terms = deal.Terms,
                Title = deal.Title,
                UPC = upc,
                CategoryId = deal.CategoryId ?? 0,
                CategoryName = deal.CategoryName?.ToUpper() ?? "OTHER",
                WalletCompatibleFlag = false
            };
        }
    }
}
