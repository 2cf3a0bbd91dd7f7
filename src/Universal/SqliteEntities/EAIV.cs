/*
 * Key/value rows where each unique KeyName holds one string KeyValue.
 */
using SQLite;

namespace Universal.SqliteEntities;

[Table("EAIV")]
public class EAIV
{
    [PrimaryKey, AutoIncrement]
    public int Id { get; set; }

    [Unique]
    public string KeyName { get; set; }

    public string KeyValue { get; set; }
}
