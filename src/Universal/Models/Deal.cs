/*
 * A promotional deal mapped from SyrenoAppDeal. It carries the same fields as Coupon but is a
 * separate BaseDeal subclass with its own mapper.
 */
using Universal.Enums;
using Universal.WebClients;

namespace Universal.Models
{
    public class Deal : BaseDeal
    {
        public string TopPromoImageFile { get; set; }
        public string Terms { get; set; }
        public string ProductDescription { get; set; }
        public bool IsLocal { get; set; }
        public bool IsCoupon { get; set; }
        public int TypeId { get; set; }
        public bool FilterStatus { get; set; }

        public override DealTypes DealType { get; set; }

        public static Deal MapFromSyrenoAppDeal(SyrenoAppDeal deal)
        {
            // A null DTO maps to null.
            if (deal is null)
                return null;

            // Matches Coupon.Map apart from DealType. Image URLs join SharedClient._imageUrl,
            // "Images/" and the file name, UPC is rebuilt from PLUCode, Subtext is "Expires " plus
            // EndDate as MM/dd/yyyy, and the category falls back to 0 and "OTHER", upper-cased.
            return new Deal
            {
                Id = deal.PromotionId,
                Description = deal.Subtitle,
                // The DTO's type is kept (QueuedDeal, Coupons... are read by callers); untyped deals are promo deals, as in HomeVM.
                DealType = deal.DealType == DealTypes.Unknown ? DealTypes.PromoDeal : deal.DealType,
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
