using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Maps;
using Mopups.Services;
using Newtonsoft.Json;
using Universal.Models;
using Universal.Pages;
using Universal.Utilities;
using Universal.ViewModels;
using Xunit;

namespace Universal.Tests;

/// <summary>
/// Tobacco brand offers (issue 12): the manufacturer digital coupons from the age-restricted hub (J35) and the P+
/// personalised offer on Home (J38). Each test starts signed out or as Ben, who is not age verified; Alice is verified in
/// the seed. The brand pages and store choosers of J36/J37 have no caller in the program (README): their tests open them
/// as their callers would.
/// </summary>
public class TobaccoBrandJobsTests : IDisposable
{
    /// <summary>
    /// SignIn compares a card number with CardMemberUser.CardNumber to skip signing in again, and
    /// assertions match these numbers against PatronPointsLoyaltyId and request bodies.
    /// </summary>
    const string AliceCard = "636326033300000011", BenCard = "636326033300000029";
    /// <summary>
    /// Reading TestApp.Shell starts the app on first use and waits for a current page, so every
    /// test instance shares one shell.
    /// </summary>
    readonly AppShell _shell = TestApp.Shell;

    /// <summary>
    /// A member left signed in would make SignIn keep them when the card matches, and the first
    /// test expects the hub tile to see a signed-out shell.
    /// </summary>
    public TobaccoBrandJobsTests()
    {
        if (_shell.SignedIn)
            TestApp.OnMainThread(_shell.OnSignOut);
    }

    /// <summary>
    /// The loop reads the stack count again after each awaited pop; a popup left open would cover
    /// the next test's pages.
    /// </summary>
    public void Dispose()
    {
        if (_shell.SignedIn)
            TestApp.OnMainThread(_shell.OnSignOut);
        while (MopupService.Instance.PopupStack.Count > 0)
            TestApp.OnMainThread(() => MopupService.Instance.PopAsync()).Wait();
    }

    /// <summary>
    /// Routing to //Home works from any page; waiting for IsWorking to clear lets Home finish its
    /// loads before a test reads or taps its tiles.
    /// </summary>
    async Task<Home> OpenHome()
    {
        await TestApp.OnMainThread(() => _shell.GoToAsync("//Home"));
        var home = TestApp.Shows<Home>();
        TestApp.Until(() => !home.HomeVM.IsWorking);
        return home;
    }

    // Home's "Age Restricted Deals" tile.
    async Task<AgeRestrictedAll> OpenHub()
    {
        // Signed in, the tile leads to AgeRestrictedAll; signed out it raises a sign-in popup
        // instead, as the first test checks.
        StandIn.Touch.Tap(TestApp.Find<Grid>(await OpenHome(), g => g.StyleId == "gAgeRestricted"));
        return TestApp.Shows<AgeRestrictedAll>();
    }

    /// <summary>
    /// Each call goes back through Home and the hub, so the hub is opened afresh for whoever is
    /// signed in at that moment.
    /// </summary>
    async Task TapDigitalCoupons() => StandIn.Touch.Tap(TestApp.Find<Button>(await OpenHub(), b => b.Text == "Digital Coupons"));

    /// <summary>
    /// Received lists bodies oldest first; skipping the count taken earlier leaves only this test's
    /// events, each parsed back into the model the app sent.
    /// </summary>
    static List<DigitalDataReportingInfo> DigitalEvents(int from) =>
        TestApp.Server.Received("UpdateDigitalDataReportingInformation").Skip(from).Select(JsonConvert.DeserializeObject<DigitalDataReportingInfo>).ToList();

    static int EventCount => TestApp.Server.Received("UpdateDigitalDataReportingInformation").Count;

