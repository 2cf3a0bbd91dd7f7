/*
 * Stores EAIV values as key/value rows with a lazily opened SQLite connection, an upsert by
 * KeyName, and -1, false or null on failure. The file path comes from StaticSharedStorageName,
 * which returns AppInfo.PackageName. This table therefore lives in the same SQLite file that
 * DeviceSpecRepository opens, reached through a separate connection.
 */
using SQLite;
using System.Linq;
using Universal.SqliteEntities;
using Universal.Utilities;

namespace Universal.SqliteRepositories;

public class EAIVRepository
{
    private SQLiteConnection db;
    private readonly string _filePath;
    const SQLiteOpenFlags sqlFlags = SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.SharedCache;

    public EAIVRepository()
    {
        var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // Nothing here is caught, so a failure while building the path propagates to whoever
        // constructs the repository.
        _filePath = System.IO.Path.Combine(folderPath, StaticUtilities.StaticSharedStorageName);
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

            db.CreateTable<EAIV>();
            return true;
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            db = null;
            return false;
        }
    }
    public int CreateEAIV(EAIV eaiv)
    {
        if (!InitializeDb())
        {
            return -1;
        }

        try
        {
            return db.Insert(eaiv);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            return -1;
        }
    }
    public int UpdateEAIV(EAIV eaiv)
    {
        if (!InitializeDb())
        {
            return -1;
        }

        try
        {
            // Updates by KeyName in the table named EAIV and returns the number of rows changed,
            // which is 0 when the key is absent.
            return db.Execute("UPDATE EAIV SET KeyValue = ? WHERE KeyName = ?",
                eaiv.KeyValue,
                eaiv.KeyName
                );
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            return -1;
        }
    }

    public bool TryGetEAIVValue(string keyName, out string value)
    {
        value = null;

        if (!InitializeDb())
        {
            return false;
        }

        var result = ReadEAIVByKeyName(keyName);

        // A row whose KeyValue is null still gives true, with value set to null.
        if (result == null) { return false; }

        value = result.KeyValue;

        return true;
    }

    public int UpSertEAIV(string keyName, string keyValue)
    {
        if (!InitializeDb())
        {
            return -1;
        }

        // Inserts when no row has the key; otherwise it changes the found row's value and updates
        // by key. The result is the row count from either path, or -1.
        var spec = ReadEAIVByKeyName(keyName);
        int result;

        if (spec == null)
        {
            spec = new EAIV()
            {
                KeyName = keyName,
                KeyValue = keyValue
            };
            result = CreateEAIV(spec);
        }
        else
        {
            spec.KeyValue = keyValue;
            result = UpdateEAIV(spec);
        }

        return result;
    }

    public EAIV ReadEAIVByKeyName(string keyName)
    {
        if (!InitializeDb())
        {
            return null;
        }

        try
        {
            return db.Table<EAIV>().SingleOrDefault(x => x.KeyName == keyName);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
            return null;
        }
    }
}
