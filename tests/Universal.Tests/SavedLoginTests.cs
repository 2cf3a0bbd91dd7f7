using Universal.SqliteEntities;
using Universal.SqliteRepositories;
using Xunit;

namespace Universal.Tests;

public class SavedLoginTests
{
    [Fact]
    public async Task SavedLoginIsStoredReadAndDeletedInItsFile()
    {
        var file = Path.Combine(Path.GetTempPath(), $"universal-{Guid.NewGuid():N}.db3");
        var repo = new DeviceLoyaltyMemberRepository(file);

        await repo.SaveDeviceLoyaltyMember(new DeviceLoyaltyMember { LoyaltyNumber = "6363260333000001", EncryptedPassword = "x" });
        var saved = await new DeviceLoyaltyMemberRepository(file).GetDeviceLoyaltyMemberAsync();
        Assert.Equal("6363260333000001", Assert.Single(saved).LoyaltyNumber);

        saved[0].EncryptedPasswordNew = "y";
        await repo.SaveDeviceLoyaltyMember(saved[0]);
        Assert.Equal("y", Assert.Single(await repo.GetDeviceLoyaltyMemberAsync()).EncryptedPasswordNew);

        await repo.DeleteDeviceLoyaltyMemberAsync(saved[0]);
        Assert.Empty(await repo.GetDeviceLoyaltyMemberAsync());
    }
}
