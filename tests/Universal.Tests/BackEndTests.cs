/*
 * Checks SharedClient and DataLoader against the test server. Covered are the configuration the
 * first start unpacks into LoadedData, the device registration, and sign-in by card or phone.
 * Further cases cover what loading does when the server address has nothing listening or never
 * answers. Each test touches TestApp.Shell first so the app has started. Tests that swap
 * SharedClient._secureWebApiUrl restore it in finally and unpack again, so later tests see the
 * usual server and a loaded account.
 */
using System.Net;
using System.Net.Sockets;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Universal.StandInServer;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;
using Xunit;

namespace Universal.Tests;

/// <summary>SharedClient against the stand-in back end: the configuration, the device, the credentials, no server.</summary>
public class BackEndTests
{
    [Fact]
    public void StartLoadsTheServersConfigurationAndAccount()
    {
        // Touching the shell starts the app; the assertions then read values the start unpacked,
        // including the primary colour copied into the first merged resource dictionary under
        // PPDark.
        _ = TestApp.Shell;

        Assert.Equal(Color.FromArgb("#0B5394"), LoadedData.PrimaryColor);
        Assert.Equal(Color.FromArgb("#0B5394"), Application.Current.Resources.MergedDictionaries.First()["PPDark"]);
        Assert.Equal(Color.FromArgb("#F1C232"), LoadedData.HeaderButtonColor);
        Assert.Equal([18], LoadedData.ValidCardLengths);
        Assert.Equal("https://www.rewards.example/terms", LoadedData.TermsUrl);
        Assert.Equal("https://vroom.delivery.example/order", LoadedData.MoreLinksUrlVroomDelivery);
        Assert.Equal("camel|newport|vuse", LoadedData.TobaccoPromotionBrandsCYROTOR);
        Assert.True(LoadedData.EaivSettings.HasITG);
        Assert.Equal(2, LoadedData.HelpResponseDays);
        Assert.Equal("RB1431", LoadedData.CyrotorRbdsCode);
        Assert.Equal("7", LoadedData.TalrizoRdcId);
    }

    [Fact]
    public void FirstStartRegistersTheDeviceAndKeepsItsId()
    {
        var shell = TestApp.Shell;

        // The id RegisterDevice returned is stored as device_id and exposed by the shell as a
        // number; Single requires that exactly one registration request was received.
        Assert.True(App.DeviceSpecRepo.TryGetDeviceSpecValue("device_id", out var id));
        Assert.Equal("30001", id);
        Assert.Equal(30001, shell.DeviceId);
        Assert.Single(TestApp.Server.Received("RegisterDevice"));
    }

    [Fact]
    public async Task SignInAcceptsTheRightPasswordOnlyByCardOrPhone()
    {
        _ = TestApp.Shell;
        var vm = new SignInVM { UserNameInput = "636326033300000011", PasswordInput = "Sunrise#2024" };
        Assert.True(await vm.AuthenticateUser());
        Assert.Equal(("5001", "7001", "Walker"), (vm.CardMemberUser.CardID, vm.CardMemberUser.CustID, vm.CardMemberUser.LastName));

        // The other member's password is refused, which leaves CardMemberUser with an empty card
        // number.
        vm.PasswordInput = "Maple#7788";
        Assert.False(await vm.AuthenticateUser());
        Assert.Equal("", vm.CardMemberUser.CardNumber);

        // A phone number signs in the same member and fills in the card number.
        vm.UserNameInput = "6145550101";
        vm.PasswordInput = "Sunrise#2024";
        Assert.True(await vm.AuthenticateUser());
        Assert.Equal("636326033300000011", vm.CardMemberUser.CardNumber);

        vm.UserNameInput = "736326033300000011"; // not the program's card prefix: refused before asking the server
        Assert.False(await vm.AuthenticateUser());
    }

    [Fact]
    public async Task ConfigurationFailsToLoadWhenTheServerIsDown()
    {
        _ = TestApp.Shell;
        TestApp.Until(() => TestApp.Server.Received("GetLocations").Count > 0); // Home's first loads are done before the address changes
        // Starting a server and stopping it at once gives an address with nothing listening, so
        // the config load fails to connect.
        var stopped = Server.Start();
        var url = stopped.BaseUrl;
        stopped.Stop();
        var saved = SharedClient._secureWebApiUrl;
        try
        {
            SharedClient._secureWebApiUrl = url;
            Assert.False(await DataLoader.LoadConfigAttributes());
        }
        finally
        {
            SharedClient._secureWebApiUrl = saved;
        }
        // With the address restored, the same call succeeds again.
        Assert.True(await DataLoader.LoadConfigAttributes());
    }

