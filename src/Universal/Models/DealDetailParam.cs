namespace Universal.Models
{
    /// <summary>
    /// The key for one deal's details: the promotion, plus the account, card and device that ask
    /// for it.
    /// </summary>
    public class DealDetailParam
    {
        public int AccountId { get; set; }

        public int CardId { get; set; }

        public int DeviceId { get; set; }

        public int PromotionId { get; set; }
    }
}
