/*
 * Drives the More tab of the running app end to end: tiles are tapped through StandIn.Touch,
 * requests are read back from TestApp.Server, and effects that leave the app (popups, toasts,
 * dialer, email, share, launcher, web views, navigation) are caught as lines printed to
 * Console.Out by the Printed writer. All tests share the one app shell, so they sign in or out
 * through SignIn and SignOut, which wait in Settled until background reloads stop before anything
 * is asserted. Tests that change static configuration or the client's base URL put the old values
 * back in finally blocks, and Dispose returns the shell to a signed-out root after each test.
 */
using System.Text;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Extensions.DependencyInjection;
using Mopups.Services;
using Universal.Models;
using Universal.Pages;
using Universal.StandInServer;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;
using Xunit;

namespace Universal.Tests;

/// <summary>The More page's jobs (issue 13): transactions, feedback, help, terms, share, the links; the no-internet and
/// update-needed pages.</summary>
public class MoreJobsTests : IDisposable
{
    // Each test leaves the app signed out, on its tab's root page.
    public void Dispose()
    {
        if (Shell.Current is AppShell shell)
        {
            // Signing out first lets Settled wait for the signed-out reloads before the navigation
            // stack is cleared.
            SignOut(shell);
            TestApp.OnMainThread(shell.ClearNavigationStack);
        }
    }

    /// <summary>What the stand-ins print while it is open (Console.Out, where StandIn.Log writes), still passed on.</summary>
    sealed class Printed : TextWriter
    {
        /// <summary>
        /// The writer in place when this one was created; every line is forwarded to it, and
        /// Dispose puts it back.
        /// </summary>
        readonly TextWriter _was = Console.Out;
        readonly List<string> _lines = new();

