using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.Controls;
using System;
using System.Linq;
using System.Text;
using Universal.Models;
using Universal.SqliteEntities;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;

using PatronPoints.Net;

namespace Universal.Pages;
public partial class EditProfile : ContentPage
{
   /// <summary>
   /// Set once by the constructor; after an unsigned user signs in via EditProfile_Tapped, it
   /// decides whether the credentials are written to DeviceLoyaltyMemberRepo.
   /// </summary>
   private bool SaveLogin;

    public EditProfileVM EditProfileVM { get; private set; }

    /// <summary>
    /// Resolved on every access rather than cached; the as cast yields null when Shell.Current is
    /// not an AppShell.
    /// </summary>
    private AppShell _currentShell => Shell.Current as AppShell;

    public EditProfile(EditProfileVM vm, bool saveLogin)
    {
        InitializeComponent();

        // Blocks the constructor until the load finishes, so that the InputValidator.InputField
        // checks below and in ApplyStaticRequiredFields run after it.
        DataLoader.LoadRegistrationFields().GetAwaiter().GetResult();

        // The page property and the binding context refer to the same view model instance, so
        // handlers and XAML bindings share state.
        this.BindingContext = EditProfileVM = vm;
        this.SaveLogin = saveLogin;

        // Must follow InitializeComponent because it prefixes the named entries' placeholders;
        // each call adds another "* ", so it runs only here.
        ApplyStaticRequiredFields();

        // Password fields are hidden unless a Password rule exists, is required, and PasswordNew
        // is empty; a rule with IsRequired false leaves them hidden.
        vm.ShowPasswordFields = false;

        if (InputValidator.InputField.ContainsKey(InputValidator.ReqType.Password) &&
            InputValidator.InputField[InputValidator.ReqType.Password].IsRequired &&
            string.IsNullOrEmpty(vm.PasswordNew))
        {
            vm.ShowPasswordFields = true;
        }
    }

    /// <summary>
    /// With no CardMemberUser on the shell, an empty one is created and nothing else happens.
    /// Otherwise a reset-code URL is built from SharedClient._passwordManager with the escaped card
    /// and phone numbers (a null number becomes empty, "12 34" becomes "12%2034") and opened in a
    /// WebView page.
    /// </summary>
    public async void ChangePassword_Tapped(object sender, EventArgs e)
    {
        bool signInNeeded = false;
        if (_currentShell.CardMemberUser == null)
        {
            _currentShell.CardMemberUser = new CardMemberUser();
            signInNeeded = true;
        }

        if (!signInNeeded)
        {
            int accountId = StaticUtilities.StaticAccountIdInt;
            string cardId = _currentShell.CardMemberUser?.CardID;
            string cardNumber = this.EditProfileVM.Profile.CardNumber;
            string phoneNumber = this.EditProfileVM.Profile.PhoneNumber;

            Console.WriteLine($"{accountId} {cardId} {cardNumber} {phoneNumber}");

            StringBuilder sb = new StringBuilder(SharedClient._passwordManager);

            sb.Append("RequestResetPasswordCode?");
            sb.Append("CardNumber=").Append(Uri.EscapeDataString(cardNumber ?? ""));
            sb.Append("&PhoneNumber=").Append(Uri.EscapeDataString(phoneNumber ?? ""));

            // If the combined string is not an absolute URI, the tap silently does nothing.
            if (Uri.TryCreate(sb.ToString(), UriKind.Absolute, out var uri))
            {
                // The push is not awaited, so the handler returns before navigation completes.
                _ = Navigation.PushAsync(new WebView(uri, "Reset Password"));
            }
        }
    }

