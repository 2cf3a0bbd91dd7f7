/*
 * Starts the app in a separate host process against a test server, each time with a new temp
 * folder as the device's storage, and checks the start from the lines that the process prints: the
 * loader window, then the shell, then Home, with the configuration fetched and the device
 * registered. A saved login signs in by itself only when the host shares this process's secure
 * storage; without it, the saved login is deleted and no wallet is asked for. A stopped server
 * sends the start to NoInternet. One test starts the activity in this process instead, with a slow
 * server.
 */
using Universal.SqliteEntities;
using Universal.SqliteRepositories;
using Universal.StandInServer;
using Universal.Utilities;
using Xunit;

namespace Universal.Tests;

/// <summary>The program's start through the host's part, each in its own process and on a fresh device.</summary>
public class StartTests
{
    /// <summary>
    /// An empty folder that stands for a phone on which the app has never run.
    /// </summary>
    static string NewDevice() => Directory.CreateTempSubdirectory("universal-start-").FullName;

    [Fact]
    public void StartShowsHomeLoaderLoadsTheConfigurationAndOpensHome()
    {
        using var server = Server.Start();
        using var host = new TestApp.HostProcess(server.BaseUrl, NewDevice());

        Assert.True(host.Printed("[navigate] //Home"), string.Join("\n", host.Lines));
        // The first three printed lines must come in exactly this order.
        Assert.Equal(["[window] HomeLoader", "[window] AppShell", "[navigate] //Home"], host.Lines.Take(3));
        Assert.NotNull(server.LastReceived("GetConfigAttributes"));
        // Registration may come after Home is shown, so it is waited for, with 20 as Until's
        // limit.
        TestApp.Until(() => server.LastReceived("RegisterDevice") != null, 20);
    }

    [Fact]
    public void FirstLaunchRegistersTheDeviceWhileTheMainThreadGoesOn()
    {
        TestApp.StartDone();
        // The stored device id is kept so that the finally block can put it back for later tests.
        App.DeviceSpecRepo.TryGetDeviceSpecValue("device_id", out var deviceId);
        try
        {
            using var server = new TestApp.SlowServer();
            // An empty id makes the start take the first-launch path, which registers the device.
            App.DeviceSpecRepo.UpSertDeviceSpec("device_id", ""); // none stored yet
            // Start must return true while the slow server is still answering the registration.
            Assert.True(TestApp.StartActivity(new Android.Content.Intent()));
        }
        finally
        {
            App.DeviceSpecRepo.UpSertDeviceSpec("device_id", deviceId);
        }
    }

    [Fact]
    public async Task SavedLoginSignsInByItself()
    {
        using var server = Server.Start();
        var device = NewDevice();
        // The host reads this process's secure storage, so the passwords encrypted here can be
        // decrypted there.
        TestApp.ShareSecureStorage(device);
        await new DeviceLoyaltyMemberRepository(Path.Combine(device, "deviceLoyaltyMember.db3")).SaveDeviceLoyaltyMember(new DeviceLoyaltyMember
        {
            LoyaltyNumber = "636326033300000011",
            EncryptedPassword = Encryption.Encrypt("Walker"),
            EncryptedPasswordNew = Encryption.Encrypt("Sunrise#2024"),
        });

        using var host = new TestApp.HostProcess(server.BaseUrl, device);

        Assert.True(host.Printed("[navigate] //Home"));
        TestApp.Until(() => server.LastReceived("GetWalletDeals") != null, 20);
        // The saved card number is sent to sign in, and the wallet is then asked for.
        Assert.Contains("636326033300000011", server.LastReceived("ValidatePostGresCredentials"));
        Assert.Contains("5001", server.LastReceived("GetWalletDeals"));
    }

    [Fact]
    public async Task SavedLoginRestoredOnAnotherPhoneIsDropped()
    {
        // A backup brings the app's files to a new phone, but not the key in the old phone's secure storage (this process's).
        using var server = Server.Start();
        var device = NewDevice();
        var file = Path.Combine(device, "deviceLoyaltyMember.db3");
        await new DeviceLoyaltyMemberRepository(file).SaveDeviceLoyaltyMember(new DeviceLoyaltyMember
        {
            LoyaltyNumber = "636326033300000011",
            EncryptedPassword = Encryption.Encrypt("Walker"),
            EncryptedPasswordNew = Encryption.Encrypt("Sunrise#2024"),
        });

        using var host = new TestApp.HostProcess(server.BaseUrl, device);

        Assert.True(host.Printed("[navigate] //Home"), string.Join("\n", host.Lines));
        // The row that could not be decrypted is deleted, and no wallet request is ever sent.
        Assert.Empty(await new DeviceLoyaltyMemberRepository(file).GetDeviceLoyaltyMemberAsync());
        Assert.Empty(server.Received("GetWalletDeals"));
    }

    [Fact]
    public void StoppedServerOpensNoInternet()
    {
        // Not disposed with using: the server is stopped before the host starts, so its address no
        // longer answers.
        var server = Server.Start();
        var url = server.BaseUrl;
        server.Stop();

        using var host = new TestApp.HostProcess(url, NewDevice());

        Assert.True(host.Printed("[navigate] NoInternet"), string.Join("\n", host.Lines));
    }
}
