/*
 * Asks to use a quantity of a redemption promotion for a card.
 */
namespace Universal.Models
{
    public class RedemptionUsageRequest
    {
        public string CardId { get; set; }

        public int PromotionId { get; set; }

        public int Quantity { get; set; }
    }
}
