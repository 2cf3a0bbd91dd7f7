/*
 * Ranks notification priority from Low as 1 up to High as 3.
 */
namespace Universal.Enums
{
    public enum NotificationPriorities
    {
        Low = 1,
        Medium = 2,
        High = 3
    }
}