        /// <summary>
        /// Installing itself in the constructor means capture starts at the new, so lines printed
        /// earlier in a test are not seen.
        /// </summary>
        public Printed() => Console.SetOut(this);
        public override Encoding Encoding => _was.Encoding;
        public override void WriteLine(string value)
        {
            // The lock is needed because output can arrive from background threads while a test
            // reads Lines.
            lock (_lines) _lines.Add(value);
            _was.WriteLine(value);
        }
        /// <summary>
        /// Returns a copy, so callers can enumerate it while other threads keep adding.
        /// </summary>
        public string[] Lines { get { lock (_lines) return _lines.ToArray(); } }
        /// <summary>
        /// Waits until any captured line matches and returns the earliest match, so a line already
        /// matched by an earlier Wait still counts; tests expecting a repeat count the lines
        /// themselves, as the no-internet test does.
        /// </summary>
        public string Wait(Func<string, bool> match)
        {
            TestApp.Until(() => Lines.Any(match));
            return Lines.First(match);
        }
        protected override void Dispose(bool disposing)
        {
            // Each test creates its own Printed with using; restoring Console.Out here stops a
            // writer from collecting after its test ends.
            Console.SetOut(_was);
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// Searches the whole visual tree under root and returns the first element of type T that
    /// matches; Enumerable.First throws when there is none, so a bare Find call also asserts that
    /// the element exists.
    /// </summary>
    static T Find<T>(Element root, Func<T, bool> match = null) where T : Element =>
        ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>().First(match ?? (_ => true));

    // Signs in through the sign-in page's VM, as its Sign In button does.
    static async Task SignIn(AppShell shell, string card, string password)
    {
        // Already signed in with this card: skip the sign-in round trip and the wait for reloads.
        if (shell.SignedIn && shell.CardMemberUser?.CardNumber == card)
            return;
        var vm = IPlatformApplication.Current.Services.GetRequiredService<SignInVM>();
        vm.UserNameInput = card;
        vm.PasswordInput = password;
        // RememberMe off, as the sign-in page test does through its checkbox.
        vm.RememberMe = false;
        Assert.True(await vm.AuthenticateUser());
        // CompleteSignIn runs on the main thread, and only after AuthenticateUser has returned
        // true.
        await TestApp.OnMainThread(async () => Assert.True(await vm.CompleteSignIn()));
        // Settled then waits for a home promotions request carrying this member's CardID.
        Settled(shell.CardMemberUser.CardID);
    }

    static void SignOut(AppShell shell)
    {
        if (!shell.SignedIn)
            return;
        TestApp.OnMainThread(shell.OnSignOut);
        // Signed out, the app asks for home promotions with cardId 0, which is what Settled waits
        // for here.
        Settled("0");
    }

    // Signing in or out reloads the wallet and Home's deals in the background, on other threads here: let that land (the
    // member's deals asked for, then no new request for half a second) before the test goes on.
    static void Settled(string cardId)
    {
        // The trailing comma stops one id matching a longer one: without it, cardId 5001 would
        // also match a body carrying 50010.
        TestApp.Until(() => TestApp.Server.LastReceived("GetHomePromotions")?.Contains($"\"cardId\":{cardId},") == true);
        string[] calls = ["GetTopDeals", "GetHomePromotions", "GetNotifications", "GetCurrentPoints", "GetWalletDeals", "GetRewardCardBase64", "SelectTalrizoEAIVCustByModel"];
        // A signature of request count plus last body for each of the seven calls; any new request
        // changes it.
        string Requests() => string.Join("|", calls.Select(c => TestApp.Server.Received(c).Count + TestApp.Server.LastReceived(c)));
        var last = Requests();
        var quiet = System.Diagnostics.Stopwatch.StartNew();
        TestApp.Until(() =>
        {
            var now = Requests();
            if (now != last)
                (last, quiet) = (now, System.Diagnostics.Stopwatch.StartNew());
            return quiet.ElapsedMilliseconds >= 500;
        });
    }

    // The More tab, its tiles loaded.
    static More OpenMore(AppShell shell)
    {
        // Clearing the stack first makes the More root page current even when a pushed page was
        // showing.
        TestApp.OnMainThread(shell.ClearNavigationStack);
        TestApp.OnMainThread(() => shell.GoToAsync("//More")).Wait();
        var more = TestApp.Shows<More>();
        // Tiles load after the page shows; waiting for more than two tiles with IsWorking false
        // keeps a tap from landing on a half-filled list.
        TestApp.Until(() => ((MoreVM)more.BindingContext).TabItems.Count > 2 && !((MoreVM)more.BindingContext).IsWorking);
        return more;
    }

    /// <summary>
    /// Taps the first label with exactly this text, so each tile text must be unique on the page.
    /// </summary>
    static void TapTile(More more, string text) => StandIn.Touch.Tap(Find<Label>(more, l => l.Text == text));

    [Fact]
    public async Task LoyaltyTransactionsListTheMonthsAndShowATransactionsDetails()
    {
        var shell = TestApp.Shell;
        using var printed = new Printed();

        // Signed out, the tile opens an ATTENTION popup instead of the page and More stays
        // current; the popup is popped so it does not cover later steps.
        SignOut(shell);
        TapTile(OpenMore(shell), "Loyalty Transactions");
        Assert.Contains("ATTENTION", printed.Wait(l => l.StartsWith("[popup]")));
        Assert.IsType<More>(shell.CurrentPage);
        await TestApp.OnMainThread(() => MopupService.Instance.PopAsync());

        await SignIn(shell, "636326033300000011", "Sunrise#2024");
        TapTile(OpenMore(shell), "Loyalty Transactions");
        var page = TestApp.Shows<Transactions>();
        var vm = page.TransactionsVM;
        // Waits for the first load of the default month before the picker is read.
        TestApp.Until(() => vm.Transactions.Count > 0 && !vm.IsWorking);

        // Alice's transactions are today and 3, 17, 40, 75 days ago: one month a range, back to the earliest.
        var dates = new[] { 70001, 70002, 70003, 70004, 70005 }.Zip(new[] { 0, 3, 17, 40, 75 }, (id, days) => (id, date: DateTime.Today.AddDays(-days)));
        var earliest = DateTime.Today.AddDays(-75);
        // Months from the earliest transaction's month to this one, both counted: month 5 and
        // month 3 of one year give 0 * 12 + 5 - 3 + 1 = 3, and month 1 with month 10 of the year
        // before give 12 + 1 - 10 + 1 = 4.
        var months = (DateTime.Today.Year - earliest.Year) * 12 + DateTime.Today.Month - earliest.Month + 1;
        var picker = Find<Picker>(page);
        Assert.Equal(months, picker.ItemsSource.Count);
        Assert.True(picker.IsVisible);
        // A new DateRange is the default selection, and the list then holds only this month's
        // transactions.
        Assert.Equal(new DateRange(), picker.SelectedItem);
        Assert.Equal(dates.Where(d => d.date.Month == DateTime.Today.Month && d.date.Year == DateTime.Today.Year).Select(d => d.id),
            vm.Transactions.Select(t => t.TransactionId));
        Assert.Contains("5001", TestApp.Server.LastReceived("GetTransactions"));

        // The month of the one 40 days ago.
        var month = picker.ItemsSource.Cast<DateRange>().First(r => r.Contains(DateTime.Today.AddDays(-40)));
        // Setting SelectedIndex on the main thread, as a user's pick does, makes the VM load that
        // month.
        TestApp.OnMainThread(() => picker.SelectedIndex = picker.ItemsSource.IndexOf(month));
        // Transaction 70004 is 40 days old and never in the current month, so its appearance marks
        // the new month as loaded.
        TestApp.Until(() => vm.Transactions.Any(t => t.TransactionId == 70004) && !vm.IsWorking);
        Assert.Equal(dates.Where(d => month.Contains(d.date)).Select(d => d.id), vm.Transactions.Select(t => t.TransactionId));
        // The row is the Border bound to transaction 70004; finding the store name label inside it
        // proves the row shows the location.
        var row = Find<Border>(page, b => b.BindingContext is Transaction { TransactionId: 70004 });
        Find<Label>(row, l => l.Text == "Sample Rewards #1001 Downtown");

        // Tapping the row opens its details, which load two lines from GetTransactionDetails for
        // this id.
        StandIn.Touch.Tap(row);
        var details = TestApp.Shows<TransactionDetails>();
        TestApp.Until(() => details.TransactionDetailsVM.TransactionDetails?.Count == 2);
        Assert.Contains("70004", TestApp.Server.LastReceived("GetTransactionDetails"));
        Assert.Equal("Sample Rewards #1001 Downtown", details.TransactionDetailsVM.Store.LocationName);
        // The total is matched by its ending, independent of the currency format around it.
        Find<Label>(details, l => l.Text?.EndsWith("5.12") == true);
        // Its lines: description, quantity, amount.
        TestApp.Eventually(() => details.GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).Where(t => t is "Coffee 20 oz" or "Donut" || t?.EndsWith("1.96") == true).Count() == 3);

        // Ben, signed in after Alice chose that month, starts at this month.
        SignOut(shell);
        await SignIn(shell, "636326033300000029", "Maple#7788");
        int Asked() => TestApp.Server.Received("GetTransactions").Count(r => r.Contains("5002"));
        // Counting before the tap lets the wait below see only the requests this visit makes.
        var asked = Asked();
        TapTile(OpenMore(shell), "Loyalty Transactions");
        vm = TestApp.Shows<Transactions>().TransactionsVM;
        TestApp.Until(() => Asked() >= asked + 2 && !vm.IsWorking); // the earliest transaction, then the month's
        // The month chosen before signing out is not carried over: the new member starts at the
        // default range.
        Assert.Equal(new DateRange(), vm.SelectedDateRange);
        // Transaction 70010, five days old, is expected only while five days ago is inside the
        // default range; early in a month the list is empty.
        Assert.Equal(new DateRange().Contains(DateTime.Today.AddDays(-5)) ? [70010] : [], vm.Transactions.Select(t => t.TransactionId));
    }

