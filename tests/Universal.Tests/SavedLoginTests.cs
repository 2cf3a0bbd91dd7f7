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
        var file = Path.Combine(Path.GetTempPath(), $"universal-{Guid.NewGuid():N}.db3");
        var repo = new DeviceLoyaltyMemberRepository(file);

        await repo.SaveDeviceLoyaltyMember(new DeviceLoyaltyMember { LoyaltyNumber = "6363260333000001", EncryptedPasswordNew = Encryption.Encrypt("Secret#1") });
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
}
