/*
 * Drives the Locations tab, a store's details, favourite stores, the bell's notification list and
 * a notification's details, dismissing, push messages, the token callback and notification
 * settings through the running app. Tests tap views, then wait on view models, the test server's
 * recorded requests and the lines the app prints. OpenLocations and OpenNotifications bring the
 * shell to a known page first, and Row, StoreRow and Shown poll the visual tree until an item is
 * rendered. Printed sees only the lines written since this instance was created, and Dispose
 * resets the device location, queued dialog answers, popups and navigation for the next test.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;
using Universal.Models;
using Universal.Pages;
using Universal.StandInHost;
using Universal.ViewModels;
using Xunit;

namespace Universal.Tests;

/// <summary>Issue 11, locations and notifications: the Locations tab (list, pins, search), a store's details, favourite
/// stores, the notification list from Home's bell, a notification's details and its actions, dismissing one, a push
/// message, and the notification settings.</summary>
public class LocationAndNotificationJobsTests : IDisposable
{
    const string Alice = "636326033300000011", AlicePassword = "Sunrise#2024", DeviceLocation = "UNIVERSAL_DEVICE_LOCATION";

    /// <summary>
    /// xUnit creates one instance per test, so this count is taken at the start of each test.
    /// </summary>
    readonly int _printedBefore = TestApp.Printed.Length;

    // Each test leaves the device where it was, no dialog answer or popup left, and the shell on its tabs' root pages.
    public void Dispose()
    {
        // Drops the device location a search test set, so later tests do not search around it.
        Environment.SetEnvironmentVariable(DeviceLocation, null);
        StandIn.Dialogs.Clear();
        // Pops one popup at a time on the main thread and blocks until it is gone, until the stack
        // is empty.
        while (MopupService.Instance.PopupStack.Count > 0)
            TestApp.OnMainThread(() => MopupService.Instance.PopAsync()).Wait();
        TestApp.OnMainThread(TestApp.Shell.ClearNavigationStack);
    }

    /// <summary>
    /// Only lines printed after this test began are searched, so earlier tests cannot satisfy a
    /// wait.
    /// </summary>
    bool Printed(string line) => TestApp.Printed.Skip(_printedBefore).Contains(line);

    /// <summary>
    /// The cast reaches the visual-tree search through the interface, so pages, rows and popups can
    /// all be searched the same way.
    /// </summary>
    static IEnumerable<T> All<T>(Element view) => ((IVisualTreeElement)view).GetVisualTreeDescendants().OfType<T>();

    /// <summary>
    /// Matches the image file by prefix; First throws when no such button is rendered yet, so
    /// callers that may run early wrap it in Shown.
    /// </summary>
    static ImageButton ImageButton(Element view, string file) =>
        All<ImageButton>(view).First(b => b.Source is FileImageSource source && source.File.StartsWith(file));

    // The first view found once the list shows it.
    static V Shown<V>(Func<V> find) where V : class
    {
        // found is set inside the predicate, so the value that ended the wait is the one returned.
        V found = null;
        TestApp.Eventually(() => (found = find()) != null);
        return found;
    }

    // A row of a list: the tappable view bound to the item.
    static View Row<T>(Element list, Func<T, bool> item) => Shown(() =>
        All<View>(list).FirstOrDefault(v => v.BindingContext is T bound && item(bound) && v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));

    // A store's row in the list shown, with its heart.
    static View StoreRow(Locations page, int storeId) => Shown(() =>
        All<View>(page).FirstOrDefault(v => v.BindingContext is SyrenoAppLocation location && location.StoreId == storeId && All<ImageButton>(v).Any()));

    // The Locations tab once the stores around the device are listed.
    static async Task<(AppShell, Locations, LocationsVM)> OpenLocations(bool signedIn = true)
    {
        var shell = TestApp.Shell;
        if (signedIn)
            TestApp.SignIn(Alice, AlicePassword);
        else if (shell.SignedIn)
            TestApp.OnMainThread(shell.OnSignOut);
        // Waits for the app's first location load before the tab is opened.
        TestApp.Until(() => Utilities.LoadedData.initialLocations != null);
        // Going Home first means the Locations tab is always entered from the same tab, whatever
        // page the last test left.
        await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));
        await TestApp.OnMainThread(() => shell.GoToAsync("//Locations"));
        var page = TestApp.Shows<Locations>();
        var vm = (LocationsVM)page.BindingContext;
        // Returns only once loading has ended with at least one store listed.
        TestApp.Eventually(() => !vm.IsWorking && vm.Locations?.Count > 0);
        return (shell, page, vm);
    }

    [Fact]
    public async Task LocationsListAndPinTheStoresNearTheDeviceAndSearchByTextOrCurrentLocation()
    {
        var (_, page, vm) = await OpenLocations();
        // Downtown is the first store of the default list.
        Assert.Equal("Downtown", vm.Locations[0].Nickname);
        var map = All<Microsoft.Maui.Controls.Maps.Map>(page).Single();
        // Pins can come after the list, so this wait gets a limit of 15.
        TestApp.Eventually(() => map.Pins.Any(p => p.Label == "Downtown"), 15);
        // Each store pinned has its marker over the map, beside the current-location pin; a tapped pin centres the map on its store.
        TestApp.Eventually(() => map.Pins.Count > 1 && All<Frame>(page).Count(f => f.WidthRequest == 2) == map.Pins.Count);
        // The current-location pin's button must be drawn before it is used below.
        Shown(() => ImageButton(page, "pin"));
        double[] tapped = null; // the pin's latitude and longitude, then the map's centre
        // The marker click and the read of the visible region run in one main-thread call, so the
        // centre read is the one after the click.
        TestApp.OnMainThread(() => { var pin = map.Pins[0]; pin.SendMarkerClick(); tapped = [pin.Location.Latitude, pin.Location.Longitude, map.VisibleRegion.Center.Latitude, map.VisibleRegion.Center.Longitude]; });
        // The pin's latitude and longitude, the first two values, must equal the map's centre, the
        // last two.
        Assert.Equal(tapped[..2], tapped[2..]);

        // The search box's return key: the stores of that city.
        var filter = All<Entry>(page).Single();
        // SendCompleted acts as the return key of the search box.
        TestApp.OnMainThread(() => { filter.Text = "Dublin"; filter.SendCompleted(); });
        TestApp.Eventually(() => !vm.IsWorking && vm.Locations.Select(l => l.City).SequenceEqual(["Dublin"]));
        // The filter search goes to the server with the text as its keyword.
        Assert.Contains("\"keyword\":\"Dublin\"", TestApp.Server.LastReceived("GetLocations"));
        // No store matches: the list shows its empty view, a text.
        TestApp.OnMainThread(() => { filter.Text = "Zzyzx"; filter.SendCompleted(); });
        // The CollectionView is picked by its source and an empty count; its empty view shows the
        // same text for no match as for loading.
        TestApp.Eventually(() => All<Label>(All<CollectionView>(page).Single(c => c.ItemsSource == vm.Locations && vm.Locations.Count == 0))
            .Any(l => l.Text == "Loading Locations..."));

        // The search button with no text: the stores around where the device is now.
        Environment.SetEnvironmentVariable(DeviceLocation, "39.101,-84.512");
        TestApp.OnMainThread(() => filter.Text = "");
        // With the text empty, the search button searches around the location in the environment
        // variable, so Cincinnati comes first.
        StandIn.Touch.Tap(ImageButton(page, "search_active"));
        TestApp.Eventually(() => !vm.IsWorking && vm.Locations.Count > 1 && vm.Locations[0].Nickname == "Cincinnati");

        // LIST, the search button with text: the stores that match it, also once the search by location it starts is done.
        StandIn.Touch.Tap(All<Button>(page).Single(b => b.Text == "LIST"));
        TestApp.OnMainThread(() => filter.Text = "Dublin");
        StandIn.Touch.Tap(ImageButton(page, "search_active"));
        // With text, the button starts both the location search and the filter search; once both
        // have finished, the filter's result must be what remains.
        TestApp.Until(() => !vm.LoadLocationsByCurrentLocationCommand.IsRunning && !vm.LoadLocationsByFilterCommand.IsRunning);
        Assert.Equal(["Dublin"], vm.Locations.Select(l => l.City));

        // MAP pins the stores found; a pin's card shows its store.
        StandIn.Touch.Tap(All<Button>(page).Single(b => b.Text == "MAP"));
        // MAP pins exactly the stores of the last result.
        TestApp.Eventually(() => map.Pins.Select(p => p.Label).SequenceEqual(["Dublin"]));
        TestApp.OnMainThread(() => map.Pins[0].SendMarkerClick());
        var card = All<Pages.ContentViews.LocationDetailsContentView>(page).Single();
        // The pin's card shows that store's name and hours.
        TestApp.Eventually(() => card.IsVisible && All<Label>(card).Any(l => l.Text == "Sample Rewards #1004 Dublin") && All<Label>(card).Any(l => l.Text == "Mon-Sun 5am-12am"));

        // The current-location pin turns the search to the favourites, of the page's own lists; LIST turns it back.
        StandIn.Touch.Tap(Shown(() => ImageButton(page, "pin")));
        TestApp.OnMainThread(() => { filter.Text = "Worthington"; filter.SendCompleted(); });
        TestApp.Until(() => !vm.LoadLocationsByFilterCommand.IsRunning);
        // The favourites search runs on the page's own lists, so no GetLocations request carries
        // the text.
        Assert.DoesNotContain(TestApp.Server.Received("GetLocations"), r => r.Contains("Worthington"));
        // LIST turns the search back to the server before the test ends.
        StandIn.Touch.Tap(All<Button>(page).Single(b => b.Text == "LIST"));
    }

    [Fact]
    public async Task StoreDetailsShowHoursAndAmenitiesThenCallAndGiveDirections()
    {
        var (_, page, _) = await OpenLocations();
        StandIn.Touch.Tap(Row<SyrenoAppLocation>(page, l => l.StoreId == 1001));
        var details = TestApp.Shows<LocationDetails>();
        // The details view model lives on the content view inside the page, not in the page's
        // BindingContext.
        var vm = details.FindByName<Pages.ContentViews.LocationDetailsContentView>("cvLocationDetails").LocationDetailsVM;
        // NoAmenities is only set after the groups are ordered.
        TestApp.Eventually(() => vm.NoAmenities != null); // set once the groups are ordered

        // The groups in the configured order, each with its names as the store lists them.
        Assert.Equal("Store Hours", vm.AvailableAmenities[0].AmenityType);
        TestApp.Eventually(() => All<Label>(details).Any(l => l.Text == "Mon-Fri 5am-11pm") && All<Label>(details).Any(l => l.Text == "Deli"));
        // Each group's sort name, as listed in view-model order.
        var groups = vm.AvailableAmenities.Select(a => a.SortOrderName).ToList();
        Assert.Equal(6, groups.Count);
        // OrderBy is stable, so getting the same list back proves the groups already follow the
        // configured order.
        Assert.Equal(groups.OrderBy(Order), groups);

        // The phone button shows the store's phone as its text, so it is found by that value.
        StandIn.Touch.Tap(All<Button>(details).Single(b => b.Text == vm.StoreDetail.Phone1));
        StandIn.Touch.Tap(ImageButton(details, "getdirections"));
        // The dialer and the map are only seen through the lines the app prints; both must appear.
        TestApp.Until(() => Printed($"[phone dialer] {vm.StoreDetail.Phone1}") && TestApp.Printed.Skip(_printedBefore).Any(l => l.StartsWith("[map] Sample Rewards #1001 Downtown at 39.9625,-83.0007")));
        Assert.Contains("555", vm.StoreDetail.Phone1);
    }

    /// <summary>
    /// Splits the lowercased configuration on bars and returns sortName's position, or int.MaxValue
    /// so unlisted names sort last; with "hours|deli|fuel", "deli" gives 1 and "car wash" gives
    /// int.MaxValue. sortName itself is not lowercased, so a name with capitals counts as unlisted.
    /// </summary>
    static int Order(string sortName) => Utilities.LoadedData.AmenitiesSortOrder.ToLower().Split('|').ToList().IndexOf(sortName) is var i and >= 0 ? i : int.MaxValue;

    [Fact]
    public async Task HeartOfAStoreMakesItAFavouriteOnTheServerAndTheDeviceThenUnmakesIt()
    {
        var (shell, page, vm) = await OpenLocations();
        // A favourite counts only when it is at once in the shell's wallet, the device repository
        // and the view model's favourites.
        bool Favourite() => shell.WalletLocations.Any(l => l.StoreId == 1002) && App.WalletRepository.GetLocations().Any(l => l.StoreId == 1002)
            && vm.FavoriteLocations.Any(l => l.StoreId == 1002);
        Assert.False(Favourite());

        var row = StoreRow(page, 1002);
        // The heart is found by file prefix, whichever state it is drawn in.
        StandIn.Touch.Tap(ImageButton(row, "favorite_"));
        // Waits for the three lists and for an InsertWalletStore request carrying the store id.
        TestApp.Until(() => Favourite() && TestApp.Server.LastReceived("InsertWalletStore") is { } sent && sent.Contains("\"storeId\":1002"));
        Assert.True(vm.Locations.Single(l => l.StoreId == 1002).IsFavorite);

        // A second tap on the same row undoes it: DeleteWalletStore with the same id, and all
        // three lists drop the store.
        StandIn.Touch.Tap(ImageButton(row, "favorite_"));
        TestApp.Until(() => !Favourite() && TestApp.Server.LastReceived("DeleteWalletStore") is { } sent && sent.Contains("\"storeId\":1002"));
        Assert.False(vm.Locations.Single(l => l.StoreId == 1002).IsFavorite);
    }

    [Fact]
    public async Task GuestsHeartAsksToSignInAndSavesNothing()
    {
        var (_, page, _) = await OpenLocations(signedIn: false);
        var inserts = TestApp.Server.Received("InsertWalletStore").Count;
        var row = StoreRow(page, 1002);
        StandIn.Touch.Tap(ImageButton(row, "favorite_"));
        // A guest's tap opens a popup asking to sign in.
        TestApp.Until(() => MopupService.Instance.PopupStack.Count > 0);
        // The insert count taken before the tap must be unchanged.
        Assert.Equal(inserts, TestApp.Server.Received("InsertWalletStore").Count);
    }

    // Home's bell, tapped: the notifications of the device and its member, as the server sent them.
    static Notifications OpenNotifications(AppShell shell)
    {
        // Checked before any navigation, so the list is never opened before the sign-in's fetch.
        if (shell.SignedIn) // the bell's list is what Home's sign-in fetched: opened once it is there, as a user who sees the badge
            TestApp.Until(() => shell.Notifications?.Count > 0);
        TestApp.OnMainThread(() => shell.GoToAsync("//Home")).Wait();
        var home = TestApp.Shows<Home>();
        // The bell is the only image with a gesture recognizer in Home's title view.
        var bell = All<Image>((Element)Shell.GetTitleView(home)).Single(i => i.GestureRecognizers.Count > 0);
        StandIn.Touch.Tap(bell);
        var page = TestApp.Shows<Notifications>();
        // Returns once loading has ended with a list, possibly empty, in place.
        TestApp.Eventually(() => !page.NotificationsVM.IsWorking && page.NotificationsVM.Notifications != null);
        return page;
    }

    static List<string> Titles(Notifications page) => page.NotificationsVM.Notifications.Select(n => n.Title).ToList();

    [Fact]
    public void BellListsTheMembersNotificationsNewestFirstAndAGuestIsAskedToSignIn()
    {
        var shell = TestApp.SignIn(Alice, AlicePassword);
        var page = OpenNotifications(shell);
        var titles = Titles(page);
        // Only the three known titles are kept, so other notifications cannot change the order
        // compared.
        Assert.Equal(["New P+ offers", "A coupon just for you", "Energy drinks: 2 for $4"], titles.Where(t => t is "New P+ offers" or "A coupon just for you" or "Energy drinks: 2 for $4"));
        Assert.NotEmpty(TestApp.Server.Received("GetNotifications"));

        TestApp.OnMainThread(shell.OnSignOut);
        page = OpenNotifications(shell);
        // After sign-out the guest gets the sign-in message in the empty view.
        Assert.Equal("No active notifications. Please sign in to view.", page.FindByName<Label>("lEmptyViewMessage").Text);
    }

    // Taps the notification's row in the list: it is marked read and its details open with the deal loaded.
    NotificationDetails Read(AppShell shell, int id)
    {
        var list = OpenNotifications(shell);
        // The row is the tappable view bound to the notification with this id.
        StandIn.Touch.Tap(Row<Notification>(list, n => n.NotificationId == id));
        var details = TestApp.Shows<NotificationDetails>();
        // The details must show this notification before the read mark is checked.
        TestApp.Eventually(() => details.NotificationDetailsVM.Notification?.NotificationId == id);
        // Being read shows in the device repository as Active set to false.
        TestApp.Until(() => App.NotificationRepository.GetNotifications().Single(n => n.NotificationId == id).Active == false);
        return details;
    }

    [Fact]
    public void ReadNotificationOpensItsDealOrUsesItsCoupon()
    {
        var shell = TestApp.SignIn(Alice, AlicePassword);
        var deal = Read(shell, 9002);
        var dealButton = deal.FindByName<Button>("btnNotificationDeal");
        // The deal button shows once the notification's deal, id 101, has loaded.
        TestApp.Eventually(() => dealButton.IsVisible && deal.NotificationDetailsVM.NotificationDeal?.Id == 101);
        StandIn.Touch.Tap(dealButton);
        // The deal button opens that deal's details on top.
        TestApp.Until(() => TestApp.Top is DealDetails { Deal.Id: 101 });

        var coupon = Read(shell, 9003);
        var couponButton = coupon.FindByName<Button>("btnNotificationCoupon");
        TestApp.Eventually(() => couponButton.IsVisible);
        StandIn.Touch.Tap(couponButton);
        TestApp.Until(() => MopupService.Instance.PopupStack.Count > 0);
        // The last popup on the stack is the coupon's; its button uses the coupon.
        StandIn.Touch.Tap(All<Button>(MopupService.Instance.PopupStack[^1]).Single(b => b.Text == "USE COUPON"));
        // The use request must carry the deal id, and then that deal's details open.
        TestApp.Until(() => TestApp.Server.LastReceived("ProprietaryUseCoupon") is { } used && used.Contains("201")
            && TestApp.Top is DealDetails { Deal.Id: 201 });
    }

    [Fact]
    public void CouponUseThatFailsDoesNotEndTheApp()
    {
        TestApp.SignIn(Alice, AlicePassword);
        // Built directly, so UseCoupon runs with no deal.
        var vm = new NotificationDetailsVM(); // its deal not loaded
        TestApp.OnMainThread(vm.UseCoupon);
        TestApp.OnMainThread(() => { }); // what the main thread was handed meanwhile has run
        // A crash would show as a printed "[crash]" line.
        Assert.DoesNotContain(TestApp.Printed.Skip(_printedBefore), l => l.StartsWith("[crash]"));
    }

    [Fact]
    public void PPlusNotificationOpensTheMembersPPlusOffer()
    {
        var shell = TestApp.SignIn(Alice, AlicePassword);
        var details = Read(shell, 9004);
        var pPlus = details.FindByName<Button>("btnPPlusCoupon");
        // The button shows once the member's offer has loaded.
        TestApp.Eventually(() => pPlus.IsVisible && details.NotificationDetailsVM.PPlus != null);
        StandIn.Touch.Tap(pPlus);
        // Either page counts as the offer opened.
        TestApp.Until(() => TestApp.Top is PPlusDetails or TobaccoOffers);
        // The tap is also reported to the server with the details screen named.
        Assert.Contains(TestApp.Server.Received("UpdateDigitalDataReportingInformation"), e => e.Contains("NotificationDetails"));
    }

    [Fact]
    public void TrashDismissesANotificationOnlyOnceConfirmed()
    {
        var shell = TestApp.SignIn(Alice, AlicePassword);
        var page = OpenNotifications(shell);
        Button Trash() => Shown(() => All<Button>(page).FirstOrDefault(b => b.BindingContext is Notification { NotificationId: 9001 }));

        // The queued false answers the confirmation No, so the notification stays.
        StandIn.Dialogs.Enqueue(false);
        StandIn.Touch.Tap(Trash());
        TestApp.Until(() => Printed("[alert] Delete Notification: Are you sure? [Yes|No] -> No"));
        Assert.Contains("Welcome to Sample Rewards", Titles(page));

        // Answered Yes, the notification leaves the list, the device repository and a freshly
        // opened list.
        StandIn.Dialogs.Enqueue(true);
        StandIn.Touch.Tap(Trash());
        TestApp.Eventually(() => !Titles(page).Contains("Welcome to Sample Rewards"));
        Assert.DoesNotContain(App.NotificationRepository.GetNotifications(), n => n.NotificationId == 9001);
        Assert.DoesNotContain("Welcome to Sample Rewards", Titles(OpenNotifications(shell)));
    }

    [Fact]
    public void PushMessageIsShownAndItsTapOpensTheNotificationList()
    {
        var shell = TestApp.SignIn(Alice, AlicePassword);
        // A push marked messageOnly is not shown as a notification.
        Host.Push(new Dictionary<string, string> { ["title"] = "Quiet", ["body"] = "not shown", ["message"] = "not shown", ["messageOnly"] = "Y" });
        Host.Push(new Dictionary<string, string> { ["title"] = "A coupon just for you", ["body"] = "50 cents off", ["message"] = "50 cents off any fountain drink." });
        // The shown push is printed with its title and body.
        TestApp.Until(() => Printed("[notification] A coupon just for you: 50 cents off"));
        Assert.False(Printed("[notification] Quiet: not shown"));

        TestApp.Started.Tap(); // the host's "tap": the notification's intent goes to MainActivity
        var page = TestApp.Shows<Notifications>();
        TestApp.Eventually(() => Titles(page).Contains("A coupon just for you"));
    }

    [Fact]
    public void NotificationTapThatStartsTheActivityOpensTheNotificationListWithTheTokenStored()
    {
        TestApp.SignIn(Alice, AlicePassword);
        // A token is already stored before the activity starts.
        App.DeviceSpecRepo.UpSertDeviceSpec("fcm_token", "stand-in-fcm-token");
        // StartActivity delivers an intent with FromNotification set and reports whether the given
        // check then holds.
        Assert.True(TestApp.StartActivity(new Android.Content.Intent().PutExtra("FromNotification", true), () => TestApp.Shows<Notifications>()));
    }

    [Fact]
    public void TokenFirebaseGivesIsStoredAndSentWithTheDeviceId()
    {
        // Startup is completed before the stored device id is read.
        TestApp.StartDone();
        App.DeviceSpecRepo.TryGetDeviceSpecValue("device_id", out var deviceId);
        var api = Universal.WebClients.SharedClient._secureWebApiUrl;
        // Keeps the UpdateDeviceInfo sent by this callback apart from any other.
        using var other = StandInServer.Server.Start(); // knows no device: it adds no install message for this one
        try
        {
            Universal.WebClients.SharedClient._secureWebApiUrl = other.BaseUrl;
            // The callback gets the new token on the main thread, as the platform delivers it.
            TestApp.OnMainThread(() => TestApp.Started.Activity.OnSuccess(new Java.Lang.String("a-new-fcm-token")));
            // Waits for the device update to reach the second server.
            TestApp.Until(() => other.LastReceived("UpdateDeviceInfo") != null);
        }
        finally
        {
            // Restored in finally, so later tests reach the shared server even if the wait fails.
            Universal.WebClients.SharedClient._secureWebApiUrl = api;
        }
        var sent = Newtonsoft.Json.Linq.JObject.Parse(other.LastReceived("UpdateDeviceInfo"));
        // The body carries the new token with the device id stored at startup.
        Assert.Equal(("a-new-fcm-token", deviceId), ((string)sent["token"], (string)sent["deviceId"]));
        // The token also replaces the one stored on the device.
        Assert.Equal("a-new-fcm-token", App.DeviceSpecRepo.ReadDeviceSpecByKeyName("fcm_token").KeyValue);
    }

    [Fact]
    public void NotificationSettingsOpenTheAppsSettings()
    {
        var shell = TestApp.SignIn(Alice, AlicePassword);
        TestApp.OnMainThread(() => shell.GoToAsync("Profile")).Wait();
        var profile = TestApp.Shows<Profile>();
        // Notification Settings is a label in the profile, tapped by its text.
        StandIn.Touch.Tap(All<Label>(profile).Single(l => l.Text == "Notification Settings"));
        var settings = TestApp.Shows<NotificationSettings>();
        StandIn.Touch.Tap(settings.FindByName<Button>("btnSettings"));
        // Opening the app's settings shows up only as a printed line.
        TestApp.Until(() => TestApp.Printed.Skip(_printedBefore).Any(l => l.StartsWith("[app settings]")));
    }
}
