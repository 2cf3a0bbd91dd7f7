/*
 * Holds the registration form as observable strings. RegisterUser trims them into a ProfileInput,
 * checks it with InputValidator and posts it through SharedClient.RegisterCustomer. Once a card
 * number comes back, it signs the new member in on this device and returns to the root page.
 * Failures are reported through ErrorMessage rather than thrown, and IsWorking stops a second
 * submission while one is running.
 */
using System.Text.RegularExpressions;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.ViewModels;

/// <summary>
/// The registration form: checks it, registers the member and signs the new member in.
/// </summary>
public partial class RegisterVM : BaseVM
{
    [ObservableProperty] private string _cardNumber;
    [ObservableProperty] private string _firstName;
    [ObservableProperty] private string _lastName;
    [ObservableProperty] private string _phoneNumber;
    [ObservableProperty] private string _email;
    [ObservableProperty] private string _address;
    [ObservableProperty] private string _city;
    [ObservableProperty] private string _state;
    [ObservableProperty] private string _zip;
    [ObservableProperty] private string _birthdayMonth;
    [ObservableProperty] private string _birthdayDay;
    [ObservableProperty] private string _password;
    [ObservableProperty] private string _passwordConfirm;

    /// <summary>
    /// Shows the card number field: the member may register a card they already hold.
    /// </summary>
    [ObservableProperty] private bool _hasPhysicalCards = LoadedData.AccountHasCards;

    /// <summary>
    /// When false, the password fields are left out of the ProfileInput and the validator is told
    /// to skip password checks.
    /// </summary>
    [ObservableProperty] private bool _supportsPasswords;
    [ObservableProperty] private bool _hidePassword = true;
    [ObservableProperty] private bool _hideConfirmPassword = true;
    [ObservableProperty] private bool _isPasswordValid;
    [ObservableProperty] private bool _isConfirmPasswordValid;
    [ObservableProperty] private string _errorMessage = string.Empty;

    public string RegistrationInstructions => LoadedData.RegistrationInstruction;

    /// <summary>
    /// True when the password meets the program's rules (LoadedData.MobilePasswordRegex).
    /// </summary>
    public bool ValidatePassword(string password)
    {
        if (string.IsNullOrEmpty(password))
            return false;

        // With no pattern configured, any non-empty password passes. Regex.IsMatch succeeds on a
        // match anywhere in the string, so a pattern without ^ and $ anchors does not constrain
        // the whole password.
        return string.IsNullOrEmpty(LoadedData.MobilePasswordRegex) || Regex.IsMatch(password, LoadedData.MobilePasswordRegex);
    }

    /// <summary>
    /// Callers cannot await this method. Exceptions raised inside the try are turned into
    /// ErrorMessage, and IsWorking is always reset in the finally block.
    /// </summary>
    public async void RegisterUser()
    {
        // A tap that arrives while a registration is running returns at once.
        if (IsWorking)
            return;

        IsWorking = true;
        ErrorMessage = string.Empty;

        try
        {
            // CardNumber becomes an empty string when blank, while the other absent fields stay
            // null. Passwords are sent untrimmed.
            var input = new ProfileInput
            {
                CardNumber = CardNumber?.Trim() ?? string.Empty,
                FirstName = FirstName?.Trim(),
                LastName = LastName?.Trim(),
                PhoneNumber = PhoneNumber?.Trim(),
                Email = Email?.Trim(),
                Address = Address?.Trim(),
                City = City?.Trim(),
                State = State?.Trim(),
                Zip = Zip?.Trim(),
                BirthMonth = BirthdayMonth?.Trim(),
                BirthDay = BirthdayDay?.Trim(),
                Password = SupportsPasswords ? Password : null,
                PasswordConfirm = SupportsPasswords ? PasswordConfirm : null
            };

            string failMessage = string.Empty;
            int programId = StaticUtilities.StaticProgramIdInt;

            // failMessage receives the validator's reason, which is shown as-is.
            if (!InputValidator.InputIsValid(input, ref failMessage, ref programId, !SupportsPasswords))
            {
                ErrorMessage = failMessage;
                return;
            }

            CardMemberUser member = await SharedClient.RegisterCustomer(input);

            // A null reply and a reply without a card number are both treated as a failed
            // registration.
            if (string.IsNullOrEmpty(member?.CardNumber))
            {
                ErrorMessage = "Unable to register, Contact Support";
                return;
            }

            // The typed password is copied onto the returned member so SignIn can store it
            // encrypted.
            if (!string.IsNullOrEmpty(input.Password))
                member.Password = input.Password;

            // Sign-in completes before the toast and navigation, so the root page is reached with
            // the new member already signed in.
            await SignIn(member);

            await Toast.Make("Registration complete.", ToastDuration.Long, 14).Show();
            await _currentShell.Navigation.PopToRootAsync();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
            ErrorMessage = "There has been an unexpected error. Try again later.";
        }
        finally
        {
            IsWorking = false;
        }
    }

    // Signs the new member in on this device and keeps the login, as SignInVM.CompleteSignIn does.
    private async Task SignIn(CardMemberUser member)
    {
        // Links the new card number to this device's id as an active sign-in stamped with the
        // local time.
        var deviceLoyaltyMember = new DeviceLoyaltyMember()
        {
            DeviceId = _currentShell.DeviceId,
            LoyaltyNumber = member.CardNumber,
            SignInDate = DateTime.Now,
            Active = true
        };

        // When the server's sign-in call returns less than 1, the device-member pair is inserted
        // instead.
        if (await SharedClient.SignInDeviceLoyaltyMember(deviceLoyaltyMember) < 1)
            await SharedClient.InsertDeviceLoyaltyMember(deviceLoyaltyMember);

        // Any member already signed in is signed out before the new one is signed in.
        if (_currentShell.SignedIn)
            _currentShell.OnSignOut();

        // Stores the card number and encrypted values in the local SQLite store.
        await App.DeviceLoyaltyMemberRepo.SaveDeviceLoyaltyMember(new SqliteEntities.DeviceLoyaltyMember()
        {
            LoyaltyNumber = member.CardNumber,
            EncryptedPassword = Encryption.Encrypt(member.LastName),
            EncryptedPasswordNew = Encryption.Encrypt(member.Password)
        });

        _currentShell.OnSignIn(member);

        // Records a sign-in event through StaticUtilities, the same event name a normal sign-in
        // uses.
        StaticUtilities.RegisterDigitalDataEvent("Loyalty Sign In", _currentShell, "", "", "", "");
    }

    /// <summary>
    /// The form needs nothing loaded, so loading always reports success.
    /// </summary>
    protected override Task<bool> _LoadData() => Task.FromResult(true);
}
