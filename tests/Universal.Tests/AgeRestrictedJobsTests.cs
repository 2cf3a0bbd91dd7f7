/*
 * Drives the shared app shell through the age-restricted offers the way a user would. It signs in
 * with a card and password, taps the Home tile into the hub, answers the alcohol date-of-birth
 * popup, and walks the tobacco path from identity form to certify page to quiz to the offers page.
 * Each step is checked through what the pages show, what TestApp.Server received and the values
 * stored on the device. The constructor and Dispose both sign out and call ResetBen, so every test
 * starts unverified whatever the previous one left behind. Printed captures console lines so
 * popups and toasts can be asserted by their text.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;
using Newtonsoft.Json.Linq;
using Universal.Models;
using Universal.Pages;
using Universal.StandInServer;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;
using Xunit;

namespace Universal.Tests;

/// <summary>
/// Age-restricted offers (issue 12): the hub from the Home tile, the alcohol gate by date of birth, tobacco verification
/// by identity, certify and quiz, and the tobacco offers once verified. Ben (no verification records in the seed) is
/// verified here; each test resets his records and the device's values, and starts behind the check.
/// </summary>
public class AgeRestrictedJobsTests : IDisposable
{
    /// <summary>
    /// Card that signs in the unverified member; that member's records carry card_id 5002 and
    /// cust_id 7002, the ids ResetBen writes back and the identity test expects on the saved
    /// record.
    /// </summary>
    const string BenCard = "636326033300000029";
    /// <summary>
    /// The shell is shared through TestApp, so sign-in state and navigation carry over between
    /// tests; that is why both the constructor and Dispose sign out when needed.
    /// </summary>
    readonly AppShell _shell = TestApp.Shell;
    /// <summary>
    /// Built with each test instance, so capture starts before the constructor body runs; Dispose
    /// releases it first to restore the previous console writer.
    /// </summary>
    readonly Printed _printed = new();

    public AgeRestrictedJobsTests()
    {
        // Sign-out goes through TestApp.OnMainThread, like every other UI change in these tests.
        if (_shell.SignedIn)
            TestApp.OnMainThread(_shell.OnSignOut);
        ResetBen();
    }

    public void Dispose()
    {
        _printed.Dispose();
        if (_shell.SignedIn)
            TestApp.OnMainThread(_shell.OnSignOut);
        ResetBen();
        // Pops one popup at a time and waits on each, so the count is current when the loop checks
        // it again; a leftover popup would sit above the next test's pages and throw off the count
        // AnswerAlcoholGate compares against.
        while (MopupService.Instance.PopupStack.Count > 0)
            TestApp.OnMainThread(() => MopupService.Instance.PopAsync()).Wait();
    }

    // Ben back to unverified: his server records (as a first check leaves them) at status 0, the device's values cleared.
    static void ResetBen()
    {
        // Both records are written back at status 0 and .Wait() blocks until each update returns,
        // so the hub sees an unverified member before the test body runs.
        SharedClient.UpdateTalrizoEAIVCustByModel(new TalrizoEAIVCust { card_id = 5002, cust_id = 7002, eaiv_status = 0, first_name = "BEN", last_name = "ORTIZ", dob = "1992-09-30" }).Wait();
        SharedClient.UpdateCyrotorAgeVerificationCustByModel(new CyrotorAgeVerificationCust { card_id = 5002, cust_id = 7002, age_verification_status = 0, first_name = "Ben", last_name = "Ortiz", birth_date = "1992-09-30" }).Wait();
        // The device values are emptied with "" rather than removed; the checks below compare
        // against "YES" and "3", so an empty value counts as unverified. The tobacco test that
        // seeds UserEAIV values shows the app reads them from the device before asking the server.
        foreach (var spec in new[] { "AlcoholAgeVerified", "RJREAIVStatus", "UserEAIVStatus", "UserEAIVId", "UserEAIVCardId", "UserEAIVCustId", "UserEAIVCardNum" })
            App.DeviceSpecRepo.UpSertDeviceSpec(spec, "");
    }

    /// <summary>
    /// Authenticates through SignInVM, which asks the server, and only on success hands
    /// CardMemberUser to the shell on the main thread; the final wait makes sure the shell reports
    /// signed in before the caller navigates.
    /// </summary>
    async Task SignIn(string card, string password)
    {
        var vm = new SignInVM { UserNameInput = card, PasswordInput = password };
        Assert.True(await vm.AuthenticateUser());
        TestApp.OnMainThread(() => _shell.OnSignIn(vm.CardMemberUser));
        TestApp.Until(() => _shell.SignedIn);
    }

    /// <summary>
    /// First button under root whose Text matches exactly; it is used on pages and popups alike.
    /// </summary>
    static Button ButtonOf(Element root, string text) => TestApp.Find<Button>(root, b => b.Text == text);

    // Home's "Age Restricted Deals" tile, as the user taps it.
    async Task<AgeRestrictedAll> OpenHub()
    {
        await TestApp.OnMainThread(() => _shell.GoToAsync("//Home"));
        var home = TestApp.Shows<Home>();
        // The tap on the tile is made only after HomeVM stops working, so it does not land during
        // Home's own loading.
        TestApp.Until(() => !home.HomeVM.IsWorking);
        StandIn.Touch.Tap(TestApp.Find<Grid>(home, g => g.StyleId == "gAgeRestricted"));
        // Signed out, the tap raises a sign-in popup instead of the hub, so null is returned and
        // the caller checks the printed popup line.
        return _shell.SignedIn ? TestApp.Shows<AgeRestrictedAll>() : null;
    }

    [Fact]
    public async Task HubAsksASignedOutMemberToSignInAndShowsTheOffersToASignedInOne()
    {
        Assert.Null(await OpenHub());
        // The printed popup line gives the title, the message and the button text, separated by
        // bars.
        TestApp.Until(() => _printed.Starts("[popup] UniPopup: Attention | Please sign in to view | SIGN IN"));

        await SignIn(BenCard, "Maple#7788");
        var hub = await OpenHub();
        // There are two visible Additional Deals buttons: the one with a null CommandParameter is
        // the alcohol entry and the one whose parameter is the string Additional Deals is the
        // tobacco entry, which is how the helpers below tell them apart.
        Assert.True(ButtonOf(hub, "Digital Coupons").IsVisible);
        Assert.True(TestApp.Find<Button>(hub, b => (string)b.CommandParameter == "Additional Deals").IsVisible);
        Assert.Equal(2, ((IVisualTreeElement)hub).GetVisualTreeDescendants().OfType<Button>().Count(b => b.Text == "Additional Deals" && b.IsVisible));
    }

    // The alcohol "Additional Deals" button; unverified, it asks for the date of birth, picked and confirmed.
    void AnswerAlcoholGate(AgeRestrictedAll hub, DateTime birthDate)
    {
        // The stack size is recorded before the tap so the wait below detects the new gate popup
        // even if another popup is already open; the newest one is then taken as the gate.
        int before = MopupService.Instance.PopupStack.Count;
        StandIn.Touch.Tap(TestApp.Find<Button>(hub, b => b.Text == "Additional Deals" && b.CommandParameter == null));
        TestApp.Until(() => MopupService.Instance.PopupStack.Count > before);
        var gate = MopupService.Instance.PopupStack.Last();
        // The gate's pickers come as month, day, year. The year is picked by its text and set
        // first; month and day are indexes from zero, so the ninth month is index 8 and the 30th
        // day is index 29.
        var pickers = ((IVisualTreeElement)gate).GetVisualTreeDescendants().OfType<Picker>().ToList();
        TestApp.OnMainThread(() => pickers[2].SelectedIndex = pickers[2].Items.IndexOf(birthDate.Year.ToString()));
        TestApp.OnMainThread(() => pickers[0].SelectedIndex = birthDate.Month - 1);
        TestApp.OnMainThread(() => pickers[1].SelectedIndex = birthDate.Day - 1);
        StandIn.Touch.Tap(ButtonOf(gate, "VIEW 21+ PROMOTIONS"));
    }

    [Fact]
    public async Task AlcoholGateRefusesUnderTwentyOneAndOpensAlcoholDealsForAnAdult()
    {
        await SignIn(BenCard, "Maple#7788");
        var hub = await OpenHub();

        // One day short of the 21st birthday must be refused: the failure toast prints, the hub
        // stays on top, and AlcoholAgeVerified is not YES.
        AnswerAlcoholGate(hub, DateTime.Today.AddYears(-21).AddDays(1));
        TestApp.Until(() => _printed.Has("[toast] Unable to age verify for Alcohol promotions."));
        Assert.Same(hub, TestApp.Top);
        Assert.False(App.DeviceSpecRepo.TryGetDeviceSpecValue("AlcoholAgeVerified", out var verified) && verified == "YES");

        // The member's own birth date passes, so the success toast is printed and AlcoholDeals
        // opens.
        AnswerAlcoholGate(hub, new DateTime(1992, 9, 30));
        Assert.True(_printed.Has("[toast] You have been age verified for Alcohol promotions."));
        var deals = TestApp.Shows<AlcoholDeals>();
        var vm = (AlcoholDealsVM)deals.BindingContext;
        // AlcoholDeals is null until its first load, hence the ?. in the wait.
        TestApp.Until(() => vm.AlcoholDeals?.Count > 0 && !vm.IsWorking);
        // The ids are sorted before the comparison, so only the set the server returns for
        // GetAgeRestrictedDeals matters, not its order.
        Assert.Equal([103, 106, 205, 303, 404, 505], vm.AlcoholDeals.Select(d => d.Id).Order());
        Assert.NotNull(TestApp.Server.LastReceived("GetAgeRestrictedDeals"));
    }

    [Fact]
    public void AlcoholCouponSavedMarksItAloneNotTheDealWithItsId()
    {
        // A deal and a coupon share id 7; toggling with DealTypes.Coupons must match on both id
        // and type, so only the coupon's IsFavorite becomes true.
        var deal = new Deal { Id = 7, DealType = Enums.DealTypes.PromoDeal };
        var coupon = new Coupon { Id = 7, DealType = Enums.DealTypes.Coupons };
        var vm = new AlcoholDealsVM { AlcoholDeals = [deal, coupon] };
        vm.ToggleSavedDeal(7, Enums.DealTypes.Coupons, true);
        Assert.Equal((false, true), (deal.IsFavorite, coupon.IsFavorite));
    }

    [Fact]
    public async Task AlcoholButtonLeavesTheMainThreadFreeWhileTheServerLooksUpTheMembersStatus()
    {
        await SignIn(BenCard, "Maple#7788");
        var hub = await OpenHub();
        // SlowServer holds the server's answers until Answer is called. The tap has to complete
        // while SelectTalrizoEAIVCustByModel is still unanswered, which shows the main thread is
        // not blocked on the lookup; once answered, the date-of-birth popup follows.
        using var server = new TestApp.SlowServer();
        Assert.True(TestApp.Tapped(TestApp.Find<Button>(hub, b => b.Text == "Additional Deals" && b.CommandParameter == null)));
        TestApp.Until(() => server.Asked.Contains("SelectTalrizoEAIVCustByModel"));
        server.Answer();
        TestApp.Until(() => _printed.Starts("[popup] UniPopup: AGE VERIFY")); // not verified: asked for the date of birth
    }

    [Fact]
    public async Task TobaccoButtonLeavesTheMainThreadFreeWhileTheServerLooksUpTheCyrotorStatus()
    {
        await SignIn(BenCard, "Maple#7788");
        var hub = await OpenHub();
        // Ben's first status kept on the phone, so the tap asks the server for the CYROTOR status alone.
        foreach (var (spec, value) in new[] { ("UserEAIVId", "1"), ("UserEAIVCardId", "5002"), ("UserEAIVCustId", "7002"), ("UserEAIVStatus", "0") })
            App.DeviceSpecRepo.UpSertDeviceSpec(spec, value);
        // With the first status already on the device, SelectCyrotorAgeVerificationCustByModel is
        // the request held during the tap; the status 0 stored above then leads to the identity
        // form.
        Assert.True(TestApp.TapWhileHeld("SelectCyrotorAgeVerificationCustByModel", TestApp.Find<Button>(hub, b => (string)b.CommandParameter == "Additional Deals"), () => true));
        TestApp.Shows<AgeVerifyStageOne>();
    }

    // The tobacco "Additional Deals" button; unverified, it opens the identity form filled from the profile.
    async Task<AgeVerifyStageOne> OpenIdentityForm()
    {
        var hub = await OpenHub();
        StandIn.Touch.Tap(TestApp.Find<Button>(hub, b => (string)b.CommandParameter == "Additional Deals"));
        return TestApp.Shows<AgeVerifyStageOne>();
    }

    static void Submit(AgeVerifyStageOne form, string birthDate, string ssn4)
    {
        // Entries are found by placeholder: the birth date as month/day/year text, and the last
        // four SSN digits under the masked ****.
        TestApp.Find<Entry>(form, e => e.Placeholder == "Birth Date").Text = birthDate;
        TestApp.Find<Entry>(form, e => e.Placeholder == "****").Text = ssn4;
        // SendClicked fires the button's Clicked directly instead of a simulated touch.
        ButtonOf(form, "SUBMIT").SendClicked();
    }

    /// <summary>
    /// Returns the first visible red label containing the text, or null; a message that is hidden
    /// or in another colour counts as not shown.
    /// </summary>
    static string Error(Page page, string text) =>
        ((IVisualTreeElement)page).GetVisualTreeDescendants().OfType<Label>().Where(l => l.IsVisible && l.TextColor == Microsoft.Maui.Graphics.Colors.Red).Select(l => l.Text).FirstOrDefault(t => t?.Contains(text) == true);

    [Fact]
    public async Task IdentityFormChecksItsFieldsRefusesAMismatchAndPassesBenToCertify()
    {
        await SignIn(BenCard, "Maple#7788");
        var form = await OpenIdentityForm();
        var vm = (AgeVerifyVM)form.BindingContext; // filled from the profile
        Assert.Equal(("Ben", "Ortiz", "22 Oak Ave", "43016"), (vm.FirstName, vm.LastName, vm.Address, vm.ZipCode));

        // Too few SSN digits and a birth date under 21 both fail on the form. The assert that
        // follows checks that no InstantVerifyCYROTORProduction request carried that date in
        // year-month-day digits, so nothing reached the service.
        Submit(form, "09/30/2010", "26");
        Assert.NotNull(Error(form, "Last 4 SSN is required"));
        Assert.NotNull(Error(form, "Birth Date is less than 21 years old"));
        Assert.DoesNotContain(TestApp.Server.Received("InstantVerifyCYROTORProduction"), sent => sent.Contains("20100930")); // not sent

        // A birth date one day off is refused by the service: the error appears, the form stays on
        // top with SUBMIT enabled, and the CYROTOR status read back is still "0".
        Submit(form, "09/29/1992", "2607");
        TestApp.Until(() => Error(form, "Unable to verify with information provided.") != null);
        Assert.Same(form, TestApp.Top);
        Assert.True(ButtonOf(form, "SUBMIT").IsEnabled); // to try again
        Assert.Equal("0", await StaticUtilities.GetCYROTOREaivStatus(_shell));

        // The matching details move on to TalrizoCertify, and both records are saved at status 1,
        // the CYROTOR one for card 5002.
        Submit(form, "09/30/1992", "2607");
        TestApp.Shows<TalrizoCertify>();
        Assert.Equal(1, TestApp.Server.LastReceived<TalrizoEAIVCust>("UpdateTalrizoEAIVCustByModel").eaiv_status);
        Assert.Equal((5002, 1), TestApp.Server.LastReceived<CyrotorAgeVerificationCust>("UpdateCyrotorAgeVerificationCustByModel") is var c ? (c.card_id, c.age_verification_status) : default);
    }

    [Fact]
    public async Task IdentityFormLeavesTheMainThreadFreeWhileTheServiceChecks()
    {
        await SignIn(BenCard, "Maple#7788");
        var form = await OpenIdentityForm();
        TestApp.Find<Entry>(form, e => e.Placeholder == "Birth Date").Text = "09/30/1992";
        TestApp.Find<Entry>(form, e => e.Placeholder == "****").Text = "2607";
        // With identity: true the held request is the identity check,
        // InstantVerifyCYROTORProduction, as the wait below shows; the tap must finish while it is
        // held.
        using var service = new TestApp.SlowServer(identity: true);
        Assert.True(TestApp.Tapped(ButtonOf(form, "SUBMIT")));
        TestApp.Until(() => service.Asked.Contains("InstantVerifyCYROTORProduction"));
        service.Answer();
        TestApp.Shows<TalrizoCertify>();
    }

    // Ben through the identity form, as above.
    async Task<TalrizoCertify> PassIdentityForm()
    {
        await SignIn(BenCard, "Maple#7788");
        Submit(await OpenIdentityForm(), "09/30/1992", "2607");
        return TestApp.Shows<TalrizoCertify>();
    }

    [Fact]
    public async Task CertifyWantsAProductAndConsentThenSavesThePreferencesAndOpensTheQuiz()
    {
        var certify = await PassIdentityForm();
        // The check boxes come in page order: index 1 is cigarettes and the last one is consent,
        // as the later steps use them.
        var boxes = ((IVisualTreeElement)certify).GetVisualTreeDescendants().OfType<CheckBox>().ToList();

        // With nothing checked, both messages appear in one red label, joined by a newline.
        ButtonOf(certify, "SUBMIT").SendClicked();
        Assert.NotNull(Error(certify, "Please check at least one tobacco offer\nPlease check consent box"));

        TestApp.OnMainThread(() => boxes[1].IsChecked = true); // cigarettes
        ButtonOf(certify, "SUBMIT").SendClicked();
        Assert.NotNull(Error(certify, "Please check consent box"));
        Assert.Same(certify, TestApp.Top);

        TestApp.OnMainThread(() => boxes.Last().IsChecked = true); // consent
        ButtonOf(certify, "SUBMIT").SendClicked();
        TestApp.Shows<TalrizoIdentityQuiz>();
        // After certify, the saved record has status 2 and channel MOBILE, along with the product
        // responses the page encodes.
        var saved = TestApp.Server.LastReceived<TalrizoEAIVCust>("UpdateTalrizoEAIVCustByModel");
        Assert.Equal((2, "7262", "MOBILE"), (saved.eaiv_status, saved.tobaccoResponses, saved.channel));
    }

    // Picks the choice shown with this text.
    static void Choose(Page quiz, string choice)
    {
        var label = TestApp.Find<Label>(quiz, l => l.Text == choice);
        var row = (Grid)label.Parent;
        // The radio button is looked up in the label's parent grid, on the label's own row; Single
        // throws if that row holds no radio button or more than one.
        row.Children.OfType<RadioButton>().Single(r => Grid.GetRow(r) == Grid.GetRow(label)).IsChecked = true;
    }

    [Fact]
    public async Task QuizRefusesAWrongAnswerAndVerifiesOnTheRightOnesIntoTobaccoOffers()
    {
        var quiz = await OpenQuiz();

        // Submitting without answers gives the answer-required error; the three choices that
        // follow differ from the passing set only in the second answer, so the service refuses
        // them.
        ButtonOf(quiz, "SUBMIT").SendClicked();
        Assert.NotNull(Error(quiz, "Please select one answer"));
        foreach (var choice in new[] { "Marisol Ortiz", "Scioto Health", "Dayton" })
            Choose(quiz, choice);
        ButtonOf(quiz, "SUBMIT").SendClicked();
        TestApp.Until(() => Error(quiz, "Unable to verify identity") != null);
        Assert.Same(quiz, TestApp.Top);

        // Back through the hub, which sends a member who certified (status 2) straight to a new quiz.
        var hub = await OpenHub();
        StandIn.Touch.Tap(TestApp.Find<Button>(hub, b => (string)b.CommandParameter == "Additional Deals"));
        quiz = TestApp.Shows<TalrizoIdentityQuiz>();
        TestApp.Until(() => ((IVisualTreeElement)quiz).GetVisualTreeDescendants().OfType<Label>().Any(l => l.Text == "Marisol Ortiz"));
        foreach (var choice in new[] { "Marisol Ortiz", "Olentangy Foods", "Dayton" })
            Choose(quiz, choice);
        ButtonOf(quiz, "SUBMIT").SendClicked();
        // The right answers lead to TobaccoOffers, the record is saved at status 3, and tobacco
        // verification also stores AlcoholAgeVerified as YES on the device.
        TestApp.Shows<TobaccoOffers>();
        Assert.Equal(3, TestApp.Server.LastReceived<TalrizoEAIVCust>("UpdateTalrizoEAIVCustByModel").eaiv_status);
        Assert.True(App.DeviceSpecRepo.TryGetDeviceSpecValue("AlcoholAgeVerified", out var alcohol) && alcohol == "YES");

        // A new page with a new VM, as NotificationDetails pushes it (the route's VM is shared and loads once): its first
        // load sets the list of the first tab twice at once, off the main thread; each deal shows once.
        await TestApp.OnMainThread(() => TestApp.Shell.Navigation.PushAsync(new TobaccoOffers(new TobaccoDealsVM()), true));
        var offers = TestApp.Shows<TobaccoOffers>();
        var vm = (TobaccoDealsVM)offers.BindingContext;
        var list = (CollectionView)TestApp.Find<RefreshView>(offers, _ => true).Content;
        // Passes only when the collection view's source is vm.CurrentItems and its visual rows
        // bind to those items in the same order, so a deal added twice by the two loads makes the
        // sequences differ.
        TestApp.Eventually(() => vm.CurrentItems?.Count > 0 && list.ItemsSource == vm.CurrentItems
            && ((IVisualTreeElement)list).GetVisualChildren().Select(row => ((View)row).BindingContext).SequenceEqual(vm.CurrentItems));
    }

    // Ben through the identity form and certify (cigarettes, consent) to the quiz, its first question shown.
    async Task<TalrizoIdentityQuiz> OpenQuiz()
    {
        var certify = await PassIdentityForm();
        var boxes = ((IVisualTreeElement)certify).GetVisualTreeDescendants().OfType<CheckBox>().ToList();
        (boxes[1].IsChecked, boxes.Last().IsChecked) = (true, true);
        // Cigarettes and consent were set just above in one tuple assignment, the same pair the
        // certify test checks one at a time.
        ButtonOf(certify, "SUBMIT").SendClicked();
        var quiz = TestApp.Shows<TalrizoIdentityQuiz>();
        // Returns only once the first question's choice label is in the tree, so callers can
        // answer right away.
        TestApp.Until(() => ((IVisualTreeElement)quiz).GetVisualTreeDescendants().OfType<Label>().Any(l => l.Text == "Marisol Ortiz"));
        return quiz;
    }

    [Fact]
    public async Task QuizOfOneQuestionIsShownAndVerifies()
    {
        // The identity service with the seed's people, Ben asked one question only.
        var seed = JObject.Parse(File.ReadAllText(Path.Combine(Path.GetDirectoryName(typeof(Server).Assembly.Location), "seed.json")));
        // Every question after the first is removed from the member's quiz in a copy of the seed,
        // which is written to the device folder.
        var questions = (JArray)seed["identity"].Single(p => (string)p["first_name"] == "Ben")["quiz"]["Questions"];
        while (questions.Count > 1)
            questions.RemoveAt(1);
        var seedPath = Path.Combine(TestApp.DeviceFolder, "one-question-seed.json");
        File.WriteAllText(seedPath, seed.ToString());
        // A separate server runs on the edited seed and is disposed when the test ends.
        using var service = Server.Start(0, seedPath);
        // The identity client's static address is pointed at the new server and restored in
        // finally, so later tests reach the usual one even if this test fails.
        var identity = SharedLexisNexisClient._identityUrl;
        SharedLexisNexisClient._identityUrl = service.BaseUrl;
        try
        {
            var quiz = await OpenQuiz();
            Choose(quiz, "Marisol Ortiz");
            ButtonOf(quiz, "SUBMIT").SendClicked();
            TestApp.Shows<TobaccoOffers>();
        }
        finally
        {
            SharedLexisNexisClient._identityUrl = identity;
        }
    }

    [Fact]
    public async Task QuizShowsTheErrorWhenTheVerifiedStatusIsNotSaved()
    {
        var quiz = await OpenQuiz();
        foreach (var choice in new[] { "Marisol Ortiz", "Olentangy Foods", "Dayton" })
            Choose(quiz, choice);
        // Disposing SlowServer while UpdateTalrizoEAIVCustByModel is held makes that save fail.
        using (var server = new TestApp.SlowServer())
        {
            ButtonOf(quiz, "SUBMIT").SendClicked();
            TestApp.Until(() => server.Asked.Contains("UpdateTalrizoEAIVCustByModel"));
        } // the connection drops: the status is not saved
        TestApp.Until(() => Error(quiz, "Unexpected error occurred.") != null);
        Assert.Same(quiz, TestApp.Top);
        // The device must not hold status "3" when the server never saved it.
        Assert.False(App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVStatus", out var status) && status == "3");
    }

    [Fact]
    public async Task TobaccoOffersShowAVerifiedMemberTheStoreDealsTheirPPlusOfferAndLfpDeals()
    {
        // Signed out, OpenHub returns null; the member signed in next is already verified in the
        // seed, so the tobacco button goes straight to the offers.
        Assert.Null(await OpenHub()); // signed out: asked to sign in first
        await SignIn("636326033300000011", "Sunrise#2024"); // Alice, verified in the seed
        var hub = await OpenHub();
        StandIn.Touch.Tap(TestApp.Find<Button>(hub, b => (string)b.CommandParameter == "Additional Deals"));

        var vm = (TobaccoDealsVM)TestApp.Shows<TobaccoOffers>().BindingContext;
        // _allDealsSorted groups deals by tab; the wait ends once any group exists and loading has
        // stopped, and then every group is flattened to ids.
        TestApp.Until(() => vm._allDealsSorted.Count > 0 && !vm.LoadingDeals);
        var shown = vm._allDealsSorted.Values.SelectMany(d => d).Select(d => d.Id).ToList();
        // Each listed id must be among those shown; other ids may appear too.
        Assert.Superset(new HashSet<int> { 104, 105, 203, 302, 351, 352 }, shown.ToHashSet());
        Assert.DoesNotContain(204, shown); // the coupon with a special limit stays out
        Assert.DoesNotContain(103, shown); // alcohol is not a tobacco offer
        Assert.Contains("Your P+ offers", vm.PPlusOffer.Html);
        // Selecting the first tab by its enum and title is what the ShowPPlus check follows; the
        // P+ offer's HTML is already loaded before it.
        vm.SetCurrentTab(Universal.Enums.TabTypes.GenericTabs.Zero, "YOUR OFFERS"); // the first tab, tapped
        Assert.True(vm.ShowPPlus);
    }

    /// <summary>What the stand-ins print while a test runs, read back by the test.</summary>
    sealed class Printed : TextWriter
    {
        /// <summary>
        /// The writer in place when the test began; it still receives every line so output stays
        /// visible, and Dispose puts it back.
        /// </summary>
        readonly TextWriter _previous = Console.Out;
        readonly List<string> _lines = new();

        /// <summary>
        /// Console.SetOut is process-wide, so lines printed from any thread land here while a test
        /// runs.
        /// </summary>
        public Printed() => Console.SetOut(this);

        /// <summary>
        /// TextWriter requires Encoding, which is taken from the previous writer.
        /// </summary>
        public override System.Text.Encoding Encoding => _previous.Encoding;

        /// <summary>
        /// Only WriteLine(string) is overridden, so the captured lines are those passed to it; the
        /// lock keeps writers on different threads from adding at once.
        /// </summary>
        public override void WriteLine(string value)
        {
            lock (_lines) _lines.Add(value);
            _previous.WriteLine(value);
        }

        /// <summary>
        /// Has needs the whole line to match; Starts needs only a prefix, for popup lines that go
        /// on past the part a test checks.
        /// </summary>
        public bool Has(string line) { lock (_lines) return _lines.Contains(line); }

        public bool Starts(string start) { lock (_lines) return _lines.Any(l => l.StartsWith(start)); }

        protected override void Dispose(bool disposing) => Console.SetOut(_previous);
    }
}