    [Fact]
    public void FeedbackNeedsAMessageThenSendsTheEmail()
    {
        var shell = TestApp.Shell;
        using var printed = new Printed();
        TapTile(OpenMore(shell), "Feedback");
        var page = TestApp.Shows<Feedback>();
        // Counted before submitting so the wait below sees exactly one new email.
        var sent = TestApp.Server.Received("InsertEmail").Count;
        var submit = Find<Button>(page, b => b.Text == "Submit Feedback");
        Find<Entry>(page, e => e.Placeholder == "Email").Text = "walker@mail.com";

        // With an email but no message, the form is refused by a toast and the page stays current.
        StandIn.Touch.Tap(submit);
        printed.Wait(l => l == "[toast] Please enter a star rating, message, and a valid email for feedback.");
        Assert.Same(page, shell.CurrentPage);

        TestApp.OnMainThread(() => Find<Editor>(page).Text = "Great coffee.");
        TestApp.OnMainThread(() => Find<Entry>(page, e => e.Placeholder == "Email").Text = "alice.walker@mail.example"); // a top-level domain of four letters or more
        StandIn.Touch.Tap(submit);
        printed.Wait(l => l == "[toast] Thank you for your feedback.");
        TestApp.Until(() => TestApp.Server.Received("InsertEmail").Count == sent + 1);
        var email = TestApp.Server.LastReceived("InsertEmail");
        // The email carries EmailType 3, the configured feedback recipient, the message after
        // "Comments: " and the sender's address.
        Assert.Contains("\"EmailType\":3", email);
        Assert.Contains("feedback@rewards.example", email);
        Assert.Contains("Comments: Great coffee.", email);
        Assert.Contains("alice.walker@mail.example", email);
        // After sending, the app has left the Feedback page.
        Assert.IsNotType<Feedback>(shell.CurrentPage);
    }

