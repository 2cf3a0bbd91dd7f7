/*
 * Handles the sign-in page: a tap authenticates through the shared view model, may fall back to an
 * alternate authentication for one program id, then sends the user to registration, to profile
 * editing, or on to completing sign-in, depending on which member fields came back. The IsWorking
 * flag on the static view model blocks overlapping attempts. It is cleared when an attempt
 * finishes and whenever the page is navigated to. Password recovery opens either an in-app page or
 * a web view, depending on whether the loaded registration fields require a password.
 */
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;
using static Universal.Utilities.InputValidator;

namespace Universal.Pages;

public partial class SignIn : ContentPage
{
    /// <summary>
    /// Captured when the page is constructed, so shell navigation here uses the shell that was
    /// current at that moment.
    /// </summary>
    private AppShell _currentShell = Shell.Current as AppShell;

	/// <summary>
	/// Static, so each newly constructed page replaces the instance that every SignIn page reads.
	/// </summary>
	public static SignInVM SignInVM { get; private set; }

    public SignIn(SignInVM vm)
    {
        InitializeComponent();
        SignInVM = vm;
        BindingContext = SignInVM;

    }

    public async void SignIn_Tapped(object sender, EventArgs e)
    {
        // A second tap while an attempt is still running is ignored.
        if (SignInVM.IsWorking)
        {
            return;
        }

        lInvalidLogin.IsVisible = false;
        SignInVM.IsWorking = true;

        bool isValid = await SignInVM.AuthenticateUser();

        // The alternate route is tried only when the first check fails and the program id equals
        // 1982. If it succeeds but reports missing profile input, the user goes to registration
        // with that input instead of finishing sign-in.
        if (!isValid && StaticUtilities.StaticProgramIdInt == 1982)
        {
            isValid = await SignInVM.AlternateAuthentication();

            if (isValid)
            {
                ProfileInput pIn = SignInVM.CheckAndRequestAdditionalInfo();
                if(pIn is not null)
                {
                    SignInVM.IsWorking = false;
                    await SignInVM.NavigateAsync(new Register(new RegisterVM(), pIn));
                    return;
                }
            }
        }

        if (!isValid)
        {
            lInvalidLogin.IsVisible = true;
        }
        else
        {
            // Example: a CustID that is empty or "0" leads to registration, and a CustID such as
            // "42" with no last name opens profile editing. Only when both are present does
            // sign-in complete.
            bool needInformation = true;

            CardMemberUser currentMember = SignInVM.CardMemberUser;
            //User has no data returned
            if (string.IsNullOrEmpty(currentMember.CustID) ||
                currentMember.CustID == "0")
            {
                // New User Path
                RegisterUser(currentMember.CardNumber);
            }
            //User has no last name returned
            else if (string.IsNullOrEmpty(currentMember.LastName))
            {
                //CustID exists so we need their profile
                EditUserProfile(currentMember.CustID, currentMember.CardNumber);
            }
            else
            {
                needInformation = false;
            }

            if (!needInformation)
            {
                bool loginSuccess = await SignInVM.CompleteSignIn();
                if (loginSuccess)
                {
                    _currentShell.ClearNavigationStack();
                }
                else
                {
                    lInvalidLogin.IsVisible = true;
                }
            }
        }

        SignInVM.IsWorking = false;
    }

    private void RegisterUser(string CardNumber)
    {
        RegisterVM RVM = new RegisterVM
        {
            HasPhysicalCards = false,
            CardNumber = CardNumber,
            PhoneNumber = (SignInVM.UserNameInput?.Length <= 10) ? SignInVM.UserNameInput : ""
        };

        _ = _currentShell.Navigation.PushAsync(new Register(RVM));
    }

    private void EditUserProfile(string CustID, string CardNumber)
    {
        EditProfileVM EPVM = new EditProfileVM()
        {
            //We put the cell number entered in
            PhoneNumber = SignInVM.UserNameInput,
            OriginalPhone = SignInVM.UserNameInput,
            Profile = new CardMemberUser
            {
                CustID = CustID,
                CardNumber = CardNumber
            }
        };

        _ = _currentShell.Navigation.PushAsync(new EditProfile(EPVM, cbRememberMe.IsChecked));
    }

    public void ForgotPassword_Tapped(object sender, TappedEventArgs e)
    {
        DataLoader.LoadRegistrationFields().GetAwaiter().GetResult();
        bool isManaged = false;
        // Recovery counts as managed when the loaded fields mark the password as required. In that
        // case the reset goes through a web page rather than the in-app ForgotPassword page.
        if (InputField.ContainsKey(ReqType.Password) &&
            InputField[ReqType.Password].IsRequired)
        {
            isManaged = true;
        }
        
        if (isManaged)
        {
            SendToWebView();
        }
        else
        {
            _ = _currentShell.Navigation.PushAsync(new ForgotPassword());
        }
    }

    public async Task SendToWebView()
    {
        string prgId = StaticUtilities.StaticProgramIdString;

        // The URL is the password-manager base followed by
        // "RequestResetPasswordCodeByProgram?ProgramId=" and the program id. If it does not parse
        // as an absolute URI, no page is opened.
        System.Text.StringBuilder returnUrl = new System.Text.StringBuilder(SharedClient._passwordManager);
        returnUrl.Append("RequestResetPasswordCodeByProgram?");
        returnUrl.Append("ProgramId=").Append(prgId);

        if (Uri.TryCreate(returnUrl.ToString(), UriKind.Absolute, out Uri uri))
            _ = Navigation.PushAsync(new Pages.WebView(uri, "Forgot Password"));
    }

    public void CreateAccount_Tapped(object sender, TappedEventArgs e)
    {
        _ = _currentShell.Navigation.PushAsync(new Register(new RegisterVM()));
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        _currentShell.Navigation.RemovePage(this);
    }

    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        // Clearing the flag here means a busy state from an earlier attempt cannot block sign-in
        // when the user returns to the page.
        SignInVM.IsWorking = false;

        await SignInVM.LoadData();
    }

    private void LayoutClicked(object sender, TappedEventArgs e)
    {
        if (sender is Layout layout)
        {
            // The tap parameter names the checkbox to toggle inside the tapped layout. If no
            // CheckBox matches that name, nothing changes.
            string param = e.Parameter.ToString();
            if (layout.FindByName(param) is CheckBox cb)
            {
                cb.IsChecked = !cb.IsChecked;
            }
        }

    }
}
