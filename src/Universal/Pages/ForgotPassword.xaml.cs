/*
 * Validates a loyalty ID or phone number, asks the shared web client to send a reset email, then
 * opens a result page marked as success or failure. The tap handler disables the entry while the
 * request runs.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.Pages;

public partial class ForgotPassword : ContentPage
{
    private static AppShell _currentShell
    {
        get => Shell.Current as AppShell;
    }

    public ForgotPassword()
    {
        InitializeComponent();
    }

    public async void SendPasswordReset_Tapped(object sender, EventArgs e)
    {
        // The entry's enabled state acts as a busy flag, so a tap during a pending request returns
        // early.
        if (!cardNumber.IsEnabled)
            return;

        cardNumber.IsEnabled = false;

        await SendPasswordResetEmail();

        cardNumber.IsEnabled = true;
    }

    public void VerifyCustomerCredentials()
    {
    }

    public async Task SendPasswordResetEmail()
    {
        // For example, "555-123-4567" becomes "5551234567", ten characters, which passes the
        // length check.
        var cardNum = !string.IsNullOrEmpty(cardNumber.Text) ? cardNumber.Text.Trim().Replace("-", "") : string.Empty;

        if (cardNum.Length < 10 || !long.TryParse(cardNum, out long userInput))
        {
            await Toast.Make("Please enter a valid Loyalty ID or Phone Number.", ToastDuration.Long).Show();
            return;
        }

        var response = await SharedClient.SendForgotPasswordEmail(new SendForgotPasswordEmail { ProgramId = StaticUtilities.StaticProgramIdInt, CardNumber = cardNum });
        // An empty reply or "1" counts as success, and null or anything else leads to the failure
        // page.
        if (response != null && (response == "" || response == "1"))
        {
            // The toast is not awaited, so navigation starts immediately.
            _ = Toast.Make("Please check your email that you registered with.", ToastDuration.Long).Show();
            await _currentShell.Navigation.PushAsync(new ForgotPasswordEmailSent(true));
        }
        else
        {
            await _currentShell.Navigation.PushAsync(new ForgotPasswordEmailSent(false));
        }
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        _currentShell.Navigation.RemovePage(this);
    }
}
