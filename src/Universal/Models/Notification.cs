using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Enums;

namespace Universal.Models
{
    // A notification in the app's list; stored on the device as a LocalNotification.
    public partial class Notification : ObservableObject
    {
        // True while unread; cleared on rows already shown.
        [ObservableProperty] private bool active;

        public int NotificationId { get; set; }
        public string Title { get; set; }
        public string BodyText { get; set; }
        public string SubText { get; set; }
        public string MessageImagePath { get; set; }
        public bool MessageOnly { get; set; }
        public NotificationPriorities? PriorityId { get; set; }
        public int PromotionId { get; set; }
        public DateTime SentDate { get; set; }
        public bool Dismissed { get; set; }

        // A notification fetched from the API, new to the device: unread and not dismissed.
        public static Notification ConvertSyrenoAppNotification(SyrenoAppNotification notification)
        {
            if (notification is null)
                return null;

            return new()
            {
                NotificationId = notification.NotificationId,
                Title = notification.Title,
                BodyText = notification.BodyText,
                SubText = notification.SubText,
                MessageImagePath = notification.MessageImagePath,
                MessageOnly = notification.MessageOnly,
                PriorityId = (NotificationPriorities?)notification.PriorityId,
                PromotionId = notification.PromotionId ?? 0,
                SentDate = notification.SentDate,
                Active = true,
                Dismissed = false
            };
        }
    }
}
