/*
 * Signs a loyalty member in by normalizing the typed user name and password, checking them with
 * the remote web client, and then recording the sign-in for the device. AuthenticateUser, or
 * AlternateAuthentication for one program, fills CardMemberUser. CheckAndRequestAdditionalInfo and
 * CompleteSignIn only read it, so they must run after a successful authentication. When RememberMe
 * is set, credentials are also encrypted and saved locally, and the shell is told about the new
 * member.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using PatronPoints.Net;
using Universal.Models;
using Universal.Utilities;

namespace Universal.ViewModels;

public partial class SignInVM : BaseVM
{
    [ObservableProperty] private string _userNameInput;
    [ObservableProperty] private string _passwordInput;
    [ObservableProperty] private bool _rememberMe;
    
    /// <summary>
    /// Trimmed, normalized copies written by ValidateUserInputs; AlternateAuthentication reads them
    /// without refreshing, so it sees the values from the last AuthenticateUser call.
    /// </summary>
    private string _userName;
    private string _password;

    [ObservableProperty] private bool _testMode;

    public CardMemberUser CardMemberUser { get; private set; }

    public SignInVM()
    {
        TestMode = LoadedData.TestUserLogin;
        RememberMe = true;
    }

    protected override async Task<bool> _LoadData()
    {
        return true;
    }

    public async Task<bool> AuthenticateUser()
    {
        // Cleared first so a rejected attempt leaves no earlier member for
        // CheckAndRequestAdditionalInfo or CompleteSignIn to use.
        CardMemberUser = null;

        if (!ValidateUserInputs())
        {
            return false;
        }

        // CardPrefix holds one prefix per line; StringSplitOptions.None keeps empty entries, and
        // an empty prefix passes the StartsWith check for any card number.
        string[] prefixes = LoadedData.CardPrefix.Split(new[] { "\n" }, StringSplitOptions.None);

        var request = new ValidateCardRequest()
        {
            LastName = _password,
            Password = _password,
            UseLastName = LoadedData.TestUserLogin
        };

        // A 10-character name is sent as AlternateId along with every prefix and skips the local
        // checks; any other length must be in ValidCardLengths and start with one of the prefixes
        // before the request is sent.
        if (_userName.Length == 10)
        {
            request.CardNumberPrefixes = prefixes.ToList();
            request.AlternateId = _userName;
        }
        else
        {
            if (!LoadedData.ValidCardLengths.Contains(_userName.Length))
            {
                return false;
            }

            if (!prefixes.Any(_userName.StartsWith))
            {
                return false;
            }

            request.CardNumber = _userName;
        }

        try
        {
            CardMemberUser = await WebClients.SharedClient.ValidatePostGresCredentialsPreCheck(request);

            // When the returned last name differs from the entered text, ignoring case, the
            // entered text is kept as Password, which CompleteSignIn later encrypts into
            // EncryptedPasswordNew.
            if (CardMemberUser.LastName.ToLower() != _password.ToLower())
            {
                CardMemberUser.Password = _password;
            }
        }
        catch (Exception e)
        {
            StaticUtilities.DebugMessage(e);
            return false;
        }
     
        // Success needs a non-empty CardNumber; any exception is logged and reported as false.
        return !string.IsNullOrEmpty(CardMemberUser?.CardNumber);
    }

    public async Task<bool> AlternateAuthentication()
    {
        // Runs only when StaticProgramIdInt is 1982 and the stored user name has exactly 10
        // characters.
        if (string.IsNullOrEmpty(_userName) || string.IsNullOrEmpty(_password) ||
            StaticUtilities.StaticProgramIdInt != 1982 || _userName.Length != 10)
        {
            return false;
        }

        try
        {
            CardMemberUser = await WebClients.SharedClient.GetCustomerAnyProgram(_userName, _password);
        }
        catch (Exception e)
        {
            StaticUtilities.DebugMessage(e.Message);
        }

        if (string.IsNullOrEmpty(CardMemberUser?.CardNumber))
        {
            return false;
        }

        // The 10-character user name is stored as the member's phone number.
        CardMemberUser.PhoneNumber = _userName;
        return true;
    }

    public ProfileInput CheckAndRequestAdditionalInfo()
    {
        if (CardMemberUser == null)
        {
            return null;
        }

        // Expects month/day/year, with the year possibly followed by a space and more text, e.g.
        // "4/9/1001 0:00" gives the year part "1001". With fewer than two parts, both birth fields
        // stay empty.
        string[] dates = CardMemberUser.Birthdate?.Split("/") ?? Array.Empty<string>();
        string birthMonth = "";
        string birthDay = "";

        if (dates != null && dates.Length > 1)
        {
            bool ignoreBirthdate = false;
            if (dates.Length == 3)
            {
                // Ignore the birthdate if the year is 1001
                if (dates[2].Split(" ")[0] == "1001")
                {
                    ignoreBirthdate = true;
                }
            }

            if (!ignoreBirthdate)
            {
                birthMonth = dates[0];
                birthDay = dates[1];
            }
        }

        var input = new ProfileInput()
        {
            CardNumber = "",
            Email = CardMemberUser.Email ?? string.Empty,
            FirstName = CardMemberUser.FirstName ?? string.Empty,
            LastName = CardMemberUser.LastName ?? string.Empty,
            Gender = "",
            Address = CardMemberUser.Address1 ?? string.Empty,
            City = CardMemberUser.City ?? string.Empty,
            State = CardMemberUser.State ?? string.Empty,
            Zip = CardMemberUser.Zip ?? string.Empty,
            PhoneNumber = CardMemberUser.PhoneNumber ?? string.Empty,
            BirthDay = birthDay ?? string.Empty,
            BirthMonth = birthMonth ?? string.Empty
        };

        string dummy = "";
        int programId = StaticUtilities.StaticProgramIdInt;
     
        // A null return means the profile passed validation; otherwise the prefilled input is
        // returned for the user to complete. The ref arguments are local copies, so the static
        // program id itself is never passed by reference.
        if (InputValidator.InputIsValid(input, ref dummy, ref programId, false, false))
        {
            return null;
        }

        return input;
    }

    public async Task<bool> CompleteSignIn()
    {
        if (CardMemberUser == null)
        {
            return false;
        }

        try
        {
            var deviceLoyaltyMember = new DeviceLoyaltyMember()
            {
                DeviceId = _currentShell.DeviceId,
                LoyaltyNumber = CardMemberUser.CardNumber,
                SignInDate = DateTime.Now,
                Active = true
            };

            int count = await WebClients.SharedClient.SignInDeviceLoyaltyMember(deviceLoyaltyMember);

            // A count below 1 means no existing row was updated, so a new record is inserted
            // instead.
            if (count < 1)
            {
                await WebClients.SharedClient.InsertDeviceLoyaltyMember(deviceLoyaltyMember);
            }
        }
        catch (Exception e)
        {
            StaticUtilities.DebugMessage(e.Message);
            return false;
        }

        if (RememberMe)
        {
            try
            {
                // Any current session is signed out before the new credentials are saved, but only
                // on the RememberMe path.
                if (_currentShell.SignedIn)
                {
                    _currentShell.OnSignOut();
                }

                await App.DeviceLoyaltyMemberRepo.SaveDeviceLoyaltyMember(new Universal.SqliteEntities.DeviceLoyaltyMember()
                {
                    LoyaltyNumber = CardMemberUser.CardNumber,
                    EncryptedPassword = Encryption.Encrypt(CardMemberUser.LastName),
                    EncryptedPasswordNew = Encryption.Encrypt(CardMemberUser.Password)
                });
            }
            catch (Exception e)
            {
                StaticUtilities.DebugMessage(e.Message);
                return false;
            }
        }

        // Reached only after the server record and, with RememberMe, the local save have both
        // succeeded.
        _currentShell.OnSignIn(CardMemberUser);
     
        StaticUtilities.RegisterDigitalDataEvent("Loyalty Sign In", _currentShell, "", "", "", "");

        return true;
    }

    private bool ValidateUserInputs()
    {
        _userName = UserNameInput?.Trim() ?? string.Empty;
        _password = PasswordInput?.Trim() ?? string.Empty;

        if (string.IsNullOrEmpty(_userName) || string.IsNullOrEmpty(_password))
        {
            return false;
        }

        // Names longer than 18 characters are cut to 18; a 16-character name with this prefix is
        // cut to 15.
        if (_userName.Length > 18)
        {
            _userName = _userName[..18];
        }
        else if (_userName.StartsWith("639471316") && _userName.Length == 16)
        {
            _userName = _userName.Remove(15);
        }
        else
        {
            if (StaticUtilities.StaticProgramIdSecondInt == 676)
            {
                if (_userName.Length is 6 or 7)
                {
                    // Example: "123456" becomes "2030" + "0000123456", 14 characters, and the
                    // method returns at once so the next rule is skipped.
                    _userName = "2030" + _userName.PadLeft(10, '0');
                    return true;
                }
            }

            if (!_userName.StartsWith("2087") && _userName.Length < 10)
            {
                // Example: "12345" becomes "208700000" + "000012345", 18 characters. Names of 10
                // or more characters are left as they are, so AuthenticateUser still treats 10
                // characters as an AlternateId.
                _userName = "208700000" + _userName.PadLeft(9, '0');
            }
        }
        return true;
    }
}
