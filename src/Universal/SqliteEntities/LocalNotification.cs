/*
 * Stored notification row read and written by NotificationRepository, which skips adding a
 * NotificationId that already exists and leaves Dismissed rows out of its list.
 */
using SQLite;
using Universal.Enums;

namespace Universal.SqliteEntities;

[Table("LocalNotifications")]
public class LocalNotification
{
    [PrimaryKey, AutoIncrement]
    public int LocalNotificationId { get; set; }
    public int NotificationId { get; set; }
    public string Title { get; set; }

    [MaxLength(1000)]
    public string BodyText { get; set; }

    [MaxLength(1000)]
    public string SubText { get; set; }
    public int? PriorityId { get; set; }

    [MaxLength(100)]
    public string MessageImagePath { get; set; }

    public bool MessageOnly { get; set; }
    /// <summary>
    /// Kept as "yyyy-MM-dd HH:mm:ss" text; when empty it is read back as DateTime.MinValue.
    /// </summary>
    [MaxLength(30)]
    public string SentDate { get; set; }
    public bool Active { get; set; }
    public bool Dismissed { get; set; }
    public int PromotionId { get; set; }
}
