using SQLite;
using Universal.Enums;
using Universal.Models;
using Universal.Services;
using Universal.SqliteEntities;
using Notification = Universal.Models.Notification;

namespace Universal.SqliteRepositories;

/// <summary>
/// Wallet Notification SqliteRepository for all of your offline data needs.
/// </summary>
public class NotificationRepository
{
    /// <summary>
    /// The database and tables to be used during all SqlLite Transactions
    /// </summary>
    private SQLiteConnection _database;
    /// <summary>
    /// Points at the same file as WalletRepository, so both tables share one database.
    /// </summary>
    private readonly string _filePath;
    private const SQLiteOpenFlags sqlFlags =
        SQLiteOpenFlags.ReadWrite |
        SQLiteOpenFlags.Create |
        SQLiteOpenFlags.SharedCache;

    /// <summary>
    /// Initializes a new instance of the <see cref="NotificationRepository"/> class.
    /// </summary>
    public NotificationRepository()
    {
        var path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        _filePath = Path.Combine(path,
            Utilities.StaticUtilities.StaticSharedStorageName);
    }

    /// <summary>
    /// If the initialized database is null, attempt to open a database connection.
    /// </summary>
    /// <returns></returns>
    private bool InitializeDb()
    {
        // An open connection is reused; only a null one triggers another open attempt, so a
        // failure is retried on the next call.
        if (_database is not null)
            return _database is not null;

        try
        {
            // true stores DateTime as ticks; SentDate is kept as text, so it is not affected.
            var database = new SQLiteConnection(_filePath, sqlFlags, true);

            database.CreateTable<LocalNotification>();
            // Assigned only after CreateTable succeeds, so a half-initialised connection is never
            // kept.
            _database = database;
            return true;
        }
        catch (Exception ex)
        {
            // if initialization fails, set the database to null.
            Utilities.StaticUtilities.DebugMessage(ex.Message);
            _database = null;
            return false;
        }
    }

    /// <summary>
    /// Gets all the notifications from the sql lite database.
    /// </summary>
    /// <returns></returns>
    public List<Notification> GetNotifications()
    {
        // Null, not an empty list, signals that the database could not be opened.
        if (!InitializeDb())
        {
            return null;
        }

        // The Dismissed filter runs in SQL; mapping happens in memory afterwards.
        return _database.Table<LocalNotification>()
                            .Where(x => !x.Dismissed)
                            .Select(MapLocalNotification)
                            .Where(x => x != null)
                            .ToList();
    }

    /// <summary>
    /// Adds a new notification to the sql lite database.
    /// </summary>
    /// <param name="notification"></param>
    /// <returns></returns>
    public int AddNotification(Notification notification)
    {
        // -1 means no database or a notification with this NotificationId already stored;
        // otherwise Insert returns rows added, 1.
        if (!InitializeDb())
        {
            return -1;
        }

        // Duplicates are found by NotificationId, not by the auto-increment key.
        var existing = _database.Table<LocalNotification>()
                                .FirstOrDefault(x => x.NotificationId == notification.NotificationId);

        if (existing is not null)
        {
            return -1;
        }

        // SentDate is written as fixed-format text that MapLocalNotification parses back.
        var newLocalNotification = new LocalNotification
        {
            Active = notification.Active,
            BodyText = notification.BodyText,
            Dismissed = notification.Dismissed,
            MessageImagePath = notification.MessageImagePath,
            MessageOnly = notification.MessageOnly,
            NotificationId = notification.NotificationId,
            PriorityId = (int?)notification.PriorityId,
            PromotionId = notification.PromotionId,
            SentDate = notification.SentDate.ToString("yyyy-MM-dd HH:mm:ss"),
            SubText = notification.SubText,
            Title = notification.Title,
        };

        return _database.Insert(newLocalNotification);
    }

    /// <summary>
    /// Updates the existing notification in the SqlLite database.
    /// </summary>
    /// <param name="notification"></param>
    /// <returns></returns>
    public int EditNotification(Notification notification)
    {
        // Only Active and Dismissed are written back; other stored fields stay as they are. -1
        // when there is no database or no matching row.
        if (!InitializeDb())
        {
            return -1;
        }

        var existing = _database.Table<LocalNotification>()
                                .FirstOrDefault(x => x.NotificationId == notification.NotificationId);

        if (existing is null)
        {
            return -1;
        }

        existing.Active = notification.Active;
        existing.Dismissed = notification.Dismissed;
      
        return _database.Update(existing);
    }

    /// <summary>
    /// Maps the SqlLiteLocalNotification to Notification for use within the modern app.
    /// </summary>
    /// <param name="dbNotification"></param>
    /// <returns></returns>
    private Notification MapLocalNotification(LocalNotification dbNotification)
    {
        if (dbNotification is null)
        {
            return null;
        }

        // An empty SentDate maps to DateTime.MinValue; a null PriorityId stays null rather than
        // becoming an enum value.
        return new Notification
        {
            Active = dbNotification.Active,
            BodyText = dbNotification.BodyText,
            Dismissed = dbNotification.Dismissed,
            MessageImagePath = dbNotification.MessageImagePath,
            MessageOnly = dbNotification.MessageOnly,
            NotificationId = dbNotification.NotificationId,
            PriorityId = (NotificationPriorities?)dbNotification.PriorityId,
            PromotionId = dbNotification.PromotionId,
            SentDate = !string.IsNullOrEmpty(dbNotification.SentDate)
                ? DateTime.Parse(dbNotification.SentDate)
                : DateTime.MinValue,
            SubText = dbNotification.SubText,
            Title = dbNotification.Title
        };
    }
}
