/*
 * Drives the account features through the running app's pages the way a member would, by setting
 * entry texts and tapping buttons, then checks the shell, the requests the test server received,
 * the printed toast lines and the logins saved on the device. The helpers build on each other:
 * OpenSignIn starts from SignedOutAtHome, Enter waits for the sign-in view-model to settle before
 * typing, and SignedInAtHome waits for the shell, the saved login and Home's notifications. Every
 * test but the first shares one app and one server through TestApp, so each one must end signed
 * out on Home, which Dispose does after every test. Counts of printed lines and received requests
 * are taken before an action, so later checks see only what that action produced.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Mopups.Services;
using System.Globalization;
using Newtonsoft.Json.Linq;
using Universal.Events;
using Universal.Pages;
using Universal.SqliteEntities;
using Universal.SqliteRepositories;
using Universal.StandInServer;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;
using Xunit;

namespace Universal.Tests;

/// <summary>The account jobs as the member runs them: the pages' buttons in the app started once, against the stand-in server.</summary>
public class AccountJobsTests : IDisposable
{
    /// <summary>
    /// The seeded member most tests sign in as; the sign-in page takes either the card or the phone
    /// as the id, and both sign in the same member.
    /// </summary>
    const string AliceCard = "636326033300000011", AlicePhone = "6145550101", AlicePassword = "Sunrise#2024";

    /// <summary>
    /// Both come from TestApp, so every test here works on one app instance and one server, and
    /// whatever a test leaves behind (a signed-in member, popups, saved logins) is seen by the next
    /// test.
    /// </summary>
    static AppShell Shell => TestApp.Shell;
    static Server Server => TestApp.Server;

    static T Named<T>(Element page, string name) where T : Element => page.FindByName<T>(name);

    /// <summary>
    /// First throws when nothing matches, so a missing view fails the test at once instead of
    /// tapping nothing.
    /// </summary>
    static T Find<T>(Element view, Func<T, bool> match) where T : Element =>
        view.GetVisualTreeDescendants().OfType<T>().First(match);

    // The button with that text, else the label (a tappable row or link).
    static void Tap(Element page, string text) => StandIn.Touch.Tap(
        page.GetVisualTreeDescendants().OfType<Button>().FirstOrDefault(b => b.Text == text) as VisualElement ?? Find<Label>(page, l => l.Text == text));

    /// <summary>
    /// TestApp.Printed holds every line printed so far; skipping the count taken before an action
    /// keeps only the newer lines, so a toast from an earlier step or test cannot satisfy a check.
    /// </summary>
    static string[] PrintedSince(int count) => TestApp.Printed.Skip(count).ToArray();

    /// <summary>
    /// The address the in-app web page was given; the cast throws if wvBrowser holds any source
    /// other than a URL source.
    /// </summary>
    static string Url(Pages.WebView page) => ((UrlWebViewSource)Named<Microsoft.Maui.Controls.WebView>(page, "wvBrowser").Source).Url;

    // Signed in as the member: Home's profile icon, then a row of the Profile page.
    static Profile OpenProfile(string id, string password)
    {
        SignInAs(id, password);
        // SignedInAtHome has already waited for Home to be the current page, so this cast holds.
        return TapProfileIcon<Profile>((Home)Shell.CurrentPage);
    }

    static EditProfile OpenEditProfile(string id, string password)
    {
        // Profile's row opens the read-only personal info page, and its EDIT button leads on to
        // the editable one.
        Tap(OpenProfile(id, password), "Personal Information");
        Tap(TestApp.Shows<PersonalInfo>(), "EDIT");
        return TestApp.Shows<EditProfile>();
    }

    // The popup's button (UniPopup, on top of the popup stack).
    static void TapInPopup(string text)
    {
        // The popup is pushed some time after the tap, so the stack is polled until it holds one;
        // [^1] is the last one pushed, the one on top.
        TestApp.Until(() => MopupService.Instance.PopupStack.Count > 0);
        Tap(MopupService.Instance.PopupStack[^1], text);
    }

    /// <summary>
    /// Parses the body of the latest request the server received for that method, so assertions
    /// read the fields the app actually sent.
    /// </summary>
    static JObject Last(string method) => JObject.Parse(Server.LastReceived(method));

    /// <summary>
    /// Blocks the test thread on the app's own repository to read what is saved on the device.
    /// </summary>
    static List<DeviceLoyaltyMember> SavedLogins() => App.DeviceLoyaltyMemberRepo.GetDeviceLoyaltyMemberAsync().GetAwaiter().GetResult();

    // Home as a guest: signed out through the app, no page above Home.
    static Home SignedOutAtHome()
    {
        // Popups are closed first, one PopAsync at a time on the main thread, so a popup left by a
        // failed test cannot cover Home.
        while (MopupService.Instance.PopupStack.Count > 0)
            TestApp.OnMainThread(() => MopupService.Instance.PopAsync()).Wait();
        // OnSignOut runs only for a signed-in member, so calling this as a guest does no sign-out
        // work.
        if (Shell.SignedIn)
            TestApp.OnMainThread(Shell.OnSignOut);
        // Clearing the stack before going to //Home leaves Home as the only page, so no page from
        // an earlier test sits above it.
        TestApp.OnMainThread(Shell.ClearNavigationStack);
        TestApp.OnMainThread(() => Shell.GoToAsync("//Home")).Wait();
        // Deleting the saved login can finish after the navigation, so the wait makes the next
        // test start without one.
        TestApp.Until(() => SavedLogins().Count == 0);
        return TestApp.Shows<Home>();
    }

    // A page ignores taps while its view-model works (its spinner shows): wait until it has settled.
    static void Settled(BaseVM vm)
    {
        // Checks twice with a pause between: a view-model can finish one piece of work and start
        // another right after, and a single check could pass in that short gap.
        TestApp.Until(() => !vm.IsWorking);
        Thread.Sleep(300);
        TestApp.Until(() => !vm.IsWorking);
    }

    // Home's profile icon, tapped once Home has loaded (its spinner hides while it works): Profile, or as a guest the
    // sign-in / register page.
    static T TapProfileIcon<T>(Home home) where T : Page
    {
        Settled(home.HomeVM);
        // The first ImageButton in Home's visual tree is taken as the profile icon, so it must
        // stay the first one in Home's layout.
        StandIn.Touch.Tap(home.GetVisualTreeDescendants().OfType<ImageButton>().First());
        return TestApp.Shows<T>();
    }

    static SignInRegisterBase OpenSignInOrRegister() => TapProfileIcon<SignInRegisterBase>(SignedOutAtHome());

    static SignIn OpenSignIn()
    {
        Tap(OpenSignInOrRegister(), "SIGN IN");
        return TestApp.Shows<SignIn>();
    }

    static void Enter(SignIn page, string id, string password)
    {
        // SignInVM is reached through the SignIn type, so it is shared by every SignIn page;
        // waiting on it also covers a page opened again. Entry texts are set on the main thread,
        // which owns the views.
        Settled(SignIn.SignInVM);
        TestApp.OnMainThread(() => Named<Entry>(page, "eUsername").Text = id);
        TestApp.OnMainThread(() => Named<Entry>(page, "ePassword").Text = password);
        Tap(page, "SIGN IN");
    }

    // Back on Home signed in, the login saved, and Home done with the sign-in (points, notifications, then its deals'
    // favourite marks: on the phone one UI thread runs all that before the next tap, here the test waits for it).
    static void SignedInAtHome()
    {
        // The fixed pause covers the work Home does after loading notifications, which the
        // condition does not test; Count == 1 means exactly one login is expected on the device.
        TestApp.Until(() => Shell.SignedIn && Shell.CurrentPage is Home home && SavedLogins().Count == 1 && home.HomeVM.HasNotifications);
        Thread.Sleep(300);
    }

    static void SignInAs(string id, string password)
    {
        Enter(OpenSignIn(), id, password);
        SignedInAtHome();
    }

    static void Fill(Page page, params (string Entry, string Text)[] fields)
    {
        // Each entry is set in its own main-thread call, in the order given.
        foreach (var (entry, text) in fields)
            TestApp.OnMainThread(() => Named<Entry>(page, entry).Text = text);
    }

    // Each test leaves the app as a guest on Home, as the other tests' start expects.
    public void Dispose() => SignedOutAtHome();

    [Fact]
    public async Task RefusedSavedLoginIsDroppedAtStart()
    {
        // Uses its own server and a fresh device folder, saves a login there before the app
        // starts, then launches a separate host process over both, so the check done at start can
        // be watched from the outside.
        using var server = Server.Start();
        var device = Directory.CreateTempSubdirectory("universal-start-").FullName;
        TestApp.ShareSecureStorage(device);
        var file = Path.Combine(device, "deviceLoyaltyMember.db3");
        await new DeviceLoyaltyMemberRepository(file).SaveDeviceLoyaltyMember(new DeviceLoyaltyMember
        {
            LoyaltyNumber = AliceCard,
            EncryptedPassword = Encryption.Encrypt("Walker"),
            EncryptedPasswordNew = Encryption.Encrypt("Moonset#2024"),
        });

        using var host = new TestApp.HostProcess(server.BaseUrl, device);

        // The host's printed lines become the failure message, so a start that never reaches Home
        // shows the whole output.
        Assert.True(host.Printed("[navigate] //Home"), string.Join("\n", host.Lines));
        // The check at start sends the password from EncryptedPasswordNew, not the one in
        // EncryptedPassword.
        Assert.Equal("Moonset#2024", (string)JObject.Parse(server.LastReceived("ValidatePostGresCredentials"))["Password"]);
        // The refused login is deleted from the device file, and with no member signed in no
        // wallet deals are asked for.
        Assert.Empty(await new DeviceLoyaltyMemberRepository(file).GetDeviceLoyaltyMemberAsync());
        Assert.Empty(server.Received("GetWalletDeals"));
    }

    [Fact]
    public void SavedLoginIsCheckedAtStartWhileTheMainThreadGoesOnAndKeptWhenTheServerIsNotReached()
    {
        SignedOutAtHome();
        TestApp.StartDone();
        // InitialLoadCardMemberUser is static and the check sets it, so the value is kept here and
        // restored in finally for the other tests.
        var atStart = App.InitialLoadCardMemberUser;
        App.DeviceLoyaltyMemberRepo.SaveDeviceLoyaltyMember(new DeviceLoyaltyMember
        {
            LoyaltyNumber = AliceCard,
            EncryptedPassword = Encryption.Encrypt("Walker"),
            EncryptedPasswordNew = Encryption.Encrypt(AlicePassword),
        }).Wait();
        try
        {
            Task check = null;
            using (new TestApp.SlowServer())
            {
                // While SlowServer holds the answers, InitialSignInCheck is started on the UI
                // thread; the invoke must return within 5 s with the check still pending, which
                // shows the check does not hold the main thread.
                Assert.True(StandIn.UiThread.InvokeAsync(() => { check = ((App)Application.Current).InitialSignInCheck(); }).Wait(5000));
                Assert.False(check.IsCompleted);
            }
            // Once SlowServer is disposed the check completes, and the login must still be on the
            // device.
            Assert.True(check.Wait(10_000));
            Assert.Contains(SavedLogins(), login => login.LoyaltyNumber == AliceCard);
        }
        finally
        {
            App.InitialLoadCardMemberUser = atStart;
            // Every saved login is deleted, as the next test's SignedOutAtHome waits for none.
            SavedLogins().ForEach(login => App.DeviceLoyaltyMemberRepo.DeleteDeviceLoyaltyMemberAsync(login).Wait());
        }
    }

    [Fact]
    public void SignInWithLoyaltyIdOrPhoneAndPassword()
    {
        var page = OpenSignIn();
        var invalid = Named<Label>(page, "lInvalidLogin");

        // With a wrong password the invalid label shows, the page stays, the member is not signed
        // in, and a card id is sent as CardNumber.
        Enter(page, AliceCard, "Sunrise#2025");
        TestApp.Until(() => invalid.IsVisible && !SignIn.SignInVM.IsWorking);
        Assert.Same(page, Shell.CurrentPage);
        Assert.False(Shell.SignedIn);
        Assert.Equal(AliceCard, (string)Last("ValidatePostGresCredentialsPreCheck")["CardNumber"]);

        Enter(page, AlicePhone, AlicePassword);
        SignedInAtHome();
        // A phone id is sent as AlternateId instead of CardNumber, yet the member signed in
        // carries the card number.
        Assert.Equal(AlicePhone, (string)Last("ValidatePostGresCredentialsPreCheck")["AlternateId"]);
        Assert.Equal(("Alice", AliceCard), (Shell.CardMemberUser.FirstName, Shell.CardMemberUser.CardNumber));
        Assert.Equal(AliceCard, (string)Last("SignInDeviceLoyaltyMember")["LoyaltyNumber"]);
        var saved = Assert.Single(SavedLogins());
        // The login saved on the device is the card with the password typed, even though the phone
        // was used to sign in.
        Assert.Equal((AliceCard, AlicePassword), (saved.LoyaltyNumber, Encryption.Decrypt(saved.EncryptedPasswordNew)));
        TestApp.Until(() => ((Home)Shell.CurrentPage).GetVisualTreeDescendants().OfType<Label>().Any(l => l.Text == "Hi, Alice!"));
    }

    [Fact]
    public void SignInLoadsTheWalletWhileTheMainThreadGoesOn()
    {
        SignedOutAtHome();
        TestApp.StartDone();
        // Fetches the member through the shared client directly, so OnSignIn can be called without
        // going through the pages.
        var user = SharedClient.ValidatePostGresCredentials(new PatronPoints.Net.ValidateCardRequest { CardNumber = AliceCard, Password = AlicePassword }).GetAwaiter().GetResult();
        App.WalletRepository.AddLocation(new Models.SyrenoAppLocation { StoreId = 990001, Name = "Kept on the device" }); // no need to ask for the wallet's stores
        using var sent = new ManualResetEventSlim();
        var recipient = new object();
        // WeakReferenceMessenger.Default is shared by the whole process, so the local recipient is
        // unregistered in finally.
        WeakReferenceMessenger.Default.Register<SignInMessage>(recipient, (_, _) => sent.Set());
        try
        {
            using var server = new TestApp.SlowServer();
            // OnSignIn must return within 5 s while the server's answer is held; only after Answer
            // are the message and a non-empty WalletDeals awaited.
            Assert.True(StandIn.UiThread.InvokeAsync(() => Shell.OnSignIn(user)).Wait(5000));
            server.Answer();
            Assert.True(sent.Wait(10_000));
            Assert.NotEmpty(Shell.WalletDeals);
        }
        finally
        {
            WeakReferenceMessenger.Default.Unregister<SignInMessage>(recipient);
            App.WalletRepository.RemoveLocation(990001);
        }
    }

    [Fact]
    public void RegisterNewCardMemberWhoCanThenSignIn()
    {
        Tap(OpenSignInOrRegister(), "REGISTER");
        var page = TestApp.Shows<Register>();
        // Counted first, so an unchanged count after the rejected tap shows no registration was
        // sent.
        int registered = Server.Received("RegisterCustomer").Count;
        Fill(page, ("eFirstName", "Dana"), ("ePhoneNumber", "6145550177"), ("eEmail", "dana.reyes@mail.example"), ("eAddress", "5 Pine St"), ("eCity", "Columbus"),
            ("eState", "OH"), ("eZip", "43215"), ("eBDMonth", "7"), ("eBDDay", "14"), ("ePassword", "Garden#4242"), ("ePasswordConfirm", "Garden#4242"));

        // The last name is left empty on purpose: the form rejects it in the app without a
        // request.
        Tap(page, "Register");
        TestApp.Until(() => Named<Label>(page, "lErrorMessage").Text == "Last Name is Required");
        Assert.Equal(registered, Server.Received("RegisterCustomer").Count);

        Fill(page, ("eLastName", "Reyes"));
        Tap(page, "Register");
        SignedInAtHome();
        var profile = Last("RegisterCustomer");
        Assert.Equal(("Reyes", "6145550177", "Garden#4242"), ((string)profile["LastName"], (string)profile["PhoneNumber"], (string)profile["Password"]));
        // The card number comes from the server's reply, not from the form, and the saved login
        // holds it.
        string card = Shell.CardMemberUser.CardNumber;
        Assert.StartsWith("63632603330", card);
        Assert.Equal(card, SavedLogins()[0].LoyaltyNumber);

        // Signing in again with the new card and the chosen password shows the registration is
        // usable.
        SignInAs(card, "Garden#4242");
        Assert.Equal(("Dana", "Reyes", card), (Shell.CardMemberUser.FirstName, Shell.CardMemberUser.LastName, Shell.CardMemberUser.CardNumber));

        // A card without a customer record signs in and is sent on to complete its registration.
        Enter(OpenSignIn(), "636326033300000045", "Anything#1");
        // The card is carried to the register page's view-model, so the member completes that
        // card's registration.
        Assert.Equal("636326033300000045", TestApp.Shows<Register>().RegisterVM.CardNumber);
        Assert.False(Shell.SignedIn);
    }

    [Fact]
    public void CarlaWithoutLastNameCompletesHerProfileAtFirstSignIn()
    {
        // A member whose record lacks a last name lands on EditProfile instead of Home, with the
        // phone filled in and the password fields shown.
        Enter(OpenSignIn(), "6145550103", "Harbor#3030");
        var page = TestApp.Shows<EditProfile>();
        Assert.Equal(("7003", "6145550103", true), (page.EditProfileVM.Profile.CustID, page.EditProfileVM.PhoneNumber, page.EditProfileVM.ShowPasswordFields));
        Fill(page, ("eFirstName", "Carla"), ("eEmailAddress", "carla.diaz@mail.example"), ("eAddress", "7 Lake Rd"), ("eCity", "Columbus"), ("eState", "OH"),
            ("eZip", "43206"), ("eBDMonth", "3"), ("eBDDay", "9"), ("ePassword", "Harbor#3030"), ("ePasswordConfirm", "Harbor#3030"));

        // Counted first, so the toast checked below can only come from this tap.
        int printed = TestApp.Printed.Length;
        Tap(page, "UPDATE");
        TestApp.Until(() => PrintedSince(printed).Contains("[toast] Last Name is Required."));
        Assert.Same(page, Shell.CurrentPage);
        Assert.False(Shell.SignedIn);

        Fill(page, ("eLastName", "Diaz"));
        // The sign-in check after the update does not hold the main thread: what comes after the tap runs before it signs in.
        Assert.False(TestApp.TapWhileHeld("ValidatePostGresCredentials", Named<Button>(page, "btnSave"), () => Shell.SignedIn));
        SignedInAtHome();
        var update = Last("UpdateCustomer");
        Assert.Equal(("7003", "Diaz"), ((string)update["custId"], (string)update["profile"]["LastName"]));
        // CardID here differs from the custId sent in the update: the shell holds the member
        // returned by the sign-in that follows the save.
        Assert.Equal(("Carla", "Diaz", "5003"), (Shell.CardMemberUser.FirstName, Shell.CardMemberUser.LastName, Shell.CardMemberUser.CardID));
        var saved = SavedLogins()[0];
        Assert.Equal(("636326033300000037", "Harbor#3030"), (saved.LoyaltyNumber, Encryption.Decrypt(saved.EncryptedPasswordNew)));
    }

    [Fact]
    public async Task ForgotPasswordOpensTheResetPageOrSendsTheEmail()
    {
        Tap(OpenSignIn(), "FORGOT PASSWORD");
        // The FORGOT PASSWORD button opens the password manager's reset page in the app, with the
        // program id in the query.
        Assert.Equal(SharedClient._passwordManager + "RequestResetPasswordCodeByProgram?ProgramId=" + StaticUtilities.StaticProgramIdString, Url(TestApp.Shows<Pages.WebView>()));

        await TestApp.OnMainThread(() => Shell.GoToAsync("ForgotPassword"));
        var page = TestApp.Shows<ForgotPassword>();
        int printed = TestApp.Printed.Length, asked = Server.Received("SendForgotPasswordEmail").Count;
        // Too short an id is rejected in the app: a toast shows and no e-mail request is sent.
        TestApp.OnMainThread(() => Named<Entry>(page, "cardNumber").Text = "61455");
        Tap(page, "SEND");
        TestApp.Until(() => PrintedSince(printed).Contains("[toast] Please enter a valid Loyalty ID or Phone Number."));
        Assert.Equal(asked, Server.Received("SendForgotPasswordEmail").Count);

        TestApp.OnMainThread(() => Named<Entry>(page, "cardNumber").Text = AlicePhone);
        Tap(page, "SEND");
        var sent = TestApp.Shows<ForgotPasswordEmailSent>();
        Assert.Equal("Sent!", Named<Label>(sent, "lSent").Text);
        // Server.Outbox[^1] is the latest message the server sent, which must go to the member's
        // address.
        Assert.Contains("alice.walker@mail.example", Server.Outbox[^1]);

        StandIn.Touch.Tap(sent.GetVisualTreeDescendants().OfType<ImageButton>().First()); // back
        TestApp.OnMainThread(() => Named<Entry>(TestApp.Shows<ForgotPassword>(), "cardNumber").Text = "6145559999");
        Tap(page, "SEND");
        // other != sent makes sure a new confirmation page opened, not the one shown for the first
        // request.
        TestApp.Until(() => Shell.CurrentPage is ForgotPasswordEmailSent other && other != sent);
        Assert.Equal("Attempt unsuccessful", Named<Label>(Shell.CurrentPage, "lSent").Text);
    }

    [Fact]
    public void ProfileAndPersonalInfoShowTheMember()
    {
        var profile = OpenProfile(AlicePhone, AlicePassword);
        Assert.Equal(("Hi Alice,", "alice.walker@mail.example", AlicePhone),
            (Named<Label>(profile, "lblProfileName").Text, Named<Label>(profile, "lblProfileEmail").Text, Named<Label>(profile, "lblProfilePhone").Text));

        Tap(profile, "Personal Information");
        var shown = TestApp.Shows<PersonalInfo>().GetVisualTreeDescendants().OfType<Label>().Select(l => l.Text).ToList();
        // Intersect yields the labels in on-screen order, each once, keeping only these four, so
        // the page may show other labels but must show all four in this order.
        Assert.Equal(["Alice Walker", "alice.walker@mail.example", "(614) 555-0101", "April 12"], shown.Intersect(["Alice Walker", "alice.walker@mail.example", "(614) 555-0101", "April 12"]));
    }

    [Fact]
    public void PersonalInfoReadsTheMonthFirstBirthdateOnADayFirstDevice()
    {
        var culture = CultureInfo.CurrentCulture;
        // A day-first culture would read the month-first stored birthdate wrongly; CurrentCulture
        // is restored in finally so later tests keep the original culture.
        CultureInfo.CurrentCulture = new CultureInfo("en-GB");
        try
        {
            string Birthday(string birthdate) =>
                new PersonalInfoVM(new Models.CardMemberUser { FirstName = "ben", LastName = "ortiz", PhoneNumber = "6145550102", Birthdate = birthdate }).Birthday;
            // Both the full date and time and the short month/day form must come out as month
            // names with the day.
            Assert.Equal(("September 30", "April 12"), (Birthday("9/30/1992 12:00:00 AM"), Birthday("04/12")));
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void SavingTheProfileLeavesTheAppRespondingWhileTheServerAnswers()
    {
        var page = OpenEditProfile("636326033300000029", "Maple#7788");
        var updates = Server.Received("UpdateCustomer").Count;
        var save = Named<Button>(page, "btnSave");
        // The main thread is free while the save waits for the server: what comes after the tap runs while it is held.
        Assert.Equal("UPDATING...", TestApp.TapWhileHeld("UpdateCustomer", save, () => save.Text));
        TestApp.Shows<PersonalInfo>();
        // Exactly one update request is sent for the one tap.
        Assert.Equal(updates + 1, Server.Received("UpdateCustomer").Count);
    }

    [Fact]
    public void EditedProfileIsSavedOnTheServerAndShownWithTheSavedLoginKept()
    {
        var page = OpenEditProfile("636326033300000029", "Maple#7788");
        int printed = TestApp.Printed.Length;
        // An empty first name is rejected with a toast and the page stays.
        Fill(page, ("eFirstName", ""));
        Tap(page, "UPDATE");
        TestApp.Until(() => PrintedSince(printed).Contains("[toast] First Name is Required."));
        Assert.Same(page, Shell.CurrentPage);

        Fill(page, ("eFirstName", "Ben"), ("eEmailAddress", "ben.o@mail.example"), ("eAddress", "48 Elm Court"));
        Tap(page, "UPDATE");
        var info = TestApp.Shows<PersonalInfo>();
        var update = Last("UpdateCustomer");
        Assert.Equal(("7002", "ben.o@mail.example", "48 Elm Court"), ((string)update["custId"], (string)update["profile"]["Email"], (string)update["profile"]["Address"]));
        Assert.Equal("ben.o@mail.example", Shell.CardMemberUser.Email);
        Assert.Contains(info.GetVisualTreeDescendants().OfType<Label>(), l => l.Text == "ben.o@mail.example");

        // The saved login is the member's card and password: the start's sign-in check signs in with the edited profile.
        var saved = Assert.Single(SavedLogins());
        // Editing the profile leaves the saved login as the card and password used to sign in.
        Assert.Equal(("636326033300000029", "Maple#7788"), (saved.LoyaltyNumber, Encryption.Decrypt(saved.EncryptedPasswordNew)));
        var atStart = App.InitialLoadCardMemberUser;
        ((App)Application.Current).InitialSignInCheck().GetAwaiter().GetResult();
        Assert.Equal("ben.o@mail.example", App.InitialLoadCardMemberUser.Email);
        Assert.Single(SavedLogins());
        App.InitialLoadCardMemberUser = atStart;

        // EDIT again shows the edited address; Ben's e-mail and address as the seed has them, for the other tests.
        Tap(info, "EDIT");
        // The page is read again from Shows, since EDIT opens a new EditProfile.
        Assert.Equal("48 Elm Court", Named<Entry>(page = TestApp.Shows<EditProfile>(), "eAddress").Text);
        Fill(page, ("eEmailAddress", "ben.ortiz@mail.example"), ("eAddress", "22 Oak Ave"));
        Tap(page, "UPDATE");
        // Waits for both the shell and the server, as the reply comes after the tap returns.
        TestApp.Until(() => Shell.CardMemberUser.Email == "ben.ortiz@mail.example" && (string)Last("UpdateCustomer")["profile"]["Address"] == "22 Oak Ave");
    }

    [Fact]
    public void ChangePasswordOpensThePasswordPageInTheApp()
    {
        var page = OpenEditProfile(AlicePhone, AlicePassword);
        Assert.True(Named<Button>(page, "btnChangePassword").IsVisible);
        Tap(page, "CHANGE PASSWORD");
        // The query carries both the card and the phone of the signed-in member.
        Assert.Equal(SharedClient._passwordManager + $"RequestResetPasswordCode?CardNumber={AliceCard}&PhoneNumber={AlicePhone}", Url(TestApp.Shows<Pages.WebView>()));
    }

    [Fact]
    public void SignOutAsksFirstThenClearsTheMemberAndTheSavedLogin()
    {
        var profile = OpenProfile(AlicePhone, AlicePassword);
        Tap(profile, "SIGN OUT");
        // Choosing to stay keeps the member signed in and the login saved.
        TapInPopup("NO, STAY LOGGED IN");
        Assert.True(Shell.SignedIn);
        Assert.Single(SavedLogins());

        int printed = TestApp.Printed.Length;
        Tap(profile, "SIGN OUT");
        TapInPopup("YES, SIGN OUT");
        TestApp.Until(() => !Shell.SignedIn && Shell.CurrentPage is Home && SavedLogins().Count == 0);
        Assert.Null(Shell.CardMemberUser);
        Assert.Empty(Shell.WalletDeals);
        var signOut = Last("SignOutDeviceLoyaltyMember");
        // The sign-out sent to the server carries the card with Active set to false.
        Assert.Equal((AliceCard, false), ((string)signOut["LoyaltyNumber"], (bool)signOut["Active"]));
        Assert.Contains("[toast] You have been signed out.", PrintedSince(printed));
    }

    [Fact]
    public void AccountDeletionIsRequestedByEmailAndSignsOut()
    {
        var profile = OpenProfile(AlicePhone, AlicePassword);
        int printed = TestApp.Printed.Length, emails = Server.Received("InsertEmail").Count;

        // The server down: the request is not reported as submitted, and the member stays signed in.
        var api = SharedClient._secureWebApiUrl;
        // Started and stopped at once, so its BaseUrl leads nowhere and every request to it fails.
        var stopped = Server.Start();
        stopped.Stop();
        try
        {
            // _secureWebApiUrl is static and shared by all tests, so it is put back in finally
            // even if the wait fails.
            SharedClient._secureWebApiUrl = stopped.BaseUrl;
            Tap(profile, "DELETE LOYALTY ACCOUNT");
            TapInPopup("YES, DELETE ACCOUNT");
            TestApp.Until(() => PrintedSince(printed).Contains("[toast] There has been an unexpected error, try again."));
        }
        finally
        {
            SharedClient._secureWebApiUrl = api;
        }
        Assert.DoesNotContain("[toast] Delete Request Submitted.", PrintedSince(printed));
        Assert.True(Shell.SignedIn);

        Tap(profile, "DELETE LOYALTY ACCOUNT");
        TapInPopup("YES, DELETE ACCOUNT");
        // The second try goes to the running server: the deletion request is sent as an e-mail,
        // then the member is signed out and the saved login removed.
        TestApp.Until(() => Server.Received("InsertEmail").Count > emails && !Shell.SignedIn && SavedLogins().Count == 0);
        var email = Last("InsertEmail");
        // The e-mail type is checked as the app sends it, and the body must name the member's
        // card.
        Assert.Equal(10, (int)email["EmailType"]);
        Assert.Contains($"Card Number: {AliceCard}", (string)email["BodyText"]);
        Assert.Contains("[toast] Delete Request Submitted.", PrintedSince(printed));
        Assert.IsType<Home>(Shell.CurrentPage);
    }
}