    [Fact]
    public void HelpCallsEmailsAndOpensTheFaq()
    {
        var shell = TestApp.Shell;
        using var printed = new Printed();
        TapTile(OpenMore(shell), "Help");
        var page = TestApp.Shows<Help>();

        // Each contact button prints what it opened: the dialer with the number, then an email to
        // the help address whose text holds the app name and device id.
        StandIn.Touch.Tap(Find<Button>(page, b => b.Text == "1-800-555-0100"));
        printed.Wait(l => l == "[phone dialer] 1-800-555-0100");

        StandIn.Touch.Tap(Find<Button>(page, b => b.Text == "help@rewards.example"));
        Assert.Contains("Universal App Help | Device ID: ", printed.Wait(l => l.StartsWith("[email] to help@rewards.example: ")));

        // The FAQ button pushes the FAQ page, whose web view loads the configured URL.
        StandIn.Touch.Tap(Find<Button>(page, b => b.Text == "FAQ"));
        TestApp.Shows<FAQ>();
        printed.Wait(l => l == "[webview] https://www.rewards.example/faq");
    }

    [Fact]
    public void TermsAndConditionsShowTheConfiguredPage()
    {
        var shell = TestApp.Shell;
        using var printed = new Printed();
        // The tile pushes the page, and its web view loads the configured terms URL.
        TapTile(OpenMore(shell), "Terms and Conditions");
        TestApp.Shows<TermsAndConditions>();
        printed.Wait(l => l == "[webview] https://www.rewards.example/terms");
    }

    [Fact]
    public void ShareSharesTheAppsTextAndLink()
    {
        var shell = TestApp.Shell;
        using var printed = new Printed();
        TapTile(OpenMore(shell), "Share");
        // The share text is the app name, the configured message and the app link on one line.
        printed.Wait(l => l == "[share] Universal: Universal.  Earn points at every visit!  https://www.rewards.example/app");
    }

