namespace Universal.Models
{
    /// <summary>
    /// Records one coupon use: which card, device and account used which promotion, and when.
    /// </summary>
    public class CouponUsageProprietary
    {
        public int CardId { get; set; }

        public int DeviceId { get; set; }

        public int PromotionId { get; set; }

        public int AccountId { get; set; }

        public DateTime UsedDate { get; set; }
    }
}
