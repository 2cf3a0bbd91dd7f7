/*
 * Key/value rows with a unique KeyName, so each key holds one value.
 */
using SQLite;

namespace Universal.SqliteEntities;

[Table("DeviceSpecs")]
public class DeviceSpec
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Unique]
    public string KeyName { get; set; }

    public string KeyValue { get; set; }
}
