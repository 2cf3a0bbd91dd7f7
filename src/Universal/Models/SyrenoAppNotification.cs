namespace Universal.Models
{
    // Notification as the API returns it (SharedClient.GetNotifications).
    public class SyrenoAppNotification
    {
        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string BodyText { get; set; }
        public string SubText { get; set; }
        public string MessageImagePath { get; set; }
        public bool MessageOnly { get; set; }
        public int? PriorityId { get; set; }
        // Null when the notification links no promotion.
        public int? PromotionId { get; set; }
        public DateTime SentDate { get; set; }
    }
}
