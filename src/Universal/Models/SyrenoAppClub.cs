/*
 * A club promotion as the API returns it: progress is CurrentItems out of ItemsNeeded.
 */
namespace Universal.Models
{
    public class SyrenoAppClub
    {
        public int PromotionId { get; set; }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public DateTime? EndDate { get; set; }
        public string ImageFileName { get; set; }
        public bool isWallet { get; set; }
        public int CurrentItems { get; set; }
        public int ItemsNeeded { get; set; }
        /// <summary>
        /// Nullable, so a club may arrive with no category.
        /// </summary>
        public int? CategoryId { get; set; }
        public string CategoryName { get; set; }
        public string AgeRestriction { get; set; }
    }
}
