using Microsoft.Maui;
using Microsoft.Maui.Controls;
using StandIn;
using Universal.Models;
using Universal.Pages;
using Universal.Pages.ContentViews;
using Universal.ViewModels;
using Xunit;

namespace Universal.Tests;

/// <summary>The Rewards tab (Deals page, DealsVM) for Alice: its tab lists, the search, more pages, a deal's details.</summary>
public class RewardsTests
{
    static int[] Ids(IEnumerable<BaseDeal> deals) => deals.Select(d => d.Id).ToArray();

    // Alice signed in, then the Rewards tab shown.
    static async Task<Deals> OpenRewards()
    {
        var shell = TestApp.SignIn("636326033300000011", "Sunrise#2024");
        await TestApp.OnMainThread(() => shell.GoToAsync("//Deals"));
        return Assert.IsType<Deals>(shell.CurrentPage);
    }

    // A tab of the page's header: a button, or an image button with the tab's name.
    static void Tap(Deals page, string tab) => Touch.Tap(page.GetVisualTreeDescendants().OfType<VisualElement>()
        .First(v => v.IsVisible && (v is Button b && b.Text == tab || v is ImageButton i && Equals(i.CommandParameter, tab))));

    // The list shown once the page is done; the tab, when given, is tapped again while the page shows another list (the
    // page ignores a tap while it is loading, as on the phone).
    static void Shows(Deals page, string tab, params int[] ids)
    {
        var vm = page.DealsVM;
        bool Listed() => !vm.IsWorking && Ids(vm.CurrentItems).SequenceEqual(ids);
        // Retapped only while the page is idle, since a tap during a load is ignored. On timeout
        // the assert shows the expected and actual ids instead of a bare timeout.
        try { TestApp.Eventually(() => { if (tab != null && !Listed() && !vm.IsWorking) Tap(page, tab); return Listed(); }); }
        catch (TimeoutException) { Assert.Equal(ids, Ids(vm.CurrentItems)); }
    }

    [Fact]
    public async Task RewardsTabsListTheMembersOffersAndTheSearchNarrowsThem()
    {
        var page = await OpenRewards();

        Shows(page, "CLUBS", 401, 402); // the fullest card first
        Shows(page, "REWARDS", 501, 502, 503); // by points needed
        // Not checked on its own: it opens a sub-tab, and the sub-tabs' lists are checked below.
        Tap(page, "ALL DEALS");
        Shows(page, "COUPONS", 201, 202);
        Shows(page, "FOR ME", 251); // hers only, and not the alcohol one
        Shows(page, "DEALS", 101, 102, 301);

        TestApp.OnMainThread(() => page.FindByName<Entry>("filterText").Text = "coffee");
        Touch.Tap(page.FindByName<ImageButton>("btnSearchDeals"));
        // No tab, so nothing is retapped and the search alone must produce this list.
        Shows(page, null, 102);

        // The next page is asked for with the same search; it has nothing more.
        page.FindByName<CollectionView>("cvDeals").SendRemainingItemsThresholdReached();
        TestApp.Until(() => TestApp.Server.LastReceived("GetDeals").Contains("\"page\":2"));
        Assert.Contains("\"search\":\"coffee\"", TestApp.Server.LastReceived("GetDeals"));
        // Still only 102: the empty second page neither adds to the list nor clears it.
        Shows(page, null, 102);

        Touch.Tap(page.FindByName<ImageButton>("btnClearFilter"));
        Shows(page, null, 101, 102, 301);
    }

    [Fact]
    public void TabsLoadedAgainAfterASubTabWasChosenStillOpenAllDeals()
    {
        _ = TestApp.Shell;
        var mask = Enums.TabTypes.Deals.AllDeals | Enums.TabTypes.Deals.Deals | Enums.TabTypes.Deals.Coupons | Enums.TabTypes.Deals.Clubs;
        var header = new DealHeaderContentVM();
        TestApp.OnMainThread(() =>
        {
            header.LoadTabs(mask);
            header.SelectTab("ALL DEALS");
            header.SelectSubTab("COUPONS");
            // Loading the tabs again must reset the sub-tab, so ALL DEALS opens DEALS, not the
            // COUPONS chosen before.
            header.LoadTabs(mask);
            header.SelectTab("ALL DEALS");
        });
        Assert.Equal(("ALL DEALS", "DEALS"), (header.SelectedTab.DisplayText, header.SelectedSubTab.DisplayText));
    }

    [Fact]
    public async Task DealDetailsShowsTheClubOrTheRedemptionView()
    {
        var page = await OpenRewards();
        var shell = TestApp.Shell;

        foreach (var (tab, ids, view, texts) in new (string, int[], Type, string[])[]
        {
            ("CLUBS", [401, 402], typeof(ClubDetailsContentView), ["Coffee Club", "3", "5"]),
            ("REWARDS", [501, 502, 503], typeof(RedemptionDetailsContentView), ["Free Fountain Drink", "Points needed: 200", $"Your points: {TestApp.Points()}"]),
        })
        {
            Shows(page, tab, ids);
            DealContentView card = null; // the list's card, once the page has made it
            TestApp.Eventually(() => (card = page.GetVisualTreeDescendants().OfType<DealContentView>().FirstOrDefault(c => c.BindingContext is BaseDeal { Id: var i } && i == ids[0])) != null);
            Touch.Tap((View)card.Content);

            var details = Assert.IsType<DealDetails>(shell.CurrentPage);
            // Exactly one view is visible, the club one or the redemption one, never both.
            var shown = Assert.Single(details.GetVisualTreeDescendants().OfType<ContentView>(), v => v.IsVisible);
            Assert.IsType(view, shown);
            var labels = shown.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).ToList();
            Assert.All(texts, text => Assert.Contains(text, labels));

            await TestApp.OnMainThread(() => shell.GoToAsync(".."));
            Assert.Same(page, shell.CurrentPage);
        }
    }
}
