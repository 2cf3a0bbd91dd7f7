/*
 * Saved wallet location written by WalletRepository, which updates the row whose unique LocationId
 * matches a store id instead of inserting a second one.
 */
using SQLite;

namespace Universal.SqliteEntities;

[Table("WalletLocations")]
public class WalletLocation
{
    [PrimaryKey, AutoIncrement]
    public int WalletLocationId { get; set; }

    [Unique]
    public int LocationId { get; set; }

    [MaxLength(50)]
    public string LocationName { get; set; }

    [MaxLength(30)]
    public string Address1 { get; set; }

    [MaxLength(30)]
    public string City { get; set; }

    [MaxLength(2)]
    public string State { get; set; }

    [MaxLength(10)]
    public string Zip { get; set; }

    /// <summary>
    /// Coordinates and Distance are stored as invariant-culture text and parsed back with
    /// Double.Parse, so a non-numeric value fails the read.
    /// </summary>
    public string Latitude { get; set; }

    public string Longitude { get; set; }

    public string Distance { get; set; }

    public string BrandLogoPath { get; set; }

    public string StoreImagePath { get; set; }
}
