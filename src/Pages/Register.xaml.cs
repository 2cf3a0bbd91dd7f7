using System;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Universal.ViewModels;
using Universal.Models;
using Universal.Utilities;
using static Universal.Utilities.InputValidator;
using Microsoft.Maui;

namespace Universal.Pages
{
    public partial class Register : ContentPage
    {
        /// <summary>
        /// Set by both constructors and also used as the BindingContext, so XAML bindings and the
        /// handlers below share one view model instance.
        /// </summary>
        public RegisterVM RegisterVM { get; private set; }
        /// <summary>
        /// The "as" cast leaves this null when the current shell is not an AppShell.
        /// </summary>
        private AppShell _currentShell = Shell.Current as AppShell;
        private string _password = string.Empty;
        private string _confirmPassword = string.Empty;
        private bool _hasPasswordInput = false;
        private bool _hasConfirmPasswordInput = false;
        private bool _isPasswordHidden = true;
        private bool _isConfirmPasswordHidden = true;
        private bool _showPasswordMatchMessage = false;
        private bool _passwordsMatch = false;
        private bool _allRequirementsMet = false;

        public Register(RegisterVM vm)
        {
            InitializeComponent();
            BindingContext = RegisterVM = vm;

            // Waits on the calling thread until the field rules are loaded, because the InputField
            // lookups below depend on them.
            DataLoader.LoadRegistrationFields().GetAwaiter().GetResult();

            // Default to no password fields unless the password field is required
            vm.SupportsPasswords = false;
            // Password fields are shown only when a Password entry exists and is marked required,
            // so a missing entry leaves SupportsPasswords false.
            if (InputValidator.InputField.ContainsKey(ReqType.Password) && InputValidator.InputField[ReqType.Password].IsRequired)
            {
                vm.SupportsPasswords = true;
            }

            ApplyStaticRequiredFields();
        }

        /// <summary>
        /// Used when returning to registration with values entered earlier, which are copied into
        /// the view model. Unlike the other constructor, this one leaves SupportsPasswords as the
        /// view model already has it.
        /// </summary>
        public Register(RegisterVM vm, ProfileInput user)
        {
            InitializeComponent();
            lTitle.Text = "Complete Registration";

            BindingContext = RegisterVM = vm;

            RegisterVM.CardNumber = user.CardNumber;
            RegisterVM.Email = user.Email;
            RegisterVM.FirstName = user.FirstName;
            RegisterVM.LastName = user.LastName;
            RegisterVM.PhoneNumber = user.PhoneNumber;

            RegisterVM.Address = user.Address;
            RegisterVM.City = user.City;
            RegisterVM.State = user.State;
            RegisterVM.Zip = user.Zip;
            RegisterVM.BirthdayDay = user.BirthDay;
            RegisterVM.BirthdayMonth = user.BirthMonth;

            RegisterVM.Password = user.Password;
            RegisterVM.PasswordConfirm = user.PasswordConfirm;

            // Runs after the copy, so the rules are loaded before ApplyStaticRequiredFields reads
            // them.
            DataLoader.LoadRegistrationFields().GetAwaiter().GetResult();

            // Toggling IsEnabled forces the placeholders to refresh when returning to an existing page.
            ApplyStaticRequiredFields();
            eFirstName.IsEnabled = false;
            eFirstName.IsEnabled = true;
        }

        public void Register_Tapped(object sender, EventArgs e)
        {
            // Reset password and confirm password fields back to default in case user back-navigates
            PasswordEyeButton.Source = "show_password";
            ConfirmPasswordEyeButton.Source = "show_password";

            // The registration itself, including any navigation or error display, is handled by
            // the view model.
            RegisterVM.RegisterUser();
        }

        #region RegisterVM Thing
        /// <summary>
        /// Each call adds another "* " in front of the current placeholder, so it must run only
        /// once per page instance, as each constructor does.
        /// </summary>
        private void ApplyStaticRequiredFields()
        {
            // Set required fields that don't get loaded from the API
            eFirstName.Placeholder = "* " + eFirstName.Placeholder;
            eLastName.Placeholder = "* " + eLastName.Placeholder;
            eEmail.Placeholder = "* " + eEmail.Placeholder;
            ePhoneNumber.Placeholder = "* " + ePhoneNumber.Placeholder;

            // When no field rules are loaded, only the four fixed fields get marked.
            if (InputValidator.InputField != null)
            {
                ApplyDynamicRequiredFields();
            }
        }

        /// <summary>
        /// These six keys are read without a ContainsKey check, so they must be present in
        /// InputField. Only Password is checked first, because it may be absent.
        /// </summary>
        private void ApplyDynamicRequiredFields()
        {
            // Set required fields that do get loaded from the API
            ApplyRequiredField(InputValidator.InputField[ReqType.BirthDay], eBDDay);
            ApplyRequiredField(InputValidator.InputField[ReqType.BirthMonth], eBDMonth);
            ApplyRequiredField(InputValidator.InputField[ReqType.Address1], eAddress);
            ApplyRequiredField(InputValidator.InputField[ReqType.City], eCity);
            ApplyRequiredField(InputValidator.InputField[ReqType.State], eState);
            ApplyRequiredField(InputValidator.InputField[ReqType.ZipCode], eZip);
            if (InputValidator.InputField.ContainsKey(ReqType.Password))
            {
                ApplyRequiredField(InputValidator.InputField[ReqType.Password], ePassword);
                ApplyRequiredField(InputValidator.InputField[ReqType.Password], ePasswordConfirm);
            }
        }