    [Fact]
    public async Task ColorMissingFromTheConfigurationIsTakenFromItsSavedBackup()
    {
        _ = TestApp.Shell; // the start kept the server's colours as backups on the device
        var loaded = LoadedData.configAttributes;
        try
        {
            // With Primary Color missing from the attributes, unpacking takes the colour from the
            // backup the start stored on the device; unpacking runs through
            // MainThread.InvokeOnMainThreadAsync.
            LoadedData.configAttributes = loaded.Where(a => a.Key != "Primary Color").ToDictionary();
            await MainThread.InvokeOnMainThreadAsync(DataLoader.UnpackConfigAttributes);
            Assert.Equal(Color.FromArgb("#0B5394"), LoadedData.PrimaryColor);
        }
        finally
        {
            LoadedData.configAttributes = loaded;
            // The full attributes are unpacked again so later tests see the usual colours.
            await MainThread.InvokeOnMainThreadAsync(DataLoader.UnpackConfigAttributes);
        }
    }

    [Fact]
    public async Task UnpackingLeavesTheMainThreadFreeWhileTheAccountIsLookedUp()
    {
        _ = TestApp.Shell;
        TestApp.Until(() => TestApp.Server.Received("GetLocations").Count > 0);
        var silent = new TcpListener(IPAddress.Loopback, 0); // takes the account lookup and answers nothing until stopped
        silent.Start();
        var saved = SharedClient._secureWebApiUrl;
        try
        {
            SharedClient._secureWebApiUrl = $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/";
            // AccountLoaded is set to false so unpacking looks the account up again and connects
            // to the silent listener.
            LoadedData.AccountLoaded = false;
            var asked = silent.AcceptTcpClientAsync();
            var unpack = MainThread.InvokeOnMainThreadAsync(DataLoader.UnpackConfigAttributes);
            // Once the lookup connects, a call onto the UI thread must finish within five seconds;
            // WaitAsync throws if unpacking is holding the main thread on the lookup.
            using (await asked)
                await StandIn.UiThread.InvokeAsync(() => true).WaitAsync(TimeSpan.FromSeconds(5)); // not while the main thread waits for it
            // Stopping the listener drops the connection, so the lookup ends and unpack can
            // complete.
            silent.Stop();
            await unpack;
        }
        finally
        {
            silent.Stop();
            SharedClient._secureWebApiUrl = saved;
            LoadedData.AccountLoaded = false;
            // Unpacking once more against the usual address reloads the account, which the last
            // assert checks.
            await MainThread.InvokeOnMainThreadAsync(DataLoader.UnpackConfigAttributes);
        }
        Assert.True(LoadedData.AccountLoaded);
    }

    [Fact]
    public async Task UnpackingGoesOnWhenTheAccountLookupFails()
    {
        _ = TestApp.Shell;
        TestApp.Until(() => TestApp.Server.Received("GetLocations").Count > 0);
        var stopped = Server.Start();
        var url = stopped.BaseUrl;
        stopped.Stop();
        var saved = SharedClient._secureWebApiUrl;
        var terms = LoadedData.TermsUrl;
        try
        {
            SharedClient._secureWebApiUrl = url;
            LoadedData.AccountLoaded = false;
            // TermsUrl is cleared so the test can see that unpacking still sets it when the
            // account lookup fails, while AccountLoaded stays false.
            LoadedData.TermsUrl = null;
            await MainThread.InvokeOnMainThreadAsync(DataLoader.UnpackConfigAttributes);
            Assert.Equal(("https://www.rewards.example/terms", false), (LoadedData.TermsUrl, LoadedData.AccountLoaded));
        }
        finally
        {
            SharedClient._secureWebApiUrl = saved;
            LoadedData.TermsUrl = terms;
            LoadedData.AccountLoaded = false;
            await MainThread.InvokeOnMainThreadAsync(DataLoader.UnpackConfigAttributes);
        }
        // After the restore and the second unpack, the account is loaded again.
        Assert.True(LoadedData.AccountLoaded);
    }
}
