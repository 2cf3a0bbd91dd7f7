/*
 * Converts a SyrenoAppDeal from the web client into a Rebate deal model, building full image URLs
 * from SharedClient's image base and filling defaults where category data is missing.
 */
using Universal.Enums;
using Universal.WebClients;

namespace Universal.Models
{
    public class Rebate : BaseDeal
    {
        public string? TopPromoImageFile { get; set; }

        public string? Terms { get; set; }

        public string? ProductDescription { get; set; }

        public bool IsLocal { get; set; }

        public bool IsCoupon { get; set; }

        public int TypeId { get; set; }

        public string? SecondaryPromoImageFile {  get; set; }

        public string AgeRestriction { get; set; }

        public override DealTypes DealType { get; set; }

        /// <summary>
        /// Returns null for null input; otherwise copies fields across, so the promotion id becomes
        /// Id, the PLU code becomes UPC and the wallet flag becomes IsFavorite.
        /// </summary>
        public static Rebate MapFromSyrenoAppDeal(SyrenoAppDeal rebate)
        {
            if (rebate is null)
                return null;

            // Image paths join SharedClient._imageUrl, "Images/" and the file name, and a null
            // file name still yields the folder path. CategoryName is upper-cased, so "snacks"
            // becomes "SNACKS" and a null name becomes "OTHER"; a null CategoryId becomes 0.
            return new()
            {
                Id = rebate.PromotionId,
                Description = rebate.Subtitle,
                ExpirationDate = rebate.EndDate,
                ImageSource = SharedClient._imageUrl + "Images/" + rebate.ImageFileName,
                IsCoupon = rebate.IsCoupon,
                IsEnabled = true,
                IsFavorite = rebate.isWallet,
                IsRedeemed = rebate.IsRedeemed,
                ProductDescription = rebate.ProductDescription,
                Subtext = $"Expires: {rebate.EndDate:MM/dd/yyyy}",
                Terms = rebate.Terms,
                Title = rebate.Title,
                TopPromoImageFile = SharedClient._imageUrl + "Images/" + rebate.ImageFileNameTopDeal,
                UPC = rebate.PLUCode,
                DealType = rebate.DealType,
                TypeId = rebate.CouponTypeId,
                UrlLink = rebate.UrlLink,
                WalletCompatibleFlag = rebate.WalletCompatibleFlag,
                CategoryId = rebate.CategoryId ?? 0,
                CategoryName = rebate.CategoryName?.ToUpper() ?? "OTHER"
            };
        }
    }
}
