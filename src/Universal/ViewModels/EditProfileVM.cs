using System.Text.RegularExpressions;
using CommunityToolkit.Mvvm.ComponentModel;
using Universal.Models;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal.ViewModels;

/// <summary>
/// The member's profile form: checks it and saves it on the server.
/// </summary>
public partial class EditProfileVM : BaseVM
{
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
    /// Shows the password fields: the program requires a password and the member has none yet.
    /// </summary>
    [ObservableProperty] private bool _showPasswordFields;

    /// <summary>
    /// Shows CHANGE PASSWORD: the member already has a password.
    /// </summary>
    [ObservableProperty] private bool _passwordExists;

    [ObservableProperty] private bool _hidePassword = true;
    [ObservableProperty] private bool _hideConfirmPassword = true;
    [ObservableProperty] private bool _isPasswordValid;
    [ObservableProperty] private bool _isConfirmPasswordValid;

    /// <summary>
    /// Empty once <see cref="EditUserProfile"/> has saved the profile, otherwise why it has not.
    /// </summary>
    [ObservableProperty] private string _errorMessage = string.Empty;

    /// <summary>
    /// The member being edited (at least CustID and CardNumber).
    /// </summary>
    public CardMemberUser Profile { get; set; }

    /// <summary>
    /// The phone number on file: keeping it is not a conflict with another member.
    /// </summary>
    public string OriginalPhone { get; set; }

    /// <summary>
    /// The member's current password, if any.
    /// </summary>
    public string PasswordNew { get; set; }

    /// <summary>
    /// True when the password meets the program's rules (LoadedData.MobilePasswordRegex).
    /// </summary>
    public bool ValidatePassword(string password)
    {
        if (string.IsNullOrEmpty(password))
            return false;

        // An empty rule accepts any non-empty password.
        return string.IsNullOrEmpty(LoadedData.MobilePasswordRegex) || Regex.IsMatch(password, LoadedData.MobilePasswordRegex);
    }

    /// <summary>
    /// Checks the form and saves it; the outcome is in <see cref="ErrorMessage"/>.
    /// </summary>
    public async Task EditUserProfile()
    {
        // Cleared first so that an old message cannot outlast a successful save.
        ErrorMessage = string.Empty;

        try
        {
            var input = new ProfileInput
            {
                CardNumber = Profile?.CardNumber ?? string.Empty,
                FirstName = FirstName?.Trim(),
                LastName = LastName?.Trim(),
                Gender = Profile?.Gender,
                PhoneNumber = PhoneNumber?.Trim(),
                Email = Email?.Trim(),
                Address = Address?.Trim(),
                City = City?.Trim(),
                State = State?.Trim(),
                Zip = Zip?.Trim(),
                BirthMonth = BirthdayMonth?.Trim(),
                BirthDay = BirthdayDay?.Trim(),
                Password = ShowPasswordFields ? Password : null,
                PasswordConfirm = ShowPasswordFields ? PasswordConfirm : null
            };

            string failMessage = string.Empty;
            int programId = StaticUtilities.StaticProgramIdInt;

            // The fourth argument skips the password checks when the fields are hidden. The fifth
            // is true when the phone is unchanged, so keeping one's own number is not a conflict.
            if (!InputValidator.InputIsValid(input, ref failMessage, ref programId, !ShowPasswordFields, input.PhoneNumber == OriginalPhone))
            {
                ErrorMessage = failMessage;
                return;
            }

            // A false result from the server gives the support message; an exception gives the
            // generic one below.
            if (!await SharedClient.UpdateCustomer(Profile?.CustID, input))
            {
                ErrorMessage = "Unable to update your information, Contact Support";
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
            ErrorMessage = "There has been an unexpected error. Try again later";
        }
    }

    /// <summary>
    /// Nothing to fetch. Returning true marks the view model loaded, so LoadData does not call this
    /// again.
    /// </summary>
    protected override Task<bool> _LoadData() => Task.FromResult(true);
}
