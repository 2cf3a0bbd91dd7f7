/*
 * Exercises DeviceLoyaltyMemberRepository on its own new SQLite file per test: a saved row read
 * back through a second repository on the same file, passwords kept only as Encryption output, an
 * update, a delete, and a later save that still works after one failed on the unique loyalty
 * number.
 */
using SQLite;
using Universal.SqliteEntities;
using Universal.SqliteRepositories;
using Universal.Utilities;
using Xunit;

namespace Universal.Tests;

public class SavedLoginTests
{
    [Fact]
    public async Task SavedLoginIsStoredReadAndDeletedInItsFile()
    {
        // A Guid name in the temp folder gives each test its own database file.
        var file = Path.Combine(Path.GetTempPath(), $"universal-{Guid.NewGuid():N}.db3");
        var repo = new DeviceLoyaltyMemberRepository(file);

        await repo.SaveDeviceLoyaltyMember(new DeviceLoyaltyMember { LoyaltyNumber = "6363260333000001", EncryptedPasswordNew = Encryption.Encrypt("Secret#1") });
        // A second repository on the same file shows that the row was written to the file.
        var saved = await new DeviceLoyaltyMemberRepository(file).GetDeviceLoyaltyMemberAsync();
        Assert.Equal("6363260333000001", Assert.Single(saved).LoyaltyNumber);
        Assert.DoesNotContain("Secret#1", saved[0].EncryptedPasswordNew);
        Assert.Equal("Secret#1", Encryption.Decrypt(saved[0].EncryptedPasswordNew));
        Assert.Equal("", Encryption.Decrypt(saved[0].EncryptedPassword));

        saved[0].EncryptedPassword = Encryption.Encrypt("Smith");
        await repo.SaveDeviceLoyaltyMember(saved[0]);
        Assert.Equal("Smith", Encryption.Decrypt(Assert.Single(await repo.GetDeviceLoyaltyMemberAsync()).EncryptedPassword));

        await repo.DeleteDeviceLoyaltyMemberAsync(saved[0]);
        Assert.Empty(await repo.GetDeviceLoyaltyMemberAsync());
    }

    [Fact]
    public async Task SaveThatFailsDoesNotStopTheNextSave()
    {
        var repo = new DeviceLoyaltyMemberRepository(Path.Combine(Path.GetTempPath(), $"universal-{Guid.NewGuid():N}.db3"));
        await repo.SaveDeviceLoyaltyMember(new DeviceLoyaltyMember { LoyaltyNumber = "6363260333000001" });
        await repo.SaveDeviceLoyaltyMember(new DeviceLoyaltyMember { LoyaltyNumber = "6363260333000002" });

        var second = (await repo.GetDeviceLoyaltyMemberAsync())[1];
        second.LoyaltyNumber = "6363260333000001"; // the other row's number: the update breaks its uniqueness
        // The failed update throws a SQLiteException and leaves both existing rows as they were.
        await Assert.ThrowsAnyAsync<SQLiteException>(() => repo.SaveDeviceLoyaltyMember(second));

        // The next save still writes, returning 1 for one row, and the file then holds three rows.
        Assert.Equal(1, await repo.SaveDeviceLoyaltyMember(new DeviceLoyaltyMember { LoyaltyNumber = "6363260333000003" }));
        Assert.Equal(3, (await repo.GetDeviceLoyaltyMemberAsync()).Count);
    }
}