    [Fact]
    public async Task MoreLinksAreOrderedByTheConfigurationAndOpenTheirUrls()
    {
        var shell = TestApp.Shell;
        using var printed = new Printed();
        await SignIn(shell, "636326033300000011", "Sunrise#2024");
        var more = OpenMore(shell);

        // Tile order as the seed configuration sorts it; changing the seed's sort values changes
        // this list.
        Assert.Equal(["User Profile", "Loyalty Transactions", "Age Restricted Offers", "Notification Settings", "Feedback", "Help", "Share",
            "Terms and Conditions", "Website", "Careers", "Car Wash Club", "Deli", "Delivery", "Vroom Delivery", "Facebook", "Store Events", "Gift Cards"],
            ((MoreVM)more.BindingContext).TabItems.Select(t => t.DisplayText));

        // Each link tile hands its URL to the launcher unchanged.
        foreach (var (tile, url) in new[]
        {
            ("Website", "https://www.rewards.example/"), ("Careers", "https://careers.rewards.example/"),
            ("Car Wash Club", "https://www.rewards.example/washclub"), ("Deli", "https://www.rewards.example/deli"),
            ("Delivery", "https://delivery.rewards.example/"), ("Facebook", "https://social.example/samplerewards"),
            ("Store Events", "https://www.rewards.example/events"), ("Gift Cards", "https://www.rewards.example/giftcards"),
        })
        {
            TapTile(more, tile);
            printed.Wait(l => l == "[launcher] " + url);
        }

        // Vroom: the store's source, the device's place and the member's delivery token.
        TapTile(more, "Vroom Delivery");
        // The Vroom URL is built at tap time: the query carries the source, the device location to
        // seven decimals, and a token fetched with GetDeliveryToken for this card, which ends with
        // today's date.
        var vroom = printed.Wait(l => l.StartsWith("[launcher] https://vroom.delivery.example/"));
        Assert.StartsWith("[launcher] https://vroom.delivery.example/order?source=samplerewards&latitude=39.9612000&longitude=-82.9988000&", vroom);
        Assert.EndsWith($"&pp_sso_token=vroom-5001-{DateTime.Today:yyyyMMdd}", vroom);
        Assert.Contains("636326033300000011", TestApp.Server.LastReceived("GetDeliveryToken"));
    }

    [Fact]
    public async Task ALinkSortedThirdAmongUnsortedTilesIsThird()
    {
        _ = TestApp.Shell;
        // Every static MoreLinksSort property is snapshotted by reflection, so all can be restored
        // whatever the configuration set them to.
        var sorts = typeof(LoadedData).GetProperties().Where(p => p.Name.StartsWith("MoreLinksSort")).ToDictionary(p => p, p => p.GetValue(null));
        try
        {
            foreach (var sort in sorts.Keys)
                sort.SetValue(null, sort.Name == nameof(LoadedData.MoreLinksSortWebsite) ? 3 : 0);
            var vm = new MoreVM();
            await TestApp.OnMainThread(vm.LoadData);
            // Zero-based index 2 is third: the link sorted 3 takes that place among unsorted
            // links.
            Assert.Equal(2, vm.TabItems.ToList().FindIndex(t => t.DisplayText == "Website"));
        }
        finally
        {
            // Restoring in finally keeps the changed sort values from reordering tiles in later
            // tests.
            foreach (var (sort, value) in sorts)
                sort.SetValue(null, value);
        }
    }

    [Fact]
    public async Task NoInternetPageShowsWhileTheServerIsDownAndRetryReturnsWhenItIsBack()
    {
        var shell = TestApp.Shell;
        using var printed = new Printed();
        var api = SharedClient._secureWebApiUrl;
        // Starting and then stopping a server gives a base URL that nothing answers.
        var stopped = Server.Start();
        stopped.Stop();
        try
        {
            // More is opened while the server still answers, then Home is shown, so the next visit
            // to More is a tab switch.
            OpenMore(shell);
            await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));
            // Only the API URL is swapped, so the switch back to More fails its check and shows
            // NoInternet.
            SharedClient._secureWebApiUrl = stopped.BaseUrl;
            await TestApp.OnMainThread(() => shell.GoToAsync("//More"));
            var page = TestApp.Shows<NoInternet>();

