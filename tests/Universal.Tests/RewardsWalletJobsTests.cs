/*
 * Runs the app's pages end to end against the test server by taps and navigation: the home feed,
 * the Rewards tab's lists, each kind of deal detail, the wallet heart, coupon use, the rebate
 * link, instant redemptions, club progress and the wallet page. Every test signs in through
 * SignIn, which keeps a session already open for the same card, so the shell, the server's wallet,
 * points and coupon uses carry over from one test to the next. Settle runs around each sign-in,
 * sign-out and Back, so that background loads finish before the next step. Printed catches the
 * console lines that alerts and browser opens write, for the tests to check.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Mopups.Services;
using Plugin.Maui.ScreenBrightness;
using Universal.Enums;
using Universal.Events;
using Universal.Models;
using Universal.Pages;
using Universal.Pages.ContentViews;
using Universal.Pages.Popups;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;
using Xunit;
using ZXing.Net.Maui.Controls;

namespace Universal.Tests;

/// <summary>Issue 10, rewards and wallet: the home feed, the Rewards tab, deal details, the wallet, coupons, rebates,
/// redemptions, clubs and the loyalty card, through the pages and the user's taps.</summary>
public class RewardsWalletJobsTests
{
    /// <summary>
    /// Card numbers of the two members; the second one's REDEEM on reward 501 is expected to stay
    /// disabled for lack of points.
    /// </summary>
    const string Alice = "636326033300000011", Ben = "636326033300000029";

    /// <summary>
    /// Settle waits only on these server methods; a request to any method not listed here is not
    /// counted.
    /// </summary>
    static readonly string[] Loads = ["GetCurrentPoints", "GetNotifications", "GetTopDeals", "GetHomePromotions", "GetDeals", "GetCoupons",
        "GetForMeDeals", "GetClubs", "GetRedemptions", "GetWalletDeals", "GetRewardCardBase64", "GetTalrizoDigitalAssetByCardNumber", "GetVisitTrackerInfo"];

    // The stand-ins have no UI thread: the app's async handlers go on in the background. Waits until the app has asked
    // the server nothing new for a moment, so that a sign-in or sign-out does not land in the middle of a page's loads.
    static void Settle()
    {
        // Total requests received so far across every method in Loads.
        int Count() => Loads.Sum(m => TestApp.Server.Received(m).Count);
        // Starts at -1, which no count can equal, so the first pass always records the count and
        // pauses instead of returning at once.
        int last = -1;
        TestApp.Until(() =>
        {
            int now = Count();
            // Returns only when the count is unchanged since the previous pass, 300 ms earlier;
            // e.g. reads of 4, 7, 7 pause twice and return on the third read.
            if (now == last)
                return true;
            last = now;
            Thread.Sleep(300);
            return false;
        });
    }

    // Signs the member in as the sign-in page does (SignInVM), unless they are already; waits for the app's sign-in message.
    static async Task<AppShell> SignIn(string card, string password)
    {
        var shell = TestApp.Shell;
        // Already signed in with this card: the session is reused and nothing is sent, so tests
        // that follow one another stay signed in.
        if (shell.SignedIn && shell.CardMemberUser?.CardNumber == card)
            return shell;
        // Lets the current member's loads finish before signing out, so that none of their replies
        // arrive once the next member is signed in.
        Settle();
        if (shell.SignedIn)
            TestApp.OnMainThread(shell.OnSignOut);
        var done = false;
        // A fresh object as the recipient, so that the Unregister below removes only this handler;
        // the local stays referenced until the finally block, so the messenger's weak reference
        // cannot lose it first.
        var recipient = new object();
        // Registered before authenticating, so that a message sent during CompleteSignIn is not
        // missed.
        WeakReferenceMessenger.Default.Register<SignInMessage>(recipient, (_, _) => done = true);
        try
        {
            var vm = new SignInVM { UserNameInput = card, PasswordInput = password };
            // AuthenticateUser must succeed before CompleteSignIn runs; both are run on the main
            // thread, as the sign-in page runs them.
            Assert.True(await MainThread.InvokeOnMainThreadAsync(vm.AuthenticateUser));
            Assert.True(await MainThread.InvokeOnMainThreadAsync(vm.CompleteSignIn));
            TestApp.Until(() => done);
            // Waits out the loads that the sign-in message starts on the pages.
            Settle();
        }
        finally
        {
            // In finally, so a failed assertion does not leave the handler registered for later
            // tests.
            WeakReferenceMessenger.Default.Unregister<SignInMessage>(recipient);
        }
        return shell;
    }

    static Task<AppShell> SignInAlice() => SignIn(Alice, "Sunrise#2024");

    // Shows the tab as its tab button does; one already shown is left first, so that it is navigated to again.
    static async Task<T> Tab<T>(AppShell shell, string route) where T : Page
    {
        // If the tab is already shown, the shell first goes to another one: Wallet when Home is
        // asked for, Home otherwise, so Tab<Wallet> from the wallet goes through Home and back.
        if (shell.CurrentPage is T)
            await TestApp.OnMainThread(() => shell.GoToAsync(route == "Home" ? "//Wallet" : "//Home"));
        await TestApp.OnMainThread(() => shell.GoToAsync("//" + route));
        return Assert.IsType<T>(shell.CurrentPage);
    }

    static IEnumerable<T> All<T>(IVisualTreeElement view) => view.GetVisualTreeDescendants().OfType<T>();

    /// <summary>
    /// Single throws if no visible button, or more than one, carries the text, so a duplicate label
    /// fails the test here.
    /// </summary>
    static Button ButtonOf(IVisualTreeElement view, string text) => All<Button>(view).Single(b => b.Text == text && b.IsVisible);

    // BaseVM's own mark that the page's data is loaded (for the member signed in now).
    static bool Loaded(BaseVM vm) => (bool)typeof(BaseVM).GetProperty("_isLoaded", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(vm);

    // The Rewards tab with its lists loaded.
    static async Task<Deals> Rewards(AppShell shell)
    {
        var page = await Tab<Deals>(shell, "Deals");
        // Waits for the loaded mark, no load running, a selected tab and a non-empty list, so
        // callers can tap tabs at once.
        TestApp.Until(() => Loaded(page.DealsVM) && !page.DealsVM.IsWorking && page.DealsVM.CurrentTab.HasValue && page.DealsVM.CurrentItems.Count > 0);
        return page;
    }

    // Taps the tab's button (main or sub tab) and waits for the list it shows.
    static void ChooseTab(Deals page, string tab, Func<BaseDeal, bool> shown)
    {
        // The tap is made only once the page is idle, since the page ignores a tap while it is
        // loading.
        TestApp.Until(() => !page.DealsVM.IsWorking);
        StandIn.Touch.Tap(ButtonOf(page, tab));
        // Done when the list is non-empty, every item passes the caller's test, and no load is
        // running.
        TestApp.Until(() => page.DealsVM.CurrentItems.Count > 0 && page.DealsVM.CurrentItems.All(shown) && !page.DealsVM.IsWorking);
    }

    // Taps the card of the deal in the Rewards list: DealDetails is pushed.
    static DealDetails OpenFromRewards(AppShell shell, Deals page, int id)
    {
        DealContentView card = null;
        // The card is polled for because the list builds its cards after the items are set.
        TestApp.Until(() => (card = All<DealContentView>(page).FirstOrDefault(c => c.BindingContext is BaseDeal d && d.Id == id)) != null);
        // The tap goes to the first element inside the card that has a TapGestureRecognizer, which
        // is the one that opens the details.
        StandIn.Touch.Tap(card.GetVisualTreeDescendants().OfType<View>().First(v => v.GestureRecognizers.OfType<TapGestureRecognizer>().Any()));
        // Waits until the pushed DealDetails is the one for this id, not merely any details page.
        TestApp.Until(() => shell.CurrentPage is DealDetails details && details.Deal.Id == id);
        return (DealDetails)shell.CurrentPage;
    }

    static async Task Back(AppShell shell)
    {
        await TestApp.OnMainThread(() => shell.Navigation.PopAsync());
        // Waits for the loads that the page below starts when it shows again.
        Settle();
    }

    static void SignOut(AppShell shell)
    {
        Settle();
        // Settled before and after, so no load of the signed-in member overlaps the sign-out.
        TestApp.OnMainThread(shell.OnSignOut);
        Settle();
    }

    // What the stand-ins print while it is in use ([browser] ..., [alert] ...), still printed to the console.
    sealed class Printed : StringWriter
    {
        /// <summary>
        /// The console writer at construction time, restored by Dispose; each Printed must be
        /// disposed, or later output keeps coming here.
        /// </summary>
        readonly TextWriter _console = Console.Out;
        public Printed() => Console.SetOut(this);
        /// <summary>
        /// Each line goes to the real console and into the buffer; the lock keeps background
        /// writers from mixing with Has.
        /// </summary>
        public override void WriteLine(string value) { _console.WriteLine(value); lock (this) base.WriteLine(value); }
        /// <summary>
        /// Matches on the start of a line, so "[alert] Use Coupon?" also matches a longer alert
        /// line.
        /// </summary>
        public bool Has(string start) { lock (this) return ToString().Split('\n').Any(l => l.StartsWith(start)); }
        protected override void Dispose(bool disposing) { Console.SetOut(_console); base.Dispose(disposing); }
    }

    /// <summary>
    /// Asks the server itself, through SharedClient, for the wallet's promotion ids, so the check
    /// does not rely on the app's own copy.
    /// </summary>
    static async Task<List<int>> ServerWallet() =>
        (await SharedClient.GetWalletDeals(5001, StaticUtilities.StaticAccountIdInt)).Select(d => d.PromotionId).ToList();

    [Fact]
    public async Task HomeShowsTheMembersGreetingPointsTopDealsAndPromotions()
    {
        var shell = await SignInAlice();
        var home = await Tab<Home>(shell, "Home");
        // Waits for both deal lists and the points display before the labels are read.
        TestApp.Until(() => home.HomeVM.MyTopDeals.Count > 0 && home.HomeVM.DealsForMe.Count > 0 && home.HomeVM.DisplayPoints);

        var labels = All<Label>(home).Where(l => l.IsVisible).Select(l => l.Text).ToList();
        Assert.Contains("Hi, Alice!", labels);
        // Points formatted with n0 in the current culture; e.g. "12345" becomes "12,345 Points"
        // under a culture that groups with commas.
        Assert.Contains($"{int.Parse(shell.CardMemberUser.CurrentPoints):n0} Points", labels);
        Assert.Contains(home.HomeVM.MyTopDeals, d => d.Id == 101 && d.IsFavorite);
        Assert.Contains(home.HomeVM.MyTopDeals, d => d.Id == 301 && d is Rebate);
        Assert.Contains(home.HomeVM.DealsForMe, d => d.Id == 102 && !d.IsFavorite);
        Assert.True(home.HomeVM.HasNotifications);
        Assert.False(home.HomeVM.UseAltHomeLogo); // the server has no other logo for her

        SignOut(shell);
        // After sign-out the points are hidden, the greeting falls back to "Hello", the
        // notification mark is cleared and no top deal stays a favourite.
        TestApp.Until(() => !home.HomeVM.DisplayPoints);
        Assert.Contains("Hello", All<Label>(home).Select(l => l.Text));
        Assert.False(home.HomeVM.HasNotifications);
        Assert.All(home.HomeVM.MyTopDeals, d => Assert.False(d.IsFavorite));
    }

    [Fact]
    public async Task RewardsTabSwitchesTabsSearchesLoadsMoreAndRefreshes()
    {
        var shell = await SignInAlice();
        var page = await Rewards(shell);
        ChooseTab(page, "CLUBS", d => d is CardClub);
        // Order sorts the ids, so only the set of clubs is checked here, not their order.
        Assert.Equal([401, 402], page.DealsVM.CurrentItems.Select(d => d.Id).Order());
        ChooseTab(page, "REWARDS", d => d is Redemption);
        Assert.Contains(page.DealsVM.CurrentItems, d => d.Id == 501);
        ChooseTab(page, "ALL DEALS", d => d.DealType is DealTypes.PromoDeal or DealTypes.RebateDeal);
        ChooseTab(page, "COUPONS", d => d is Coupon);
        ChooseTab(page, "DEALS", d => d.DealType is DealTypes.PromoDeal or DealTypes.RebateDeal);

        var entry = All<Entry>(page).Single();
        TestApp.OnMainThread(() => entry.Text = "coffee");
        // Completing the entry runs the search, as the keyboard's return key would.
        entry.SendCompleted();
        // Every title left must contain "Coffee" in any case, and the request sent must carry the
        // search text.
        TestApp.Until(() => page.DealsVM.CurrentItems.Count > 0 && page.DealsVM.CurrentItems.All(d => d.Title.Contains("Coffee", StringComparison.OrdinalIgnoreCase)));
        Assert.Contains("coffee", TestApp.Server.LastReceived("GetDeals"));

        // The count before the threshold event, so the next GetDeals request can be told apart.
        var requests = TestApp.Server.Received("GetDeals").Count;
        CollectionView list = null; // bound on the main thread once the list is set
        // Polled because the CollectionView gets its ItemsSource on the main thread once the list
        // is set.
        TestApp.Eventually(() => (list = All<CollectionView>(page).SingleOrDefault(c => c.ItemsSource == page.DealsVM.CurrentItems)) != null);
        list.SendRemainingItemsThresholdReached();
        TestApp.Until(() => TestApp.Server.Received("GetDeals").Count > requests);
        // Only checks that the new request's text contains a 2, as the page number would.
        Assert.Contains("2", TestApp.Server.LastReceived("GetDeals"));

        TestApp.OnMainThread(() => entry.Text = "");
        // With the search cleared, the pull-to-refresh command reloads the list unfiltered, so 101
        // and 301 come back.
        TestApp.OnMainThread(() => All<RefreshView>(page).Single().Command.Execute(null));
        TestApp.Until(() => page.DealsVM.CurrentItems.Any(d => d.Id == 101));
        Assert.Contains(page.DealsVM.CurrentItems, d => d.Id == 301);
    }

    [Fact]
    public async Task DealDetailsShowEachKindWithItsBarcodeAndBrightenTheScreenOnlyWhileShown()
    {
        var shell = await SignInAlice();
        var page = await Rewards(shell);
        ChooseTab(page, "DEALS", d => d.DealType is DealTypes.PromoDeal or DealTypes.RebateDeal);
        const float brightness = 0.4f; // the user's own setting
        // Details that need full brightness must set it to 1 while shown and put this value back
        // on Back.
        ScreenBrightness.Default.Brightness = brightness;

        var deal = OpenFromRewards(shell, page, 102);
        Assert.Equal("Deal Details", All<Label>(deal).First(l => l.Text == "Deal Details").Text);
        Assert.True(All<DealDetailsContentView>(deal).Single().IsVisible);
        Assert.Equal(brightness, ScreenBrightness.Default.Brightness); // a plain deal is no coupon: no full brightness
        await Back(shell);

        ChooseTab(page, "COUPONS", d => d is Coupon);
        var coupon = OpenFromRewards(shell, page, 202);
        Assert.True(All<CouponDetailsContentView>(coupon).Single().IsVisible);
        Assert.Equal(1f, ScreenBrightness.Default.Brightness);
        await Back(shell);
        Assert.Equal(brightness, ScreenBrightness.Default.Brightness);

        ChooseTab(page, "DEALS", d => d.DealType is DealTypes.PromoDeal or DealTypes.RebateDeal);
        var rebate = OpenFromRewards(shell, page, 301);
        Assert.Contains(All<Label>(rebate), l => l.Text == "External Offer");
        await Back(shell);

        ChooseTab(page, "CLUBS", d => d is CardClub);
        var club = OpenFromRewards(shell, page, 401);
        Assert.True(All<ClubDetailsContentView>(club).Single().IsVisible);
        await Back(shell);

        ChooseTab(page, "REWARDS", d => d is Redemption);
        var redemption = OpenFromRewards(shell, page, 503);
        var view = All<RedemptionDetailsContentView>(redemption).Single();
        // The redemption's barcode view must carry exactly this value.
        Assert.Equal("052345678925", All<BarcodeGeneratorView>(view).Single().Value);
        Assert.Equal(1f, ScreenBrightness.Default.Brightness);
        await Back(shell);
        Assert.Equal(brightness, ScreenBrightness.Default.Brightness);
    }

    [Fact]
    public async Task HeartSavesADealToTheWalletAndRemovesItOnTheServerToo()
    {
        var shell = await SignInAlice();
        var page = await Rewards(shell);
        ChooseTab(page, "DEALS", d => d.DealType is DealTypes.PromoDeal or DealTypes.RebateDeal);
        var card = All<DealContentView>(page).First(c => c.BindingContext is BaseDeal { Id: 102 });
        // The card's only visible image button is its heart.
        var heart = All<ImageButton>(card).Single(b => b.IsVisible);

        StandIn.Touch.Tap(heart);
        // Waits for the insert request naming 102; the app's wallet, the card's favourite mark and
        // the server's wallet must then all agree.
        TestApp.Until(() => TestApp.Server.LastReceived("InsertWalletPromotion")?.Contains("102") == true);
        Assert.Contains(shell.WalletDeals, d => d.Id == 102);
        Assert.True(((BaseDeal)card.BindingContext).IsFavorite);
        Assert.Contains(102, await ServerWallet());

        StandIn.Touch.Tap(heart);
        // A second tap deletes: the same three places must now all lack 102.
        TestApp.Until(() => TestApp.Server.LastReceived("DeleteWalletPromotion")?.Contains("102") == true);
        Assert.DoesNotContain(shell.WalletDeals, d => d.Id == 102);
        Assert.False(((BaseDeal)card.BindingContext).IsFavorite);
        Assert.DoesNotContain(102, await ServerWallet());

        SignOut(shell); // signed out: the heart asks to sign in and saves nothing
        page = await Rewards(shell);
        ChooseTab(page, "DEALS", d => d.DealType is DealTypes.PromoDeal or DealTypes.RebateDeal);
        // Counted before the tap, so the check after closing the popup shows that no insert was
        // sent while signed out.
        var inserts = TestApp.Server.Received("InsertWalletPromotion").Count;
        StandIn.Touch.Tap(All<ImageButton>(All<DealContentView>(page).First(c => c.BindingContext is BaseDeal { Id: 102 })).Single(b => b.IsVisible));
        // The sign-in popup must be on top of Mopups' stack; it is popped so that later tests
        // start with no popup open.
        Assert.IsType<UniPopup>(MopupService.Instance.PopupStack.Last());
        await TestApp.OnMainThread(() => MopupService.Instance.PopAsync());
        Assert.Equal(inserts, TestApp.Server.Received("InsertWalletPromotion").Count);
    }

    [Fact]
    public async Task CouponIsUsedOnceADayWithItsTimerThenRefused()
    {
        var shell = await SignInAlice();
        var page = await Rewards(shell);
        ChooseTab(page, "COUPONS", d => d is Coupon);
        var view = All<CouponDetailsContentView>(OpenFromRewards(shell, page, 202)).Single();
        var timer = All<HorizontalStackLayout>(view).Single(h => h.Children.OfType<Label>().Any(l => l.Text == "Timer: "));
        using (var printed = new Printed())
        {
            // Queues the answer "yes" for the confirm dialog that the coupon button shows.
            StandIn.Dialogs.Enqueue(true);
            // The main thread is not held while the server records the use: what comes after the tap runs before the timer starts,
            // and the button takes no second use meanwhile.
            var use = ButtonOf(view, "Use Coupon");
            // TapWhileHeld holds the server's UseCoupon reply while it reads the timer's
            // visibility and the button's enabled state; both must be false until the reply comes.
            Assert.Equal((false, false), TestApp.TapWhileHeld("UseCoupon", use, () => (timer.IsVisible, use.IsEnabled)));
            Assert.True(printed.Has("[alert] Use Coupon?"));
        }
        TestApp.Until(() => timer.IsVisible);
        // The request sent must name promotion 202.
        Assert.Contains("\"promotion_id\":202", TestApp.Server.LastReceived("UseCoupon"));
        Assert.DoesNotContain(All<Button>(view), b => b.Text == "Use Coupon" && b.IsVisible);
        // Stops the countdown, so it does not keep ticking after the page is closed.
        view.CouponDetailsVM.Timer?.Stop();
        await Back(shell);

        // Opening the same coupon again the same day must hide the button and show the
        // already-used message.
        view = All<CouponDetailsContentView>(OpenFromRewards(shell, page, 202)).Single();
        Assert.DoesNotContain(All<Button>(view), b => b.Text == "Use Coupon" && b.IsVisible);
        Assert.Equal("You already used this coupon today", view.CouponDetailsVM.ErrorMessage);
        await Back(shell);
    }

    [Fact]
    public async Task RebateButtonOpensItsOfferInTheBrowser()
    {
        var shell = await SignInAlice();
        var page = await Rewards(shell);
        ChooseTab(page, "DEALS", d => d.DealType is DealTypes.PromoDeal or DealTypes.RebateDeal);
        var details = OpenFromRewards(shell, page, 301);

        using var printed = new Printed();
        StandIn.Touch.Tap(ButtonOf(details, "Claim Rebate"));
        // Claim Rebate opens the rebate's link, which shows up here as a [browser] line.
        TestApp.Until(() => printed.Has("[browser] https://rebates.example/motor-oil"));
        await Back(shell);
    }

    [Fact]
    public async Task InstantRedemptionSpendsPointsOnTheServerAndTheAppFollows()
    {
        var shell = await SignInAlice();
        var page = await Rewards(shell);
        ChooseTab(page, "REWARDS", d => d is Redemption);
        var view = All<RedemptionDetailsContentView>(OpenFromRewards(shell, page, 501)).Single();
        // The points as the server has them, read before redeeming.
        int before = int.Parse(await SharedClient.GetCurrentPoints(Alice));

        StandIn.Touch.Tap(ButtonOf(view, "REDEEM"));
        TestApp.Until(() => MopupService.Instance.PopupStack.LastOrDefault() is QueuedRedemptionPopup);
        var popup = (QueuedRedemptionPopup)MopupService.Instance.PopupStack.Last();
        // Offers 1 up to the member's points divided by 200 (integer division), capped at 3; e.g.
        // 650 points give 1, 2, 3 and 450 points give 1, 2.
        Assert.Equal(Enumerable.Range(1, Math.Min(3, before / 200)), popup.Quantities);
        using (var printed = new Printed())
        {
            // OK redeems one, which the alert's text confirms.
            StandIn.Touch.Tap(ButtonOf(popup, "OK"));
            TestApp.Until(() => printed.Has("[alert] Free Fountain Drink: Redeemed 1 x"));
        }
        Assert.DoesNotContain(popup, MopupService.Instance.PopupStack);
        Assert.Equal((before - 200).ToString(), await SharedClient.GetCurrentPoints(Alice));
        // The server and the app's member must both show exactly 200 points fewer.
        Assert.Equal((before - 200).ToString(), shell.CardMemberUser.CurrentPoints);
        await Back(shell);

        // Too few points: Ben's REDEEM is disabled and the page says so; nothing reaches the server.
        shell = await SignIn(Ben, "Maple#7788");
        page = await Rewards(shell);
        ChooseTab(page, "REWARDS", d => d is Redemption);
        view = All<RedemptionDetailsContentView>(OpenFromRewards(shell, page, 501)).Single();
        var uses = TestApp.Server.Received("UseInstantRedemption").Count;
        // A tap on the disabled button must send nothing and open no quantity popup.
        StandIn.Touch.Tap(ButtonOf(view, "REDEEM"));
        Assert.False(ButtonOf(view, "REDEEM").IsEnabled);
        Assert.Contains(All<Label>(view), l => l.IsVisible && l.Text == "You do not have enough points for this reward yet.");
        Assert.Empty(MopupService.Instance.PopupStack.OfType<QueuedRedemptionPopup>());
        Assert.Equal(uses, TestApp.Server.Received("UseInstantRedemption").Count);
        await Back(shell);
    }

    [Fact]
    public async Task InstantRedemptionFindsItsOwnQueuedDealNotOneWhoseNameHoldsItsId()
    {
        await SignInAlice();
        // Builds the view model from a bare Redemption and asks it for the queued deal that backs
        // an instant redemption.
        static Task<Deal> Queued(int id) => new RedemptionDetailsContentVM(new Redemption { Id = id, ImageSource = "redeem.png" }).GetInstantRedemptionDeal();
        Assert.Equal(451, (await Queued(501))?.Id); // QUEUED-501
        // Id 50 must find nothing, although 50 is part of the text of 501's queued deal.
        Assert.Null(await Queued(50));
    }

    [Fact]
    public async Task ClubDetailsShowTheMembersProgress()
    {
        var shell = await SignInAlice();
        var page = await Rewards(shell);
        ChooseTab(page, "CLUBS", d => d is CardClub);
        var view = All<ClubDetailsContentView>(OpenFromRewards(shell, page, 401)).Single();

        // One mark per visit of the club, bound to whether that visit is made: 3 of 5 here.
        Assert.Equal([true, true, true, false, false], All<Microsoft.Maui.Controls.Shapes.Ellipse>(view).Select(e => (bool)e.BindingContext));
        // A mark made is filled by its trigger's {DynamicResource PPDark} (the brand's colour); the others stay white.
        var dark = (Color)Application.Current.Resources["PPDark"];
        Assert.NotEqual(Colors.White, dark);
        Assert.Equal([dark, dark, dark, Colors.White, Colors.White], All<Microsoft.Maui.Controls.Shapes.Ellipse>(view).Select(e => ((SolidColorBrush)e.Fill).Color));
        // The labels of a row are joined with spaces, so "3", "of" and "5" in one row read "3 of
        // 5".
        Assert.Contains(All<HorizontalStackLayout>(view), h => string.Join(" ", h.Children.OfType<Label>().Select(l => l.Text)) == "3 of 5");
        await Back(shell);
    }

    [Fact]
    public async Task WalletShowsTheSavedDealsTheVisitTrackerAndTheLoyaltyCard()
    {
        var shell = await SignInAlice();
        var wallet = await Tab<Wallet>(shell, "Wallet");
        // Waits for the saved deals and the visit tracker before reading them.
        TestApp.Until(() => wallet.WalletVM.SavedDeals.Count > 0 && wallet.WalletVM.IsVisit);

        // The saved deals must include at least these five ids; others may be present from earlier
        // tests.
        Assert.Superset(new HashSet<int> { 101, 201, 251, 401, 501 }, wallet.WalletVM.SavedDeals.Select(d => d.Id).ToHashSet());
        Assert.Equal(10, wallet.WalletVM.MaxVisits);
        Assert.False(string.IsNullOrEmpty(wallet.WalletVM.CurrentTier));
        Assert.NotNull(TestApp.Server.LastReceived("GetVisitTrackerInfo"));

        StandIn.Touch.Tap(ButtonOf(wallet, "Expand Loyalty ID"));
        // Expand Loyalty ID opens the LoyaltyCard popup, which shows the card number and an image;
        // CLOSE must leave no popup open.
        var card = Assert.IsType<LoyaltyCard>(StandIn.Popups.Current);
        Assert.Contains(All<Label>(card), l => l.Text == Alice);
        Assert.NotEmpty(All<Image>(card));
        StandIn.Touch.Tap(ButtonOf(card, "CLOSE"));
        Assert.Null(StandIn.Popups.Current);
    }
}
