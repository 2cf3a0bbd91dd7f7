using Universal.Enums;

namespace Universal.Models
{
    // A Coupon: DealDetails hands it to CouponDetailsContentVM and WalletRepository reads it as a Coupon.
    public class ForMeDeal : Coupon
    {
        public static new ForMeDeal MapFromSyrenoAppDeal(SyrenoAppDeal deal) => Map<ForMeDeal>(deal, DealTypes.ForMeDeal);
    }
}
