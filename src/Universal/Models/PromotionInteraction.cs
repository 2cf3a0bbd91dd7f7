/*
 * Records that an account on a device interacted with a promotion, and when.
 */
namespace Universal.Models
{
    public class PromotionInteraction
    {
        public int account_id { get; set; }

        public int promotion_id { get; set; }

        public int device_id { get; set; }

        public DateTime interaction_date { get; set; }
    }
}