        /// <summary>
        /// Adds the marker only when the rule says the field is required, and leaves the
        /// placeholder unchanged otherwise.
        /// </summary>
        private void ApplyRequiredField(RegistrationField field, Entry entry)
        {
            if (field.IsRequired)
            {
                entry.Placeholder = "* " + entry.Placeholder;
            }
        }

        private void OnPasswordEyeToggled(object sender, EventArgs e)
        {
            // Only the view model flag is flipped here, so any change to the entry or the eye icon
            // has to come from the bindings.
            RegisterVM.HidePassword = !RegisterVM.HidePassword;
        }
        private void OnConfirmPasswordEyeToggled(object sender, EventArgs e)
        {
            RegisterVM.HideConfirmPassword = !RegisterVM.HideConfirmPassword;
        }

        /// <summary>
        /// NewTextValue can be null, so it is treated as empty before validation. Both the match
        /// label and the frame are refreshed, because either one can change when the first password
        /// changes.
        /// </summary>
        private void OnPasswordTextChanged(object sender, TextChangedEventArgs e)
        {
            PasswordValidationIcon.IsVisible = true;

            string passwordToCheck = e.NewTextValue ?? string.Empty;
            RegisterVM.IsPasswordValid = RegisterVM.ValidatePassword(passwordToCheck);
            UpdatePasswordMatch();
            UpdateRequirementsFrame();
        }

        private void OnConfirmPasswordTextChanged(object sender, TextChangedEventArgs e)
        {
            ConfirmPasswordValidationIcon.IsVisible = true;

            string passwordToCheck = e.NewTextValue ?? string.Empty;
            // The confirm entry goes through the same ValidatePassword rule as the main password.
            RegisterVM.IsConfirmPasswordValid = RegisterVM.ValidatePassword(passwordToCheck);
            UpdatePasswordMatch();
            UpdateRequirementsFrame();
            
        }

        /// <summary>
        /// Reads the entries' Text directly. The label stays hidden until both entries are
        /// non-empty, so typing "abc" and then "abd" shows red "Passwords do not match", and
        /// clearing either entry hides it.
        /// </summary>
        private void UpdatePasswordMatch()
        {
            string pass = ePassword.Text ?? string.Empty;
            string confirm = ePasswordConfirm.Text ?? string.Empty;

            bool shouldShow = !string.IsNullOrEmpty(pass) && !string.IsNullOrEmpty(confirm);
            PasswordMatchLabel.IsVisible = shouldShow;

            if (shouldShow)
            {
                if (pass == confirm)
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
        /// Reads the view model's values rather than the entries. The frame turns green only when
        /// both values are non-empty, both pass ValidatePassword, and both are equal. For example,
        /// a valid password with an empty confirm leaves it gray.
        /// </summary>
        private void UpdateRequirementsFrame()
        {
            string pass = RegisterVM.Password ?? string.Empty;
            string confirm = RegisterVM.PasswordConfirm ?? string.Empty;

            // pw meets requirements
            bool lengthOk = !string.IsNullOrEmpty(pass) && RegisterVM.ValidatePassword(pass);
            bool confirmLengthOk = !string.IsNullOrEmpty(confirm) && RegisterVM.ValidatePassword(confirm);
            // pw match 
            bool match = !string.IsNullOrEmpty(pass) && !string.IsNullOrEmpty(confirm) && (pass == confirm);

            bool allOk = lengthOk && confirmLengthOk && match;

            RequirementsFrame.Stroke = allOk ? Colors.Green : Colors.Gray;
        }

        private string BuildHtml(string instructions) =>
        @"
        <!DOCTYPE html>
        <html>
        <head>
            <meta name='viewport' content='width=device-width, initial-scale=1.0, maximum-scale=1.0, user-scalable=no'>
            <style>
                html, body {
                    margin: 0;
                    padding: 0;
                }
            </style>
            <script>
                function reportHeight() {
                    var height = document.body.scrollHeight;
                    window.location.href = 'height://' + height;
                }
                window.onload = function () {
                    setTimeout(reportHeight, 100);
                }
            </script>
        </head>
        <body>
            <div id='wrapper'>
                " + instructions + @"
            </div>
        </body>
        </html>";
        #endregion

        // Webview Floof
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Removing the handler before adding it keeps a single subscription when the page
            // appears more than once.
            RequirementsWebView.Navigating -= RequirementsWebView_Navigating;
            RequirementsWebView.Navigating += RequirementsWebView_Navigating;

            // The HTML is rebuilt and the source replaced each time the page appears, so the
            // height report runs again.
            string html = BuildHtml(LoadedData.MobilePasswordInstructions);
            RequirementsWebView.Source = new HtmlWebViewSource { Html = html };
        }
        private void RequirementsWebView_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Only the script's height report is handled here; other navigations go ahead
            // unchanged.
            if (e.Url.StartsWith("height://"))
            {
                // Cancel navigation so the app doesn't leave the page
                e.Cancel = true;

                // Parse the height value from the URL
                if (int.TryParse(e.Url.Replace("height://", ""), out int height))
                {
                    MainThread.BeginInvokeOnMainThread(() =>
                    {
                        // Setting a fixed height (optionally add padding)
                        RequirementsWebView.HeightRequest = height;
                    });
                }
            }
        }

        #region General Appearing Things
        /// <summary>
        /// Because the method is async void, a caller cannot await it or observe an exception from
        /// PopToRootAsync.
        /// </summary>
        public async void ReturnHome()
        {
            await Navigation.PopToRootAsync();
        }

        public void Back_Pressed(object sender, EventArgs e)
        {
            // Removes this page from the navigation stack directly instead of popping it, so it
            // works even when the page is not on top.
            Navigation.RemovePage(this);
        }
        #endregion
    }
}
