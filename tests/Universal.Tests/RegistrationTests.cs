/*
 * Opens the Register page from the sign-in or register choice page and submits a form that breaks
 * one rule at a time, reading lErrorMessage after each tap. Each step fixes the rule the step
 * before broke and breaks the next, so the steps must stay in this order. The last rule, a phone
 * number already in use, is checked with the server, yet no RegisterCustomer request is sent by
 * any step.
 */
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using StandIn;
using Universal.Pages;
using Xunit;

namespace Universal.Tests;

/// <summary>The Register page (RegisterVM): the form's rules, and the registrations it refuses without sending them.</summary>
public class RegistrationTests
{
    [Fact]
    public async Task InvalidFormsShowTheRuleBrokenAndSendNoRegistration()
    {
        var shell = TestApp.Shell;
        await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));
        await TestApp.OnMainThread(() => shell.GoToAsync("SignInRegisterBase"));
        Touch.Tap(shell.CurrentPage.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "REGISTER"));
        var page = Assert.IsType<Register>(shell.CurrentPage);
        var vm = page.RegisterVM;
        var error = page.FindByName<Label>("lErrorMessage");
        var register = page.GetVisualTreeDescendants().OfType<Button>().Single(b => b.Text == "Register");
        // Counted before any tap; the end of the test requires it unchanged.
        int sent = TestApp.Server.Received("RegisterCustomer").Count;
        Assert.True(vm.SupportsPasswords); // the program requires a password

        (vm.FirstName, vm.LastName, vm.PhoneNumber, vm.Email) = ("Dana", "Reyes", "6145550199", "dana.reyes@mail.example");
        (vm.Address, vm.City, vm.State, vm.Zip, vm.BirthdayMonth, vm.BirthdayDay) = ("5 Elm St", "Columbus", "OH", "43215", "7", "14");
        // The second password lacks the '#' the others have, and month 2 with day 30 is a day
        // February never has.
        foreach (var (change, message) in new (Action, string)[]
        {
            (() => (vm.Password, vm.PasswordConfirm) = ("Garden#2025", "Garden#2026"), "Passwords must match"),
            (() => (vm.Password, vm.PasswordConfirm) = ("Garden2025", "Garden2025"), "Password does not meet requirements"),
            (() => { vm.Password = vm.PasswordConfirm = "Garden#2025"; vm.Zip = "4321"; }, "Zip Code expected length of 5"),
            (() => { vm.Zip = "43215"; (vm.BirthdayMonth, vm.BirthdayDay) = ("2", "30"); }, "Invalid Birth Day"),
            (() => { vm.BirthdayDay = "28"; vm.Email = "dana.reyes@mail"; }, "Email Address is not formatted correctly"),
            (() => { vm.Email = "dana.reyes@mail.example"; vm.PhoneNumber = "6145550101"; }, "Phone Number already used by another member"), // Alice's
        })
        {
            change();
            Touch.Tap(register);
            // Waiting for IsWorking false covers the server check in the last step before the
            // message is read.
            TestApp.Until(() => !vm.IsWorking);
            Assert.Equal(message, error.Text);
        }

        // The duplicate phone was checked through ValidateCustomerAlternateId, sent as the number
        // and a program id joined by '|'.
        Assert.Equal("6145550101|1423", TestApp.Server.LastReceived<Dictionary<string, string>>("ValidateCustomerAlternateId")["alternateIdAndProgram"]);
        Assert.Equal(sent, TestApp.Server.Received("RegisterCustomer").Count);
        Assert.IsType<Register>(shell.CurrentPage);
        await TestApp.OnMainThread(() => shell.GoToAsync("//Home"));
    }
}
