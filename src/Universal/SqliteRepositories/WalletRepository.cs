using Newtonsoft.Json;
using SQLite;
using System.Globalization;
using Universal.Enums;
using Universal.Models;
using Universal.Services;
using Universal.SqliteEntities;

namespace Universal.SqliteRepositories;

/// <summary>
/// Wallet Object SqliteRepository for all of your offline data needs.
/// </summary>
public class WalletRepository
{
    /// <summary>
    /// The database and tables to be used during all SqlLite Transactions
    /// </summary>
    private SQLiteConnection _database;
    /// <summary>
    /// Same file as NotificationRepository; both tables live in one database.
    /// </summary>
    private readonly string _filePath;
    private const SQLiteOpenFlags sqlFlags =
        SQLiteOpenFlags.ReadWrite |
        SQLiteOpenFlags.Create |
        SQLiteOpenFlags.SharedCache;

    /// <summary>
    /// Initializes a new instance of the <see cref="WalletRepository"/> class.
    /// </summary>
    public WalletRepository()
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
        if (_database is not null)
            return _database is not null;

        try
        {
            // Assigned before CreateTable, so the catch must reset it to null or a failed setup
            // would be reused as open.
            _database = new SQLiteConnection(_filePath, sqlFlags, true);

            _database.CreateTable<WalletLocation>();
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
    /// Gets all locations from devices sqlite database.
    /// </summary>
    /// <returns></returns>
    public List<SyrenoAppLocation> GetLocations()
    {
        if (!InitializeDb())
        {
            return null;
        }

        // Null, not an empty list, means the database could not be opened. Every stored location
        // maps as a favourite.
        return _database.Table<WalletLocation>()
                            .Select(MapSqlLocations)
                            .Where(x => x is not null)
                            .ToList();
    }

    /// <summary>
    /// Adds a new location to a devices sqlite database.
    /// </summary>
    /// <param name="location"></param>
    /// <returns></returns>
    public int AddLocation(SyrenoAppLocation location)
    {
        // Upsert keyed by LocationId == StoreId. -1 for a null location or no database; otherwise
        // rows inserted or updated.
        if (!InitializeDb() || location is null)
        {
            return -1;
        }

        var existing = _database.Table<WalletLocation>()
            .FirstOrDefault(x => x.LocationId == location.StoreId);

        if (existing is null)
        {
            // InvariantCulture keeps the decimal point, e.g. 41.5 becomes "41.5" rather than
            // "41,5", so MapSqlLocations parses it back the same way.
            var locationToAdd = new WalletLocation
            {
                LocationId = location.StoreId,
                Address1 = location.Address1,
                BrandLogoPath = location.BrandLogoFileNameUrl,
                City = location.City,
                Distance = location.Distance.ToString(CultureInfo.InvariantCulture),
                Latitude = location.Latitude.ToString(CultureInfo.InvariantCulture),
                LocationName = location.Name,
                Longitude = location.Longitude.ToString(CultureInfo.InvariantCulture),
                State = location.State,
                StoreImagePath = location.CorporateLogoFileNameUrl,
                Zip = location.ZipCode
            };

            return _database.Insert(locationToAdd);
        }

        // Distance is written only on insert; an update keeps the stored value.
        existing.Address1 = location.Address1;
        existing.BrandLogoPath = location.BrandLogoFileNameUrl;
        existing.City = location.City;
        existing.Latitude = location.Latitude.ToString(CultureInfo.InvariantCulture);
        existing.LocationName = location.Name;
        existing.Longitude = location.Longitude.ToString(CultureInfo.InvariantCulture);
        existing.State = location.State;
        existing.StoreImagePath = location.CorporateLogoFileNameUrl;
        existing.Zip = location.ZipCode;
      
        return _database.Update(existing);
    }

    /// <summary>
    /// Removes the wallet location from the sql lite database.
    /// </summary>
    /// <param name="locationId"></param>
    /// <returns></returns>
    public int RemoveLocation(int locationId)
    {
        // 0 when no row has this id, kept apart from -1 for a database failure.
        if (!InitializeDb())
        {
            return -1;
        }

        var existing = _database.Table<WalletLocation>().FirstOrDefault(x => x.LocationId == locationId);

        if (existing is null)
        {
            return 0;
        }

        return _database.Delete(existing);
    }

    /// <summary>
    /// Get additional details about the wallet item within a JSON object...as string.
    /// </summary>
    /// <param name="deal"></param>
    /// <returns></returns>
    private static string GetAdditionalDetails(BaseDeal deal)
    {
        // Null for a null deal, an unknown type, or a DealType whose object is not the matching
        // class.
        if (deal is null)
        {
            return null;
        }

        // Some type checking is required due to the BaseDeal item being an abstraction
        // layer.
        switch (deal.DealType)
        {
            // These three deal types share the Coupon shape.
            case DealTypes.Coupons:
            case DealTypes.PromoDeal:
            case DealTypes.ForMeDeal:
                if (deal is not Coupon couponDeal)
                {
                    return null;
                }
      
                return JsonConvert.SerializeObject(new
                {
                    isCoupon = couponDeal.IsCoupon,
                    productDescription = couponDeal.ProductDescription,
                    terms = couponDeal.Terms,
                    xdeal = couponDeal.TopPromoImageFile,
                    upc = couponDeal.UPC
                });

            case DealTypes.Clubs:
                if (deal is not CardClub cardClubDeal)
                {
                    return null;
                }

                // Keys are the anonymous member names, e.g. 3 current and 10 needed items give
                // {"currentItems":3,"itemsNeeded":10}.
                return JsonConvert.SerializeObject(new
                {
                    currentItems = cardClubDeal.CurrentItems,
                    itemsNeeded = cardClubDeal.ItemsNeeded
                });

            case DealTypes.Redemptions:
                if (deal is not Redemption redemptionDeal)
                {
                    return null;
                }

                return JsonConvert.SerializeObject(new
                {
                    pointsNeeded = redemptionDeal.PointsNeeded,
                    upc = redemptionDeal.UPC
                });

            case DealTypes.Unknown:
            default:
                return null;
        }
    }

    /// <summary>
    /// Maps a WalletLocation within the devices local sqlite database to a SyrenoAppLocation
    /// for use within the modern app.
    /// </summary>
    /// <param name="dbLocation"></param>
    /// <returns></returns>
    private SyrenoAppLocation MapSqlLocations(WalletLocation dbLocation)
    {
        if (dbLocation is null)
        {
            return null;
        }

        // Address2, FilterStatus and IsFavorite are not stored and are fixed here. Parsing throws
        // FormatException if a stored number is not invariant-culture text.
        return new SyrenoAppLocation
        {
            Address1 = dbLocation.Address1,
            Address2 = null,
            BrandLogoFileNameUrl = dbLocation.BrandLogoPath,
            City = dbLocation.City,
            Distance = Double.Parse(dbLocation.Distance, CultureInfo.InvariantCulture),
            FilterStatus = false,
            IsFavorite = true,
            Latitude = double.Parse(dbLocation.Latitude, CultureInfo.InvariantCulture),
            StoreId = dbLocation.LocationId,
            Name = dbLocation.LocationName,
            Longitude = Double.Parse(dbLocation.Longitude, CultureInfo.InvariantCulture),
            State = dbLocation.State,
            CorporateLogoFileNameUrl = dbLocation.StoreImagePath,
            ZipCode = dbLocation.Zip
        };
    }
}
