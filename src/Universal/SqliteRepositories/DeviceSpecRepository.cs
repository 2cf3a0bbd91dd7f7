/*
 * Keeps device settings as key/value rows in a DeviceSpec table, inside a SQLite file named after
 * the app package under local application data. The connection opens lazily: every public method
 * first calls InitializeDb, which opens the file and creates the table once. If that step fails,
 * the method returns -1, false or null instead of throwing. UpSertDeviceSpec reads the row by
 * KeyName and then inserts a new row or runs an update keyed on KeyName, so callers can write a
 * key without knowing whether it already exists.
 */
using SQLite;
using System.Linq;
using Universal.SqliteEntities;
using Universal.Utilities;

namespace Universal.SqliteRepositories;

public class DeviceSpecRepository
{
    private SQLiteConnection db;
    private readonly string _filePath;
    const SQLiteOpenFlags sqlFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;
    public DeviceSpecRepository()
    {
        try
        {
            var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            _filePath = System.IO.Path.Combine(folderPath, AppInfo.PackageName);
        }
        catch (Exception ex)
        {
            // If building the path fails, _filePath stays null and the error only reaches the
            // debug console, so InitializeDb later receives a null path.
            StaticUtilities.DebugMessage(ex.Message);
        }
    }

    private bool InitializeDb()
    {
        if (db is not null)
        {
            return true;
        }

        try
        {
            db = new SQLiteConnection(_filePath, sqlFlags, storeDateTimeAsTicks: true);

            db.CreateTable<DeviceSpec>();
            return true;
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            // Resetting to null makes the next call try to open the connection again, rather than
            // keep a connection whose table creation failed.
            db = null;
            return false;
        }
    }
    public int CreateDeviceSpec(DeviceSpec deviceSpec)
    {
        if (!InitializeDb())
        {
            return -1;
        }

        try
        {
            return db.Insert(deviceSpec);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            return -1;
        }
    }
    public int UpdateDeviceSpec(DeviceSpec deviceSpec)
    {
        if (!InitializeDb())
        {
            return -1;
        }

        try
        {
            // Matches on KeyName rather than the primary key and returns the number of rows
            // changed, so 0 means no row had that key.
            return db.Execute("UPDATE DeviceSpecs SET KeyValue = ? WHERE KeyName = ?",
                deviceSpec.KeyValue,
                deviceSpec.KeyName
                );
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            return -1;
        }
    }

    public bool TryGetDeviceSpecValue(string keyName, out string value)
    {
        value = null;

        if (!InitializeDb())
        {
            return false;
        }

        var result = ReadDeviceSpecByKeyName(keyName);

        if (result == null) { return false; }

        value = result.KeyValue;

        return true;
    }

    public int UpSertDeviceSpec(string keyName, string keyValue)
    {
        if (!InitializeDb())
        {
            return -1;
        }

        var spec = ReadDeviceSpecByKeyName(keyName);
        int result;

        if (spec == null)
        {
            spec = new DeviceSpec()
            {
                KeyName = keyName,
                KeyValue = keyValue
            };
            result = CreateDeviceSpec(spec);
        }
        else
        {
            spec.KeyValue = keyValue;
            result = UpdateDeviceSpec(spec);
        }

        return result;
    }

    public DeviceSpec ReadDeviceSpecByKeyName(string keyName)
    {
        if (!InitializeDb())
        {
            return null;
        }

        try
        {
            // SingleOrDefault throws if more than one row has the key; the catch below turns that
            // into null, the same result as a missing key.
            return db.Table<DeviceSpec>().SingleOrDefault(x => x.KeyName == keyName);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            return null;
        }
    }
}
