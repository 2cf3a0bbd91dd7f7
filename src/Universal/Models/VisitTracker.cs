/*
 * This month's visit count, the current tier and an image URL.
 */
namespace Universal.Models
{
    public class VisitTracker
    {
        public int CurrentMonthVisitCount { get; set; }

        public string CurrentTier { get; set; }

        public string ImageUrl { get; set; }
    }
}
