/*
 * Stores DeviceLoyaltyMember rows in a SQLite file through one async connection that the
 * constructor opens, and offers list, save and delete operations. A save looks for a row with the
 * same LoyaltyNumber to choose between insert and update. A busy flag makes a save that starts
 * while another save is still running return 0 without writing anything.
 */
using SQLite;
using Universal.SqliteEntities;

namespace Universal.SqliteRepositories
{
    public class DeviceLoyaltyMemberRepository
    {
        private readonly SQLiteAsyncConnection _database;
        private bool _isWorking;

        public DeviceLoyaltyMemberRepository(string dbPath)
        {
            _database = new SQLiteAsyncConnection(dbPath);
            // Blocks until the table exists, so later calls can rely on it being there; sqlite-net
            // keeps an existing table rather than recreating it.
            _database.CreateTableAsync<DeviceLoyaltyMember>().GetAwaiter().GetResult();
        }

        public Task<List<DeviceLoyaltyMember>> GetDeviceLoyaltyMemberAsync()
        {
            return _database.Table<DeviceLoyaltyMember>().ToListAsync();
        }

        public async Task<int> SaveDeviceLoyaltyMember(DeviceLoyaltyMember member)
        {
            if (_isWorking)
            {
                return 0;
            }

            _isWorking = true;

            try
            {
                // This decides if the member needs to be inserted or updated; for normal members
                // there is only one row.
                return await _database.Table<DeviceLoyaltyMember>().FirstOrDefaultAsync(x => x.LoyaltyNumber == member.LoyaltyNumber) == null
                    ? await _database.InsertAsync(member)
                    : await _database.UpdateAsync(member);
            }
            finally
            {
                _isWorking = false;
            }
        }

        public Task<int> DeleteDeviceLoyaltyMemberAsync(DeviceLoyaltyMember member)
        {
            return _database.DeleteAsync(member);
        }
    }
}
