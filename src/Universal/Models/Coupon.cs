/*
 * A coupon deal mapped from SyrenoAppDeal. Map<T> is the shared mapper; being generic, it lets
 * subclasses such as ForMeDeal reuse it with their own type and a fixed DealType.
 * MapFromSyrenoAppDeal instead passes the DTO's own DealType, or Unknown when the DTO is null.
 */
using Universal.Enums;
using Universal.WebClients;

namespace Universal.Models
{
    public class Coupon : BaseDeal
    {
        /// <summary>
        /// A full image URL, built the same way as ImageSource.
        /// </summary>
        public string TopPromoImageFile { get; set; }
        public string Terms { get; set; }
        public string ProductDescription { get; set; }
        public bool IsLocal { get; set; }
        public bool IsCoupon { get; set; }
        public int TypeId { get; set; }
        public bool FilterStatus { get; set; }

        public override DealTypes DealType { get; set; }

        // Kept from the DTO: the age-restricted lists keep only DealTypes.Coupons.
        public static Coupon MapFromSyrenoAppDeal(SyrenoAppDeal coupon) => Map<Coupon>(coupon, coupon?.DealType ?? DealTypes.Unknown);

        /// <summary>
        /// Returns null for a null DTO. Image URLs join SharedClient._imageUrl, "Images/" and the
        /// file name. Subtext is "Expires " followed by EndDate as MM/dd/yyyy. UPC is rebuilt from
        /// PLUCode, and the category falls back to 0 and "OTHER", with the name upper-cased.
        /// </summary>
        protected static T Map<T>(SyrenoAppDeal coupon, DealTypes dealType) where T : Coupon, new()
        {
            if (coupon is null)
                return null;

            return new T
            {
                Id = coupon.PromotionId,
                Description = coupon.Subtitle,
                DealType = dealType,
                ExpirationDate = coupon.EndDate,
                ImageSource = SharedClient._imageUrl + "Images/" + coupon.ImageFileName,
                IsCoupon = coupon.IsCoupon,
                IsEnabled = true,
                IsFavorite = coupon.isWallet,
                IsRedeemed = coupon.IsRedeemed,
                ProductDescription = coupon.ProductDescription,
                Subtext = $"Expires {coupon.EndDate:MM/dd/yyyy}",
                Terms = coupon.Terms,
                Title = coupon.Title,
                TopPromoImageFile = SharedClient._imageUrl + "Images/" + coupon.ImageFileNameTopDeal,
                UPC = UpcFromPLUCode(coupon.PLUCode),
                TypeId = coupon.CouponTypeId,
                UrlLink = coupon.UrlLink,
                WalletCompatibleFlag = coupon.WalletCompatibleFlag,
                CategoryId = coupon.CategoryId ?? 0,
                CategoryName = coupon.CategoryName?.ToUpper() ?? "OTHER"
            };
        }
    }
}
