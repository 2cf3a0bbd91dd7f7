using Universal.Enums;
using Universal.WebClients;

namespace Universal.Models
{
    public class Coupon : BaseDeal
    {
        public string TopPromoImageFile { get; set; }
        public string Terms { get; set; }
        public string ProductDescription { get; set; }
        public bool IsLocal { get; set; }
        public bool IsCoupon { get; set; }
        public int TypeId { get; set; }
        public bool FilterStatus { get; set; }

        public override DealTypes DealType { get; set; }

        public static Coupon MapFromSyrenoAppDeal(SyrenoAppDeal coupon)
        {
            if (coupon is null)
                return null;

            return new Coupon
            {
                Id = coupon.PromotionId,
                Description = coupon.Subtitle,
                // Kept from the DTO: the age-restricted lists keep only DealTypes.Coupons.
                DealType = coupon.DealType,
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
