/*
 * A points redemption as the API returns it; Redemption.MapFromSyrenoRedemption maps it.
 */
namespace Universal.Models
{
    public class SyrenoAppRedemption
    {
        public int PromotionId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        /// <summary>
        /// A null EndDate leaves the mapped Redemption without an expiration date.
        /// </summary>
        public DateTime? EndDate { get; set; }
        public string ImageFileName { get; set; }
        public bool isWallet { get; set; }
        /// <summary>
        /// Passed through UpcFromPLUCode to become the Redemption's UPC.
        /// </summary>
        public string PLUCode { get; set; }
        public int PointsNeeded { get; set; }
        public bool IsInstantRedemption { get; set; }
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string AgeRestriction { get; set; }
    }
}
