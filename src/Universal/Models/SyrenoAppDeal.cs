/*
 * Carries one promotion's API fields: display text, image file names, coupon and wallet flags,
 * category and the PLU code.
 */
using Universal.Enums;

namespace Universal.Models
{
    // Promotion as the API returns it; the "FormiAppDeal" spelling in older code means this class.
    public class SyrenoAppDeal
    {
        public int PromotionId { get; set; }
        public string PromotionName { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        /// <summary>
        /// Nullable, so a promotion may arrive without an end date.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public string ImageFileName { get; set; }
        /// <summary>
        /// A second image name, separate from ImageFileName.
        /// </summary>
        public string ImageFileNameTopDeal { get; set; }
        public bool IsCoupon { get; set; }
        public bool isWallet { get; set; }
        public bool IsRedeemed { get; set; }
        public string ProductDescription { get; set; }
        public string Terms { get; set; }
        /// <summary>
        /// Kept as a string; Redemption turns the same field of SyrenoAppRedemption into a UPC
        /// through UpcFromPLUCode.
        /// </summary>
        public string PLUCode { get; set; }
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; }
        public DealTypes DealType { get; set; }
        public int CouponTypeId { get; set; }
        public string UrlLink { get; set; }
        public bool WalletCompatibleFlag { get; set; }
        public bool RemoveFromWallet { get; set; }
        public string AgeRestriction { get; set; }
    }
}
