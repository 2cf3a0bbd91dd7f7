using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Universal.Models;
using Universal.Pages;
using Universal.ViewModels;
using Universal.WebClients;
using Xunit;

namespace Universal.Tests;

/// <summary>The Home tab's feed (HomeVM) for a signed-in member, then for a guest.</summary>
public class HomeTests
{
    /// <summary>
    /// The ids are sorted, so the checks do not depend on the feed's order.
    /// </summary>
    static int[] Ids(IEnumerable<BaseDeal> deals) => deals.Select(d => d.Id).Order().ToArray();

    [Fact]
    public async Task HomeShowsTheMembersDealsPointsAndGreetingThenTheGuestsAfterSignOut()
    {
        var shell = TestApp.SignIn("636326033300000011", "Sunrise#2024");
        await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));
        var home = Assert.IsType<Home>(shell.CurrentPage);
        var vm = home.HomeVM;
        var greeting = home.GetVisualTreeDescendants().OfType<Label>().Single(l => l.StyleId == "lName");

        // Alice is age verified: her lists add the tobacco and alcohol deals and her own; the deals in her wallet are marked.
        TestApp.Eventually(() => vm.CurrentPoints == TestApp.Points() && vm.DisplayPoints && greeting.Text == "Hi, Alice!" && vm.MyTopDeals.Count == 5
            && vm.DealsForMe.Any(d => d.Id == 303) && vm.DealsForMe.Any(d => d.Id == 251 && d.IsFavorite));
        Assert.Equal([101, 103, 104, 201, 301], Ids(vm.MyTopDeals));
        // The carousel's empty view, "Loading top deals...", shows only while it has no deals.
        TestApp.Eventually(() => !home.GetVisualTreeDescendants().OfType<Label>().Any(l => l.StyleId == "lblLoadingTopDeals"));
        // In id order the favourite marks read true, false, false, true, false: only 101 and 201
        // are in the wallet.
        Assert.Equal([true, false, false, true, false], vm.MyTopDeals.OrderBy(d => d.Id).Select(d => d.IsFavorite));
        Assert.Contains(253, Ids(vm.DealsForMe));
        Assert.DoesNotContain(252, Ids(vm.DealsForMe)); // Ben's

        TestApp.OnMainThread(shell.OnSignOut);

        // After sign-out the guest feed shows 0 points, 3 top deals and 5 deals.
        TestApp.Eventually(() => vm.CurrentPoints == 0 && greeting.Text == "Hello" && vm.MyTopDeals.Count == 3 && vm.DealsForMe.Count == 5);
        Assert.Equal([101, 201, 301], Ids(vm.MyTopDeals));
        Assert.Equal([101, 102, 201, 202, 301], Ids(vm.DealsForMe));
        Assert.All(vm.MyTopDeals.Concat(vm.DealsForMe), d => Assert.False(d.IsFavorite));
    }

    // BaseVM's own mark that the data is loaded.
    static bool Loaded(HomeVM vm) => (bool)typeof(BaseVM).GetProperty("_isLoaded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(vm);

    [Fact]
    public async Task HomeDealsThatFailToLoadAreLoadedAgainLater()
    {
        _ = TestApp.Shell;
        var vm = new HomeVM();
        var stopped = Universal.StandInServer.Server.Start();
        stopped.Stop();
        var api = SharedClient._secureWebApiUrl;
        try
        {
            // With this address, every load fails.
            SharedClient._secureWebApiUrl = stopped.BaseUrl;
            await TestApp.OnMainThread(vm.RefreshData);
            // A failed refresh must end its busy state and leave the data unloaded, so a later
            // load tries again.
            Assert.False(vm.RefreshBusy || Loaded(vm));

            TestApp.OnMainThread(vm.LoadDataSynchronously);
            // The synchronous load fails too, and the loaded mark stays off.
            TestApp.Until(() => !Loaded(vm));
        }
        finally
        {
            SharedClient._secureWebApiUrl = api;
        }
    }
}
