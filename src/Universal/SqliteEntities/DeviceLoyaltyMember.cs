/*
 * Table row for a loyalty member saved on the device; LoyaltyNumber is unique, so inserting a
 * duplicate number fails.
 */
using SQLite;

namespace Universal.SqliteEntities;

[Table("DeviceLoyaltyMembers")]
public class DeviceLoyaltyMember
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Unique]
    public string LoyaltyNumber { get; set; }

    public string LoyaltyId { get; set; }

    public string EncryptedPassword { get; set; }

    public string EncryptedPasswordNew { get; set; }
}