    /// <summary>
    /// The button is disabled and relabelled while the save runs, and both result branches below
    /// restore it to "UPDATE".
    /// </summary>
    public async void EditProfile_Tapped(object sender, EventArgs e)
    {
        btnSave.Text = "UPDATING...";
        btnSave.IsEnabled = false;
        await EditProfileVM.EditUserProfile();
 
        bool signInNeeded = false;
        // Checked after the save: when not signed in, a fresh CardMemberUser replaces the shell's,
        // so the copy below fills a new object and the sign-in branch is taken.
        if (!_currentShell.SignedIn)
        {
            _currentShell.CardMemberUser = new CardMemberUser();
            signInNeeded = true;
        }

        // Only an exact empty string counts as success; any other value, null included, goes to
        // the error branch.
        if (EditProfileVM.ErrorMessage == "")
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                btnSave.IsEnabled = true;
                btnSave.Text = "UPDATE";

                _currentShell.CardMemberUser.FirstName = EditProfileVM.FirstName;
                _currentShell.CardMemberUser.LastName = EditProfileVM.LastName;
                _currentShell.CardMemberUser.Address1 = EditProfileVM.Address;
                _currentShell.CardMemberUser.City = EditProfileVM.City;
                _currentShell.CardMemberUser.Email = EditProfileVM.Email;
                _currentShell.CardMemberUser.State = EditProfileVM.State;
                _currentShell.CardMemberUser.PhoneNumber = EditProfileVM.PhoneNumber;
                _currentShell.CardMemberUser.Zip = EditProfileVM.Zip;

                // A blank password field leaves the stored password untouched.
                if(!string.IsNullOrEmpty(EditProfileVM.Password))
                {
                    _currentShell.CardMemberUser.Password = EditProfileVM.Password;
                }
                // Birthdate is stored as zero-padded MM/DD, for example month "3" and day "7"
                // become "03/07"; if either part is empty it is cleared to "".
                if (!string.IsNullOrEmpty(EditProfileVM.BirthdayMonth) &&
                    !string.IsNullOrEmpty(EditProfileVM.BirthdayDay))
                {
                    _currentShell.CardMemberUser.Birthdate = EditProfileVM.BirthdayMonth.PadLeft(2, '0') + "/" +
                        EditProfileVM.BirthdayDay.PadLeft(2, '0');
                }
                else
                {
                    _currentShell.CardMemberUser.Birthdate = "";
                }

                var toast = Toast.Make("Personal Information updated.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14);
                _ = toast.Show();

                // A user who was already signed in only leaves this page; a new user goes through
                // server sign-in.
                if (signInNeeded == false)
                {
                    _currentShell.Navigation.PopAsync();
                } 
                else 
                {
                    // Password precedence is PasswordNew, then Password, then LastName; with both
                    // passwords empty and LastName "Smith", "Smith" is sent.
                    var password = !string.IsNullOrEmpty(EditProfileVM.PasswordNew) ? EditProfileVM.PasswordNew : (!string.IsNullOrEmpty(EditProfileVM.Password) ? EditProfileVM.Password : EditProfileVM.LastName);
                    var requestModel = new ValidateCardRequest
                    {
                        CardNumber = EditProfileVM.Profile.CardNumber,
                        LastName = EditProfileVM.LastName,
                        Password = password,
                        UseLastName = LoadedData.TestUserLogin
                    };

                    // The returned user is used directly below, including its Password property.
                    var user = await SharedClient.ValidatePostGresCredentials(requestModel);
                    // When the server returns no password but the user typed a new one, it is
                    // copied in so the signed-in user carries it.
                    if(string.IsNullOrEmpty(user.Password) && !string.IsNullOrEmpty(EditProfileVM.PasswordNew)) {
                        user.Password = EditProfileVM.PasswordNew;
                    }

                    _currentShell.OnSignIn(user);

                    // The saved record keeps the encrypted last name in EncryptedPassword and the
                    // chosen password in EncryptedPasswordNew. The user is signed out before
                    // saving and signed in again afterwards with the same user object.
                    if (this.SaveLogin)
                    {
                        try
                        {
                            if (_currentShell.SignedIn)
                            {
                                _currentShell.OnSignOut();
                            }

                            App.DeviceLoyaltyMemberRepo.SaveDeviceLoyaltyMember(
                                new SqliteEntities.DeviceLoyaltyMember()
                                {
                                    LoyaltyNumber = requestModel.CardNumber,
                                    EncryptedPassword = Encryption.Encrypt(requestModel.LastName),
                                    EncryptedPasswordNew = Encryption.Encrypt(requestModel.Password)
                                }
                            );

                            _currentShell.OnSignIn(user);

                        }
                        catch (Exception ex)
                        {
                            // An exception in sign-out, encryption or saving is only reported
                            // through DebugMessage; the second OnSignIn is skipped, and the flow
                            // still records the event and returns to root.
                            StaticUtilities.DebugMessage(ex.Message);
                        }
                    }

                    StaticUtilities.RegisterDigitalDataEvent("Loyalty Sign In", _currentShell, "", "", "", "");

                    // Not awaited; the stack returns to its root page after sign-in.
                    Shell.Current.Navigation.PopToRootAsync();
                }
            });
        }
        else
        {
            // The error text is shown with a period appended, and the button is restored so the
            // user can retry.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                btnSave.IsEnabled = true;
                btnSave.Text = "UPDATE";
                var toast = Toast.Make(EditProfileVM.ErrorMessage + ".", CommunityToolkit.Maui.Core.ToastDuration.Long, 14);
                _ = toast.Show();
            });
        }
    }

    public static async void GetData()
    {
    }

    /// <summary>
    /// First name, last name, email and phone are always marked required; the other fields are
    /// marked only when InputValidator.InputField exists.
    /// </summary>
    private void ApplyStaticRequiredFields()
    {
        eFirstName.Placeholder = "* " + eFirstName.Placeholder;
        eLastName.Placeholder = "* " + eLastName.Placeholder;
        eEmailAddress.Placeholder = "* " + eEmailAddress.Placeholder;
        ePhoneNumber.Placeholder = "* " + ePhoneNumber.Placeholder;

        if (InputValidator.InputField != null)
        {
            ApplyDynamicRequiredFields();
        }
    }

    /// <summary>
    /// The six address and birthday keys are read by indexer without a presence check; Password is
    /// optional and guarded with ContainsKey, and one rule marks both password entries.
    /// </summary>
    private void ApplyDynamicRequiredFields()
    {
        ApplyRequiredField(InputValidator.InputField[InputValidator.ReqType.BirthDay], eBDDay);
        ApplyRequiredField(InputValidator.InputField[InputValidator.ReqType.BirthMonth], eBDMonth);
        ApplyRequiredField(InputValidator.InputField[InputValidator.ReqType.Address1], eAddress);
        ApplyRequiredField(InputValidator.InputField[InputValidator.ReqType.City], eCity);
        ApplyRequiredField(InputValidator.InputField[InputValidator.ReqType.State], eState);
        ApplyRequiredField(InputValidator.InputField[InputValidator.ReqType.ZipCode], eZip);
        
        if (InputValidator.InputField.ContainsKey(InputValidator.ReqType.Password))
        {
            ApplyRequiredField(InputValidator.InputField[InputValidator.ReqType.Password], ePassword);
            ApplyRequiredField(InputValidator.InputField[InputValidator.ReqType.Password], ePasswordConfirm);
        }
    }

    /// <summary>
    /// Adds the "* " marker to the entry's existing placeholder only when the rule's IsRequired is
    /// true.
    /// </summary>
    private void ApplyRequiredField(RegistrationField field, Entry entry)
    {
        if (field.IsRequired)
        {
            entry.Placeholder = "* " + entry.Placeholder;
        }
    }
    public async void ReturnHome()
    {
        await _currentShell.Navigation.PopToRootAsync();
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        // Removes this page from the navigation stack directly instead of popping it.
        _currentShell.Navigation.RemovePage(this);
    }
    private void OnPasswordEyeToggled(object? sender, EventArgs e)
    {
        EditProfileVM.HidePassword = !EditProfileVM.HidePassword;
    }

    private void OnConfirmPasswordEyeToggled(object? sender, EventArgs e)
    {
        EditProfileVM.HideConfirmPassword = !EditProfileVM.HideConfirmPassword;
    }

    /// <summary>
    /// The icon becomes visible on the first edit; validity comes from ValidatePassword on the new
    /// text, then the match label and frame are refreshed.
    /// </summary>
    private void OnPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        PasswordValidationIcon.IsVisible = true;
        var text = e.NewTextValue ?? string.Empty;
        EditProfileVM.IsPasswordValid = EditProfileVM.ValidatePassword(text);
        UpdatePasswordMatch();
        UpdateRequirementsFrame();
    }

    private void OnConfirmPasswordTextChanged(object? sender, TextChangedEventArgs e)
    {
        ConfirmPasswordValidationIcon.IsVisible = true;
        var text = e.NewTextValue ?? string.Empty;
        EditProfileVM.IsConfirmPasswordValid = EditProfileVM.ValidatePassword(text);
        UpdatePasswordMatch();
        UpdateRequirementsFrame();
    }

    /// <summary>
    /// The label is shown only when both entries are non-empty; the comparison is exact and
    /// case-sensitive, so "abc" and "Abc" show the red "Passwords do not match".
    /// </summary>
    private void UpdatePasswordMatch()
    {
        var passwordText = ePassword.Text ?? string.Empty;
        var confirmText = ePasswordConfirm.Text ?? string.Empty;
        var visible = !string.IsNullOrEmpty(passwordText) && !string.IsNullOrEmpty(confirmText);
        PasswordMatchLabel.IsVisible = visible;
        if (visible)
        {
            if (passwordText == confirmText)
            {
                PasswordMatchLabel.Text = "Passwords match";
                PasswordMatchLabel.TextColor = Colors.Green;
            }
            else
            {
                PasswordMatchLabel.Text = "Passwords do not match";
                PasswordMatchLabel.TextColor = Colors.Red;
            }
        }
    }

    /// <summary>
    /// Reads the view model's Password and PasswordConfirm rather than the entries. The border is
    /// green only when both are non-empty, pass ValidatePassword and are equal, and gray otherwise.
    /// </summary>
    private void UpdateRequirementsFrame()
    {
        var pwd = EditProfileVM.Password ?? string.Empty;
        var confirm = EditProfileVM.PasswordConfirm ?? string.Empty;
        var isValidPassword = !string.IsNullOrEmpty(pwd) && EditProfileVM.ValidatePassword(pwd);
        var isValidConfirm = !string.IsNullOrEmpty(confirm) && EditProfileVM.ValidatePassword(confirm);
        var matching = !string.IsNullOrEmpty(pwd) && !string.IsNullOrEmpty(confirm) && pwd == confirm;
        var allValid = isValidPassword && isValidConfirm && matching;
        RequirementsFrame.Stroke = allValid ? Colors.Green : Colors.Gray;
    }

    private string BuildHtml(string instructions)
    {
        return $@"
        <!DOCTYPE html>
        <html>
        <head>
            <meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no'>
            <style>
                html, body {{
                    margin: 0;
                    padding: 0;
                    width: 100%;
                }}
                #wrapper {{
                    width: 100%;
                    overflow: hidden;
                }}
            </style>
            <script>
                function reportHeight() {{
                    var height = document.body.scrollHeight;
                    window.location.href = 'height://' + height;
                }}
                
                // Track if content has changed since last height report
                var lastReportedHeight = 0;
                function checkAndReportHeight() {{
                    var currentHeight = document.body.scrollHeight;
                    if (currentHeight !== lastReportedHeight) {{
                        lastReportedHeight = currentHeight;
                        reportHeight();
                    }}
                }}
                
                // Report height when DOM is initially ready
                document.addEventListener('DOMContentLoaded', function() {{
                    checkAndReportHeight();
                }});
                
                // Report height after all resources are loaded
                window.addEventListener('load', function() {{
                    checkAndReportHeight();
                    
                    // Use requestAnimationFrame for a final check after rendering
                    requestAnimationFrame(function() {{
                        // Wait one more frame to ensure all rendering is complete
                        requestAnimationFrame(function() {{
                            checkAndReportHeight();
                        }});
                    }});
                    
                    // Set up MutationObserver to detect content changes
                    var observer = new MutationObserver(function(mutations) {{
                        // Debounce multiple rapid changes
                        if (observer.timeout) {{
                            clearTimeout(observer.timeout);
                        }}
                        observer.timeout = setTimeout(function() {{
                            checkAndReportHeight();
                        }}, 10); // Short debounce interval
                    }});
                    
                    // Observe the wrapper for any content changes
                    observer.observe(document.getElementById('wrapper'), {{
                        childList: true,
                        subtree: true,
                        attributes: true,
                        characterData: true
                    }});
                    
                    // Also observe body for any style changes
                    observer.observe(document.body, {{
                        attributes: true
                    }});
                }});
                
                // Handle potential resize events (in case of dynamic content)
                window.addEventListener('resize', function() {{
                    checkAndReportHeight();
                }});
            </script>
        </head>
        <body>
            <div id='wrapper'>
                {instructions}
            </div>
        </body>
        </html>";
    }

    /// <summary>
    /// The handler is detached before being attached so that repeated appearances never subscribe
    /// it twice; the HTML is rebuilt on every appearance.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        RequirementsWebView.Navigating -= RequirementsWebView_Navigating;
        RequirementsWebView.Navigating += RequirementsWebView_Navigating;

        string html = BuildHtml(LoadedData.MobilePasswordInstructions);
        RequirementsWebView.Source = new HtmlWebViewSource { Html = html };
    }

    private void RequirementsWebView_Navigating(object? sender, WebNavigatingEventArgs e)
    {
        if (e.Url.StartsWith("height://"))
        {
            e.Cancel = true;
            if (int.TryParse(e.Url.Replace("height://", ""), out int height))
            {
                // Use BeginInvokeOnMainThread to ensure UI updates happen on the main thread
                Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The view becomes visible once a positive height arrives; nothing here hides
                    // it again.
                    RequirementsWebView.HeightRequest = height;

                    // Make the WebView visible only after we have a valid height
                    if (!RequirementsWebView.IsVisible && height > 0)
                    {
                        RequirementsWebView.IsVisible = true;
                    }
                });
            }
        }
    }
}
