/*
 * Tests the form validator two ways: Check applies one change to a ProfileInput that passes every
 * rule and returns the failure message or null, and Submit fills a real Register page, taps its
 * button and reads the error label shown. Submit also shows that a refused form sends no
 * RegisterCustomer request to the server. The constructor builds a Register page before any test
 * body runs, so the checks see the rules that page loads.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Universal.Models;
using Universal.Pages;
using Universal.Utilities;
using Universal.ViewModels;
using Xunit;

namespace Universal.Tests;

/// <summary>The registration / profile form's rules (InputValidator.InputIsValid, as RegisterVM and EditProfileVM call
/// it), with the field rules and the password rule that the Register page loads from the server.</summary>
public class InputValidatorTests
{
    /// <summary>
    /// The shell is touched first so the app exists before the page is built.
    /// </summary>
    public InputValidatorTests()
    {
        _ = TestApp.Shell;
        _ = new Register(new RegisterVM());
    }

    /// <summary>
    /// Every field passes; CardNumber is empty and no password is set, which is why Check skips the
    /// password rule unless told otherwise.
    /// </summary>
    static ProfileInput Form() => new()
    {
        CardNumber = "", FirstName = "Dana", LastName = "Reyes", PhoneNumber = "6145559876", Email = "dana.reyes@mail.example",
        Address = "5 Pine St", City = "Columbus", State = "OH", Zip = "43215", BirthMonth = "7", BirthDay = "14",
    };

    // The valid form with one change: null when it passes, else the message the member is shown.
    static string Check(Action<ProfileInput> change, bool skipPassword = true, bool phoneUnchanged = false)
    {
        var input = Form();
        change(input);
        string message = "";
        // programId goes in by ref and can be rewritten; the card test shows a card lookup setting
        // it.
        int programId = StaticUtilities.StaticProgramIdInt;
        // message starts empty and is only read when the validator returns false.
        return InputValidator.InputIsValid(input, ref message, ref programId, skipPassword, phoneUnchanged) ? null : message;
    }

    static string Birth(string month, string day) => Check(p => { p.BirthMonth = month; p.BirthDay = day; });

    static string Password(string password, string confirm) => Check(p => { p.Password = password; p.PasswordConfirm = confirm; }, skipPassword: false);

    // The Register page filled with the valid form and one change, its Register button tapped: the error it shows.
    static string Submit(Action<RegisterVM> change)
    {
        var page = new Register(new RegisterVM());
        var vm = page.RegisterVM;
        // The page's fields are copied from the same valid form, so only the change made below can
        // fail.
        var form = Form();
        (vm.FirstName, vm.LastName, vm.PhoneNumber, vm.Email, vm.Address, vm.City, vm.State, vm.Zip, vm.BirthdayMonth, vm.BirthdayDay)
            = (form.FirstName, form.LastName, form.PhoneNumber, form.Email, form.Address, form.City, form.State, form.Zip, form.BirthMonth, form.BirthDay);
        vm.Password = vm.PasswordConfirm = "Maple#7788";
        change(vm);
        // Counted before the tap so the later assertion shows that the refused form reached no
        // registration call.
        var registered = TestApp.Server.Received("RegisterCustomer").Count;

        StandIn.Touch.Tap(page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Register"));

        // Waits for the page's work to end with a message set; a form that passed would never
        // satisfy this.
        TestApp.Until(() => !vm.IsWorking && vm.ErrorMessage != "");
        Assert.Equal(registered, TestApp.Server.Received("RegisterCustomer").Count);
        // Single needs exactly one label carrying the message, so it must be on screen, not only
        // in the view model.
        return page.GetVisualTreeDescendants().OfType<Label>().Single(l => l.Text == vm.ErrorMessage).Text;
    }

    [Fact]
    public void NamesEmailStateAndZipFollowTheirRules()
    {
        // Hyphen, space and period are allowed in names.
        Assert.Null(Check(p => { p.FirstName = "Mary-Ann"; p.LastName = "St. John"; }));
        Assert.Equal("First Name is Required", Check(p => p.FirstName = ""));
        Assert.Equal("First Name includes invalid characters", Check(p => p.FirstName = "Dana2"));
        Assert.Equal("Last Name is Required", Check(p => p.LastName = ""));
        Assert.Equal("Last Name includes invalid characters", Check(p => p.LastName = "Reyes!"));
        Assert.Equal("Email Address is Required", Check(p => p.Email = ""));
        Assert.Equal("Email Address is not formatted correctly", Check(p => p.Email = "dana.reyes@mail"));
        Assert.Equal("State is Required", Check(p => p.State = ""));
        Assert.Equal("State includes invalid characters", Check(p => p.State = "O1"));
        // "O" passes the character rule but not the length rule, while "O1" is refused for its
        // characters first.
        Assert.Equal("State abbreviation expected length of 2", Check(p => p.State = "O"));
        Assert.Equal("Zip Code is Required", Check(p => p.Zip = ""));
        // Four digits are refused; the ZIP must have exactly five.
        Assert.Equal("Zip Code expected length of 5", Check(p => p.Zip = "4321"));
    }

    [Fact]
    public void BirthMonthAndDayFollowTheMonthLengths()
    {
        // No year is given, so February 29 is accepted and February 30 is the first day refused.
        Assert.Null(Birth("2", "29"));
        Assert.Null(Birth("4", "30"));
        Assert.Null(Birth("12", "31"));
        Assert.Equal("Invalid Birth Day", Birth("2", "30"));
        Assert.Equal("Invalid Birth Day", Birth("4", "31"));
        Assert.Equal("Invalid Birth Day", Birth("1", "32"));
        // "123" is a number, so it is refused as a day rather than as a non-number.
        Assert.Equal("Invalid Birth Day", Birth("1", "123"));
        Assert.Equal("Invalid Birth Month", Birth("13", "1"));
        // Month and day must parse as numbers before their ranges are checked.
        Assert.Equal("Birth Month must be a Number", Birth("ab", "1"));
        Assert.Equal("Birth Day must be a Number", Birth("1", "x"));
        Assert.Equal("Birth Month is Required", Birth("", "1"));
        Assert.Equal("Birth Day is Required", Birth("1", ""));
    }

    [Fact]
    public void PasswordMustBeGivenConfirmedAndMeetTheProgramsRule()
    {
        Assert.Null(Password("Maple#7788", "Maple#7788"));
        // With both empty, the missing password is reported before the missing confirmation.
        Assert.Equal("Password is Required", Password("", ""));
        Assert.Equal("Confirm Password is Required", Password("Maple#7788", ""));
        // The two are compared exactly, so one changed digit fails.
        Assert.Equal("Passwords must match", Password("Maple#7788", "Maple#7789"));
        // Neither a ten-letter lowercase word nor a four-character mix meets the program's rule.
        Assert.Equal("Password does not meet requirements", Password("maplemaple", "maplemaple"));
        Assert.Equal("Password does not meet requirements", Password("Ma#7", "Ma#7"));
    }

    [Fact]
    public void PhoneOfAnotherMemberIsRefusedUnlessItIsTheMembersOwn()
    {
        // Only the page path checks with the server whether the phone belongs to another member.
        Assert.Equal("Phone Number already used by another member", Submit(vm => vm.PhoneNumber = "6145550102"));
        // The request joins the phone and the program with a bar.
        Assert.Equal("6145550102|1423", TestApp.Server.LastReceived<Dictionary<string, string>>("ValidateCustomerAlternateId")["alternateIdAndProgram"]);

        // With phoneUnchanged the same number passes, as when a member keeps their own phone on
        // the profile.
        Assert.Null(Check(p => p.PhoneNumber = "6145550102", phoneUnchanged: true));
        // The form's own number passes.
        Assert.Null(Check(p => p.PhoneNumber = "6145559876"));
        Assert.Equal("Phone Number is Required", Check(p => p.PhoneNumber = ""));
    }

    [Fact]
    public void CardNumberMustBeOneOfTheProgram()
    {
        // A card number the server does not place in a program is refused on the page.
        Assert.Equal("Invalid Card Number", Submit(vm => vm.CardNumber = "1234567890"));

        var input = Form();
        input.CardNumber = "636326033300000045";
        string message = "";
        // Starts at 0 so the assertion below shows the validator filled in the card's program.
        int programId = 0;
        Assert.True(InputValidator.InputIsValid(input, ref message, ref programId, skipPassword: true));
        Assert.Equal(StaticUtilities.StaticProgramIdInt, programId);
        // The card number is sent to the server to find its program.
        Assert.Contains("636326033300000045", TestApp.Server.LastReceived("SelectProgramIdByCardNumber"));
    }
}