    [Fact]
    public async Task DigitalCouponsOpenTheBrandSitesForAVerifiedMember()
    {
        // Counts taken before anything happens, so later checks look only at lines and events
        // produced from here on.
        int events = EventCount, printed = TestApp.Printed.Length;
        StandIn.Touch.Tap(TestApp.Find<Grid>(await OpenHome(), g => g.StyleId == "gAgeRestricted"));
        TestApp.Until(() => TestApp.Printed.Skip(printed).Any(l => l.StartsWith("[popup] UniPopup: Attention | Please sign in"))); // signed out
        TestApp.SignIn(AliceCard, "Sunrise#2024");
        await TapDigitalCoupons();
        var deals = TestApp.Shows<TobaccoManufacturerDeals>();
        // Three impressions, one per brand, show the deals page has loaded its brands; tapping
        // sooner could find no buttons.
        TestApp.Until(() => DigitalEvents(events).Count(e => e.Event == "Impression" && e.EventLocation == "TobaccoManufacturerDeals") == 3); // brands loaded

        StandIn.Touch.Tap(TestApp.Find<ImageButton>(deals, b => b.AutomationId == "marlboro"));
        TestApp.Until(() => TestApp.Printed.Skip(printed).Any(l => l.StartsWith("[launcher]")));
        StandIn.Touch.Tap(TestApp.Find<ImageButton>(deals, b => b.AutomationId == "camel"));
        // The second launcher line is awaited before comparing, so both links are checked in the
        // order the taps opened them.
        TestApp.Until(() => TestApp.Printed.Skip(printed).Count(l => l.StartsWith("[launcher]")) == 2);
        Assert.Equal(["[launcher] https://oda.talrizo.example/rdcapp/index.html?&brand=marlboro&lat=&lon=&color=&loyalty_id=636326033300000011&subscription-key=oda-key-rdc1&access-token=token-rdc1",
                      "[launcher] https://camel.brands.example/?RBDSCode=RB1431&lid=636326033300000011&optIn=Y"],
            TestApp.Printed.Skip(printed).Where(l => l.StartsWith("[launcher]")));
        TestApp.Until(() => DigitalEvents(events).Count(e => e.EventLocation == "TobaccoManufacturerDeals") == 4);
        var sent = DigitalEvents(events).Where(e => e.EventLocation == "TobaccoManufacturerDeals").Select(e => $"{e.Event} {e.BrandName} {e.PatronPointsLoyaltyId}");
        // Order() sorts the strings, so the order in which the events reached the server does not
        // matter.
        Assert.Equal(["Click MARLBORO " + AliceCard, "Impression COPENHAGEN " + AliceCard, "Impression MARLBORO " + AliceCard, "Impression SKOAL " + AliceCard], sent.Order());
    }

