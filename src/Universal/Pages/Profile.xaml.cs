/*
 * Drives a profile page that shows the signed-in member's name, email and phone, and shows either
 * a sign-in button or sign-out and delete-account controls depending on the shell's signed-in
 * state. Tap handlers push other pages onto the shell's navigation stack, or route to transactions
 * with the member as a parameter. Sign-out and deletion both open a confirmation popup whose
 * confirm button calls SignOut or DeleteAccount. Each of these reads the locally stored device
 * loyalty members, tells the server the first one is inactive, and only then calls the shell's
 * OnSignOut; deletion first submits an email request describing the account.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Devices;
using Mopups.Services;
using Universal.Models;
using Universal.SqliteEntities;
using Universal.Utilities;
using Universal.WebClients;


namespace Universal.Pages;

public partial class Profile
{
    /// <summary>
    /// Re-read from Shell.Current on every access rather than cached, so it reflects whichever
    /// shell is current when a handler runs; it is null when the current shell is not an AppShell.
    /// </summary>
    AppShell? _currentShell => Shell.Current as AppShell;
    public string AppVersion => AppInfo.Current.VersionString;


    public Profile()
    {
        InitializeComponent();

        // The property pattern fails both when the shell is null and when it is not signed in, so
        // the else branch covers both cases.
        if (_currentShell is { SignedIn: true })
        {
            CardMemberUser userData = _currentShell.CardMemberUser;

            lblProfileName.Text = $"Hi, {userData.FirstName}!";
            lblProfileEmail.Text = userData.Email;
            lblProfilePhone.Text = userData.PhoneNumber;
            // Labels inside the page inherit this context, which is what OnLoyaltyTransactions
            // casts back to CardMemberUser.
            BindingContext = userData;
            lblDeleteAccount.IsVisible = true; 
            btnSignOut.IsVisible = true;
            btnSignIn.IsVisible = false;
        }
        else
        {
            lblDeleteAccount.IsVisible = false;
            btnSignOut.IsVisible = false; 
            btnSignIn.IsVisible = true;
        }
    }

    void HandleSignIn(object? sender, EventArgs e) => _currentShell.Navigation.PushAsync(new SignInRegisterBase());
    public void HandleCancel(object? sender, EventArgs e, bool verified = false) {}
    
    void OnPersonalInfo(object? sender, TappedEventArgs e) => _currentShell.Navigation.PushAsync(new PersonalInfo());

    void OnLoyaltyTransactions(object? sender, TappedEventArgs e)
    {
        // The member object travels to the Transactions route under the key "CardMemberUser",
        // taken from the tapped label's inherited BindingContext.
        if (sender is Label label)
            _currentShell.GoToAsync("Transactions", new Dictionary<string, object?> { { "CardMemberUser", (CardMemberUser)label.BindingContext } });
    }

    void OnNotificationSettings(object? sender, TappedEventArgs e) => _currentShell.Navigation.PushAsync(new NotificationSettings());

    void OnFeedback(object? sender, TappedEventArgs e)
    {
        // PushAsync is not awaited, so this catch only sees exceptions thrown before the task is
        // returned.
        try {_currentShell.Navigation.PushAsync(new Feedback());}
        catch (Exception ex) {StaticUtilities.DebugMessage(ex.Message);}
    }

    void OnHelp(object? sender, TappedEventArgs e)
    {
        try {_currentShell.Navigation.PushAsync(new Help());}
        catch (Exception ex) {StaticUtilities.DebugMessage(ex.Message);}
    }

    void OnShareApp(object? sender, TappedEventArgs e)
    {
        // Title falls back to an empty string when the app name is null, while Text concatenates
        // the name, a fixed phrase and the shared app URL.
        ShareTextRequest shareTextRequest = new()
        {
            Text = AppInfo.Current.Name + ". Check it out! " + LoadedData.ShareAppUrl,
            Title = AppInfo.Current.Name ?? ""
        };
        Share.RequestAsync(shareTextRequest);
    }
    void HandleSignOut(object? sender, EventArgs e)
    {
        // The first button's callback is SignOut and the second has none; here the confirm option
        // gets the highlighted colour, whereas the delete dialog gives it to the refusal option
        // instead.
        ButtonBehavior[] buttons = {
            new("YES, SIGN OUT", SignOut, StaticUtilities.ppLight, Colors.White),
            new("NO, STAY LOGGED IN", null, Colors.WhiteSmoke, Colors.Black)
        };

        // ButtonsPerLine = 1 stacks the two buttons vertically, and target ties the popup to the
        // sign-out button.
        ModalModel modalModel = new("SIGN OUT", "Are you sure you would like\nto sign out?", buttons, direction: 300, target: btnSignOut)
        {
            CornerRadius = 35,
            MessageFontSize = 15,
            ButtonsPerLine = 1
        };

        try {MopupService.Instance.PushAsync(new UniPopup(modalModel));}
        catch (Exception ex) {StaticUtilities.DebugMessage(ex.Message);}
    }
    
    void HandleDeleteAccount(object? sender, EventArgs e)
    {
        ButtonBehavior[] buttons = {
            new("YES, DELETE ACCOUNT", DeleteAccount, Colors.WhiteSmoke, Colors.Black),
            new("NO, DO NOT DELETE", null, StaticUtilities.ppLight, Colors.White)
        };

        ModalModel modalModel = new("DELETE ACCOUNT", "Are you sure you would like\nto delete your account?\n" +
            "This action is irreversible.", buttons, direction: 300, target: lblDeleteAccount)
        {
            CornerRadius = 35,
            MessageFontSize = 15,
            ButtonsPerLine = 1
        };

        try {MopupService.Instance.PushAsync(new UniPopup(modalModel));}
        catch (Exception ex) {StaticUtilities.DebugMessage(ex);}
    }

    /// <summary>
    /// Blocks on each async call with GetAwaiter().GetResult(), so the whole sign-out runs
    /// synchronously on the calling thread. Only the first local record's loyalty number is sent. A
    /// null or empty list skips the server call and signs out locally.
    /// </summary>
    public void SignOut(object? sender, EventArgs e, bool verified = false)
    {
        try
        {
            // signout
            Task<List<SqliteEntities.DeviceLoyaltyMember>> task = App.DeviceLoyaltyMemberRepo.GetDeviceLoyaltyMemberAsync();
            List<SqliteEntities.DeviceLoyaltyMember> devMembers = task.GetAwaiter().GetResult();

            if (devMembers is not null && devMembers.Any())
            {
                Task<int> task2 = SharedClient.SignOutDeviceLoyaltyMember(new Models.DeviceLoyaltyMember
                {
                    DeviceId = _currentShell.DeviceId,
                    LoyaltyNumber = devMembers[0].LoyaltyNumber,
                    SignInDate = DateTime.Now,
                    Active = false
                });

                // A result of -1 is treated as failure; returning here skips OnSignOut, so the app
                // stays signed in and the user can retry.
                if (task2.GetAwaiter().GetResult() is -1)
                {
                    Toast.Make("There has been an error, try again.", ToastDuration.Long, 14).Show();
                    return;
                }
            }
               
            _currentShell.OnSignOut();  
            Toast.Make("You have been signed out.", ToastDuration.Long, 14).Show();
        }
        catch (Exception ex)
        {
            Toast.Make("There has been an unexpected error, try again.", ToastDuration.Long, 14).Show();
            StaticUtilities.DebugMessage("Exception: " + ex.Message + "\n" + ex.StackTrace);
        }
    }

    /// <summary>
    /// Order matters: submit the email request, show the toast, mark the member inactive on the
    /// server, sign out locally, then clear navigation. Any exception along the way ends the
    /// sequence at the catch with an error toast.
    /// </summary>
    public async void DeleteAccount(object? sender, EventArgs e, bool verified = false)
    {
        try 
        {
            var cardMember = _currentShell.CardMemberUser;
            var cardNumber = cardMember.CardNumber;
            var alternateId = cardMember.PhoneNumber;
            var lastName = cardMember.LastName;
            var email = cardMember.Email;
            var platform = DeviceInfo.Current.Platform.ToString();

            string body = $"Please update the above loyalty account as deleted";
            string recipient = "cs@loyalty.example";

            // With a debugger attached, the request goes to a different recipient and the body
            // ends with " in DEV." instead of "."; the subject is tagged the same way below.
            if (Debugger.IsAttached) {
                recipient = "dev@loyalty.example";
                body += $" in DEV.";
            }
            else
                body += $".";

            string deviceId = _currentShell.DeviceId.ToString();

            // The body lists the package name, device id, version with platform, account id, card
            // number, phone as the alternate ID, email and last name, followed by the request
            // sentence.
            string emailMsg = $"Application Package: {StaticUtilities.StaticSharedStorageName}\n" +
                              $"Device ID: {deviceId}\n" +
                              $"App Version: {StaticUtilities.AppVersion} {platform}\n" +
                              $"Account Id: {StaticUtilities.StaticAccountIdString}\n" +
                              $"Card Number: {cardNumber}\n" +
                              $"Alternate ID: {alternateId}\n" +
                              $"Email: {email}\n" +
                              $"Last Name: {lastName}\n\n{body}";

            Models.Email emailModel = new() {
                DeviceId = deviceId,
                UserName = lastName, 
                UserPhone = alternateId, 
                UserEmail = email,
                EmailType = 10,
                CompanyId = StaticUtilities.StaticAccountIdInt,
                RecipientAddress = recipient,
                SenderAddress = "cs@loyalty.example",
                SubjectLine = "User Delete Account Request via Mobile App",
                BodyText = emailMsg
            };

            if (Debugger.IsAttached)
                emailModel.SubjectLine += " - DEV";

            // The value returned by InsertEmail is not inspected, so the toast below follows
            // whenever the call completes without throwing.
            await Task.Run(()  =>
            {
                return SharedClient.InsertEmail(emailModel);
            });

            Toast.Make("Delete Request Submitted.", ToastDuration.Long, 14).Show();

            // signout
            Task<List<SqliteEntities.DeviceLoyaltyMember>> task = App.DeviceLoyaltyMemberRepo.GetDeviceLoyaltyMemberAsync();
            List<SqliteEntities.DeviceLoyaltyMember> devMembers = task.GetAwaiter().GetResult();

            // Mirrors SignOut, except that a -1 result here comes after the delete request has
            // already been submitted and its toast shown.
            if (devMembers is not null && devMembers.Any())
            {
                Task<int> task2 = SharedClient.SignOutDeviceLoyaltyMember(new Models.DeviceLoyaltyMember
                {
                    DeviceId = _currentShell.DeviceId,
                    LoyaltyNumber = devMembers[0].LoyaltyNumber,
                    SignInDate = DateTime.Now,
                    Active = false
                });

                if (task2.GetAwaiter().GetResult() is -1)
                {
                    Toast.Make("There has been an error, try again.", ToastDuration.Long, 14).Show();
                    return;
                }
            }

            _currentShell.OnSignOut();  
            // Unlike SignOut, which leaves the user on this page, deletion also empties the
            // navigation stack after signing out.
            _currentShell.ClearNavigationStack();
        }
        catch (Exception ex)
        {
            Toast.Make("There has been an unexpected error, try again.", ToastDuration.Long, 14).Show();
            StaticUtilities.DebugMessage("Exception: " + ex.Message + "\n" + ex.StackTrace);
        }
    }
    /// <summary>
    /// Removes this specific page from the stack rather than popping the top page.
    /// </summary>
    public void Back_Pressed(object? sender, EventArgs e) => _currentShell.Navigation.RemovePage(this);
    /// <summary>
    /// Refreshes the labels each time the page is shown, for example after returning from
    /// PersonalInfo, with a different greeting format from the constructor ("Hi Ann," versus "Hi,
    /// Ann!"). The button visibility set in the constructor is not recomputed here.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();
        if (_currentShell is { SignedIn: true })
        {
            CardMemberUser userData = _currentShell.CardMemberUser;

            lblProfileName.Text = "Hi " + userData.FirstName + ",";
            lblProfileEmail.Text = userData.Email;
            lblProfilePhone.Text = userData.PhoneNumber;
        }
    }
}