            // Still down: the tab it goes back to checks again.
            StandIn.Touch.Tap(Find<Image>(page, i => i.GestureRecognizers.Count > 0));
            // Retry returns to the tab, whose check fails again and navigates to NoInternet a
            // second time, printing the second line.
            TestApp.Until(() => printed.Lines.Count(l => l == "[navigate] NoInternet") == 2);
            page = TestApp.Shows<NoInternet>();

            // With the URL restored, the next retry reaches the server and More stays.
            SharedClient._secureWebApiUrl = api;
            StandIn.Touch.Tap(Find<Image>(page, i => i.GestureRecognizers.Count > 0));
            TestApp.Shows<More>();
            // The half-second pause catches a late navigation back to NoInternet.
            Thread.Sleep(500);
            Assert.IsType<More>(shell.CurrentPage);
        }
        finally
        {
            // Restored in finally so a failure here does not leave later tests on a dead URL.
            SharedClient._secureWebApiUrl = api;
        }
    }

    [Fact]
    public void RequiredVersionAboveTheAppsOpensUpdateNeeded()
    {
        // The shipped seed is copied with only Required App Version raised to 9.0.0 and written to
        // a new temp folder, leaving the original untouched.
        var seed = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        seed["config"]["Required App Version"] = "9.0.0";
        var seedPath = Path.Combine(Directory.CreateTempSubdirectory("universal-seed-").FullName, "seed.json");
        File.WriteAllText(seedPath, seed.ToString());
        using var server = Server.Start(seedPath: seedPath);
        // A separate host process starts against that server, so the app's own start runs the
        // version check.
        using var host = new TestApp.HostProcess(server.BaseUrl, Directory.CreateTempSubdirectory("universal-update-").FullName);

        // The host's printed lines are the failure message, showing where it went instead.
        Assert.True(host.Printed("[navigate] UpdateNeeded"), string.Join("\n", host.Lines));
        // After a second, the navigation to UpdateNeeded is still the last line: nothing moved the
        // host off the page.
        Thread.Sleep(1000);
        Assert.Equal("[navigate] UpdateNeeded", host.Lines.Last());
    }

    [Fact]
    public async Task RequiredVersionIsCheckedWhenHomesLaunchLoadsTheConfiguration()
    {
        var shell = TestApp.Shell;
        SignOut(shell);
        TestApp.StartDone();
        // The start did not load the configuration: Home's launch loads it, from a back end that requires version 9.
        var seed = Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
        seed["config"]["Required App Version"] = "9.0.0";
        var seedPath = Path.Combine(Directory.CreateTempSubdirectory("universal-seed-").FullName, "seed.json");
        File.WriteAllText(seedPath, seed.ToString());
        using var server = Server.Start(seedPath: seedPath);
        // Client URL and loaded configuration are kept to restore in finally.
        var (api, config, required) = (SharedClient._secureWebApiUrl, Utilities.LoadedData.configAttributes, Utilities.LoadedData.RequiredAppVersion);
        // Marking the initial load as failed and clearing configAttributes makes OnHomeLaunch load
        // the configuration again, now from the server requiring 9.0.0.
        App.InitialLoadConfigurationsLoadedSuccessfully = false;
        Utilities.LoadedData.configAttributes = null;
        SharedClient._secureWebApiUrl = server.BaseUrl;
        try
        {
            TestApp.OnMainThread(shell.OnHomeLaunch);
            var page = TestApp.Shows<UpdateNeeded>();
            // The versions label fills after the page shows, so the wait is for its
            // required-version line.
            TestApp.Until(() => page.FindByName<Label>("lblVersions").Text?.EndsWith("Required version: 9.0.0") == true);
        }
        finally
        {
            SharedClient._secureWebApiUrl = api;
            (Utilities.LoadedData.configAttributes, Utilities.LoadedData.RequiredAppVersion) = (config, required);
            // The flag is set back to loaded and Home is shown, so later tests do not start on
            // UpdateNeeded.
            App.InitialLoadConfigurationsLoadedSuccessfully = true;
            await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));
        }
    }
}