    [Fact]
    public async Task DigitalCouponsSendAnUnverifiedMemberToVerifyEvenRightAfterAVerifiedOneSignedOut()
    {
        TestApp.SignIn(BenCard, "Maple#7788");
        await TapDigitalCoupons();
        // DestinationPage records where verification should lead once done.
        Assert.Equal("TobaccoManufacturerDeals", ((AgeVerifyVM)TestApp.Shows<AgeVerifyStageOne>().BindingContext).DestinationPage);

        TestApp.SignIn(AliceCard, "Sunrise#2024");
        await TapDigitalCoupons();
        TestApp.Shows<TobaccoManufacturerDeals>();
        TestApp.Until(() => App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVStatus", out var kept) && kept == "3"); // the hub keeps her status on the phone

        TestApp.SignIn(BenCard, "Maple#7788"); // Alice signs out first; she did not keep her login
        await TapDigitalCoupons();
        TestApp.Shows<AgeVerifyStageOne>();
        int printed = TestApp.Printed.Length;
        // This Additional Deals button is told apart from the other by having no CommandParameter;
        // after the popup, the hub must still be on top.
        StandIn.Touch.Tap(TestApp.Find<Button>(await OpenHub(), b => b.Text == "Additional Deals" && b.CommandParameter == null)); // alcohol
        TestApp.Until(() => TestApp.Printed.Skip(printed).Any(l => l.StartsWith("[popup] UniPopup: AGE VERIFY")));
        Assert.IsType<AgeRestrictedAll>(TestApp.Top);
    }

    // The store chooser's confirmation of this pin's store ("SELECT STORE").
    static Button ConfirmStore(Pin pin)
    {
        // The popup count taken before the info-window click lets the wait spot the new popup,
        // whose CONFIRM button is handed back for the caller to tap.
        int before = MopupService.Instance.PopupStack.Count;
        TestApp.OnMainThread(() => pin.SendInfoWindowClick());
        TestApp.Until(() => MopupService.Instance.PopupStack.Count > before);
        return TestApp.Find<Button>(MopupService.Instance.PopupStack.Last(), b => b.Text == "CONFIRM");
    }

    // A store chooser made and opened (its VM loaded) while its first stores are on their way; listed once they come.
    async Task<T> OpenChooserWhileItsStoresAreOnTheirWay<T>(BaseVM vm, Func<T> make, Func<int> listed) where T : Page
    {
        T chooser = null;
        using var server = new TestApp.SlowServer();
        // The page is built on the main thread from a worker task; a false Wait after 10 s would
        // mean building it blocked on a held call.
        Assert.True(Task.Run(() => TestApp.OnMainThread(() => chooser = make())).Wait(10_000));
        bool loaded = false;
        // Subscribed before the push so the change of IsWorking to false is not missed; |= keeps
        // the flag once it is set.
        vm.PropertyChanged += (_, e) => loaded |= e.PropertyName == nameof(vm.IsWorking) && !vm.IsWorking;
        var opened = TestApp.OnMainThread(() => _shell.Navigation.PushAsync(chooser));
        // Only PingApi is let through, so the push can complete while the other calls still wait
        // at the relay.
        TestApp.Until(() => server.Asked.Contains("PingApi"));
        server.Answer("PingApi");
        await opened;
        TestApp.Until(() => loaded);
        // With no route, Answer releases every held call and lets all later ones straight through,
        // so the stores arrive only after the VM reported itself done.
        server.Answer();
        // The list and the map pins are checked together, since each must reach three stores.
        TestApp.Until(() => listed() == 3 && TestApp.Find<Map>(chooser, _ => true).Pins.Count == 3);
        return chooser;
    }

    [Fact]
    public async Task TalrizoStoreChooserListsTheStoresAndKeepsTheChosenOneWithoutHoldingTheMainThread()
    {
        TestApp.SignIn(AliceCard, "Sunrise#2024");
        await StaticUtilities.UpdateLocalTalrizoEaivStatus(_shell.CardMemberUser, 3); // her status on the phone, as the hub keeps it
        await OpenHome();
        // Clearing the cached locations makes the VM fetch its stores from the server instead of
        // reusing ones an earlier test loaded.
        LoadedData.locationsTalrizo = null;
        var vm = new LocationsTalrizoVM();
        var chooser = await OpenChooserWhileItsStoresAreOnTheirWay(vm, () => new TalrizoSelectLocation(vm, new AgeVerifyVM(), true), () => vm.Locations.Count);
        var map = TestApp.Find<Map>(chooser, _ => true);

        // A search whose stores do not come: the stores loaded are listed again.
        TestApp.OnMainThread(() => TestApp.Find<Entry>(chooser, e => e.Placeholder == "City, State, or Zip").Text = "Dublin");
        // Disposing this relay while GetLocationsTalrizo is held fails that call as a dropped
        // connection; the list must then fall back to the three stores already loaded.
        using (var server = new TestApp.SlowServer())
        {
            StandIn.Touch.Tap(TestApp.Find<ImageButton>(chooser, b => (string)b.CommandParameter == "Dublin"));
            TestApp.Until(() => server.Asked.Contains("GetLocationsTalrizo"));
        }
        // Eventually retries because reading the list while the main thread changes it can throw.
        TestApp.Eventually(() => vm.Locations.Count == 3 && map.Pins.Count == 3);

        // A store without an RDC id, confirmed while the server is slow: kept, and her status saved for its account.
        var store = vm.Locations.First(l => l.StoreId == 1001);
        // Nulling RdcId on the loaded model sets up the store-without-RDC-id case before it is
        // confirmed.
        store.RdcId = null;
        using (var server = new TestApp.SlowServer())
        {
            // Tapped is false when the main thread cannot run the tap within ten seconds, so
            // passing shows the confirm does not block on SelectAccountIDByAccountID.
            Assert.True(TestApp.Tapped(ConfirmStore(map.Pins.Single(p => p.Label == store.Name))));
            TestApp.Until(() => server.Asked.Contains("SelectAccountIDByAccountID"));
            server.Answer();
            TestApp.Shows<AgeRestrictedTalrizo>();
        }
        Assert.True(App.DeviceSpecRepo.TryGetDeviceSpecValue("TalrizoSelectedStoreID", out var storeId) && storeId == "1001");
        // Read after the page changed, so this body comes from this confirm rather than an earlier
        // test.
        var saved = TestApp.Server.LastReceived<TalrizoEAIVCust>("UpdateTalrizoEAIVCustByModel");
        Assert.Equal((5001, 3, 1431), (saved.card_id, saved.eaiv_status, saved.account_id));
    }

    [Fact]
    public async Task TalrizoBrandPageOpensTheBrandsOfferWithoutHoldingTheMainThread()
    {
        TestApp.SignIn(AliceCard, "Sunrise#2024");
        await OpenHome();
        await TestApp.OnMainThread(() => _shell.Navigation.PushAsync(new AgeRestrictedTalrizo(new AgeVerifyVM())));
        var marlboro = TestApp.Find<ImageButton>(TestApp.Shows<AgeRestrictedTalrizo>(), b => b.AutomationId == "marlboro");
        int events = EventCount, printed = TestApp.Printed.Length;
        using (var server = new TestApp.SlowServer())
        {
            // The tap must return within ten seconds while SelectTalrizoRdcById is held, so the
            // handler does not wait for it on the main thread.
            Assert.True(TestApp.Tapped(marlboro));
            TestApp.Until(() => server.Asked.Contains("SelectTalrizoRdcById"));
        } // the keys do not come: no link, the tap counted
        TestApp.Until(() => DigitalEvents(events).Any(e => e.Event == "Clicked Promotion Link"));
        Assert.DoesNotContain(TestApp.Printed.Skip(printed), l => l.StartsWith("[launcher]"));

        // The disposed relay pointed the app back at the server, so this second tap gets its
        // answer and opens the brand's link.
        StandIn.Touch.Tap(marlboro);
        TestApp.Until(() => TestApp.Printed.Skip(printed).Any(l => l.StartsWith("[launcher] https://oda.talrizo.example/") && l.Contains("&brand=marlboro&")));
    }

    [Fact]
    public async Task CyrotorStoreChooserListsTheStoresAndSavesTheChosenOneWithoutHoldingTheMainThread()
    {
        TestApp.SignIn(AliceCard, "Sunrise#2024");
        await OpenHome();
        // Clearing the cache makes the VM fetch its stores from the server for this chooser.
        LoadedData.locationsCYROTOR = null;
        var vm = new LocationsRJRVM();
        var chooser = await OpenChooserWhileItsStoresAreOnTheirWay(vm, () => new CYROTORSelectLocation(vm, new AgeVerifyVM(), true), () => vm.Locations.Count);

        var store = vm.Locations.First(l => l.StoreId == 1001);
        using (var server = new TestApp.SlowServer())
        {
            Assert.True(TestApp.Tapped(ConfirmStore(TestApp.Find<Map>(chooser, _ => true).Pins.Single(p => p.Label == store.Name))));
            TestApp.Until(() => server.Asked.Contains("SelectAccountIDByAccountID"));
            server.Answer();
            // CYROTOROffers on top shows navigation went on once the held account lookup was
            // answered.
            TestApp.Shows<CYROTOROffers>();
        }
        var saved = TestApp.Server.LastReceived<CyrotorAgeVerificationCust>("UpdateCyrotorAgeVerificationCustByModel");
        Assert.Equal((5001, 1, "RB1431", 1431), (saved.card_id, saved.age_verification_status, saved.rbds_code, saved.account_id));
    }

    [Fact]
    public async Task PPlusTileOpensTheServersOfferForAVerifiedMemberAndStaysHiddenFromTheNextUnverifiedOne()
    {
        // Alice signed in, once Home has shown her tile (its P+ impression sent): a sign-out in the middle of Home's P+
        // lookup could let that lookup show the tile after it.
        int events = EventCount;
        TestApp.SignIn(AliceCard, "Sunrise#2024");
        // The tile is found once and kept, so the checks after sign-out read the same Border.
        var tile = TestApp.Find<Border>(await OpenHome(), b => b.StyleId == "bPPlus");
        TestApp.Until(() => tile.IsVisible && DigitalEvents(events).Any(e => e.Event == "Impression" && e.EventLocation == "Home"));
        // Counted again after the impression, so the Click looked for next is the tap's own.
        events = EventCount;
        StandIn.Touch.Tap((Grid)tile.Content);
        var html = ((HtmlWebViewSource)TestApp.Find<Microsoft.Maui.Controls.WebView>(TestApp.Shows<PPlusDetails>(), _ => true).Source).Html;
        Assert.Equal("<div><h3>Your P+ offers</h3><p>Save $1.00 on any Marlboro pack this week.</p></div>", html);
        TestApp.Until(() => DigitalEvents(events).Any(e => e.Event == "Click"));
        // The is-var pattern builds a tuple from the one Click event's fields; Single also fails
        // if the tap sent two clicks.
        Assert.Equal(("Home", "61", "P+", AliceCard), DigitalEvents(events).Single(e => e.Event == "Click") is var c ? (c.EventLocation, c.OfferId, c.OfferTypeDescription, c.PatronPointsLoyaltyId) : default);

        TestApp.OnMainThread(_shell.OnSignOut);
        await OpenHome();
        TestApp.Until(() => !tile.IsVisible); // signed out

        // Ben on the same phone once Alice signed out: no tile, and no offer asked for him.
        int assets = TestApp.Server.Received("GetTalrizoDigitalAssetByCardNumber").Count;
        TestApp.SignIn(BenCard, "Maple#7788");
        var home = await OpenHome();
        Assert.False(TestApp.Find<Border>(home, b => b.StyleId == "bPPlus").IsVisible);
        // Bodies from the count onward show whether any digital-asset lookup carried BenCard.
        Assert.DoesNotContain(TestApp.Server.Received("GetTalrizoDigitalAssetByCardNumber").Skip(assets), body => body.Contains(BenCard));
    }
}
