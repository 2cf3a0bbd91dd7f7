using Universal.Enums;
using Universal.WebClients;

namespace Universal.Models
{
    // A Coupon: DealDetails hands it to CouponDetailsContentVM and WalletRepository reads it as a Coupon.
    public class ForMeDeal : Coupon
    {
        public static new ForMeDeal MapFromSyrenoAppDeal(SyrenoAppDeal deal)
        {
            if (deal is null)
                return null;

            return new ForMeDeal
            {
                Id = deal.PromotionId,
                Description = deal.Subtitle,
                DealType = DealTypes.ForMeDeal,
                ExpirationDate = deal.EndDate,
                ImageSource = SharedClient._imageUrl + "Images/" + deal.ImageFileName,
                IsCoupon = deal.IsCoupon,
                IsEnabled = true,
                IsFavorite = deal.isWallet,
                IsRedeemed = deal.IsRedeemed,
                ProductDescription = deal.ProductDescription,
                Subtext = $"Expires {deal.EndDate:MM/dd/yyyy}",
                Terms = deal.Terms,
                Title = deal.Title,
                TopPromoImageFile = SharedClient._imageUrl + "Images/" + deal.ImageFileNameTopDeal,
                UPC = UpcFromPLUCode(deal.PLUCode),
                TypeId = deal.CouponTypeId,
                UrlLink = deal.UrlLink,
                WalletCompatibleFlag = deal.WalletCompatibleFlag,
                CategoryId = deal.CategoryId ?? 0,
                CategoryName = deal.CategoryName?.ToUpper() ?? "OTHER"
            };
        }
    }
}
