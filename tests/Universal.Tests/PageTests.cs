/*
 * Opens pages the way a user reaches them, through Shell routes and taps, and checks their
 * controls against their view models. The sign-in test follows the two-way bindings between the
 * entries and SignInVM, then signs in with a wrong and a right password against the test server;
 * the routes test pushes each page and pops back to Home, holding UpdateNeeded open with a raised
 * required version.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using StandIn;
using Universal.Pages;
using Universal.Utilities;
using Xunit;

namespace Universal.Tests;

/// <summary>Pages built from their XAML and reached by their routes.</summary>
public class PageTests
{
    [Fact]
    public async Task SignInPageEntriesFollowItsVMAndItsButtonSignsInOrSaysTheCredentialsAreWrong()
    {
        var shell = TestApp.Shell;
        // Signed out, so the sign-in page is reached from a signed-out Home.
        if (shell.SignedIn)
            TestApp.OnMainThread(shell.OnSignOut);
        await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));
        await TestApp.OnMainThread(() => shell.GoToAsync("SignInRegisterBase"));
        // The SIGN IN button of the sign-in or register choice page opens SignIn.
        Touch.Tap(shell.CurrentPage.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "SIGN IN"));
        var page = Assert.IsType<SignIn>(shell.CurrentPage);
        // The VM is a static on the page class, and it is also the page's binding context.
        var vm = SignIn.SignInVM;
        Assert.Same(vm, page.BindingContext);
        var (user, password, invalid) = (page.FindByName<Entry>("eUsername"), page.FindByName<Entry>("ePassword"), page.FindByName<Label>("lInvalidLogin"));
        var signIn = page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "SIGN IN");

        TestApp.OnMainThread(() => user.Text = "636326033300000011");
        TestApp.OnMainThread(() => password.Text = "Wrong#2024");
        // Entry text flows into the VM; the next step checks the VM flowing back into the entry.
        Assert.Equal(("636326033300000011", "Wrong#2024"), (vm.UserNameInput, vm.PasswordInput));
        TestApp.OnMainThread(() => vm.PasswordInput = "Sunrise#2025");
        Assert.Equal("Sunrise#2025", password.Text);
        Assert.False(invalid.IsVisible);

        TestApp.Until(() => !vm.IsWorking); // the page has loaded its VM
        Touch.Tap(signIn);
        // A wrong password shows the invalid-login label after the pre-check request, which
        // carries the card number, and leaves the app signed out on this page.
        TestApp.Until(() => invalid.IsVisible && !vm.IsWorking);
        Assert.Contains("636326033300000011", TestApp.Server.LastReceived("ValidatePostGresCredentialsPreCheck"));
        Assert.False(shell.SignedIn);
        Assert.Same(page, shell.CurrentPage);

        TestApp.OnMainThread(() => password.Text = "Sunrise#2024");
        TestApp.OnMainThread(() => page.FindByName<CheckBox>("cbRememberMe").IsChecked = false); // STAY SIGNED IN: no login kept on the device
        Assert.False(vm.RememberMe);
        Touch.Tap(signIn);
        // Signed in means Home is current, displaying points, with the points TestApp.Points()
        // expects.
        TestApp.Until(() => shell.SignedIn && shell.CurrentPage is Home { HomeVM: { DisplayPoints: true } homeVm } && homeVm.CurrentPoints == TestApp.Points());
        Assert.False(invalid.IsVisible);
        Assert.Equal("Alice", shell.CardMemberUser.FirstName);
    }

    [Fact]
    public async Task RoutesOfTheNewPagesOpenThemAndGoBack()
    {
        var shell = TestApp.SignIn("636326033300000011", "Sunrise#2024");
        await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));

        foreach (var (route, type) in new[] { ("Transactions", typeof(Transactions)), ("TransactionDetails", typeof(TransactionDetails)),
            ("TalrizoAgeVerified", typeof(TalrizoAgeVerified)), ("AlcoholDeals", typeof(AlcoholDeals)), ("TobaccoOffers", typeof(TobaccoOffers)) })
        {
            // Each route pushes its page over Home, and ".." pops back to it.
            await TestApp.OnMainThread(() => shell.GoToAsync(route));
            Assert.IsType(type, shell.CurrentPage);
            await TestApp.OnMainThread(() => shell.GoToAsync(".."));
            Assert.IsType<Home>(shell.CurrentPage);
        }

        // UpdateNeeded stays while the configuration requires a newer version than the one installed.
        try
        {
            // Raised above the installed 1.0.0, so the page keeps showing.
            LoadedData.RequiredAppVersion = "99.0";
            await TestApp.OnMainThread(() => shell.GoToAsync("UpdateNeeded"));
            var page = Assert.IsType<UpdateNeeded>(shell.CurrentPage);
            TestApp.Until(() => page.FindByName<Label>("lblVersions").Text == "Installed version: 1.0.0\nRequired version: 99.0");
            Assert.Same(page, shell.CurrentPage);
        }
        finally
        {
            // 1.0.0 equals the installed version the label shows, so later tests see no update
            // required.
            LoadedData.RequiredAppVersion = "1.0.0";
        }
        await TestApp.OnMainThread(() => shell.GoToAsync(".."));
        Assert.IsType<Home>(shell.CurrentPage);
    }
}
