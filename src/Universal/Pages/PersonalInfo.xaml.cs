/*
 * Displays the card member's personal details from the current AppShell, binding a PersonalInfoVM
 * built from its CardMemberUser at construction and rebuilding it each time the page appears while
 * signed in. On navigation while signed out it pushes a UniPopup with sign-in and go-back buttons
 * wired to the page's handlers. Editing splits the stored birthdate into month and day, copies the
 * profile into an EditProfileVM and pushes EditProfile on the shell's navigation stack.
 */
using Mopups.Services;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

public partial class PersonalInfo : ContentPage
{
	/// <summary>
	/// Re-reads Shell.Current on every access and yields null when the current shell is not an
	/// AppShell.
	/// </summary>
	public AppShell _currentShell => Shell.Current as AppShell;
	PersonalInfoVM _VM;
	
	public PersonalInfo()
	{
		InitializeComponent();

		// The constructor dereferences the shell without a null check, so Shell.Current must
		// already be an AppShell here.
		BindingContext = _VM = new(_currentShell.CardMemberUser);
	}

	async void HandleSignIn(object sender, EventArgs e)
	{
        await _currentShell.Navigation.PushAsync(new SignInRegisterBase());
    }
    public void HandleCancel(object sender, EventArgs e)
    {
        _currentShell.Navigation.PopAsync();
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        _currentShell.Navigation.RemovePage(this);
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        if (!_currentShell.SignedIn)
        {

            ButtonBehavior[] buttons =
            [
                new ButtonBehavior("SIGN IN", HandleSignIn, StaticUtilities.ppLight, Colors.White),
                new ButtonBehavior("GO BACK TO APP", HandleCancel, Colors.WhiteSmoke, Colors.Black)
            ];

            ModalModel modalDetails = new("PERSONAL INFO", "Please sign in to view", buttons, Color.FromArgb("#404040"), Colors.White, Colors.White, Colors.Black, 300);
            modalDetails.CornerRadius = 35;
            modalDetails.MessageFontSize = 15;
            modalDetails.ButtonsPerLine = 1;

            try
            {
                // The push is not awaited, so the catch only sees exceptions raised before
                // PushAsync returns its task.
                MopupService.Instance.PushAsync(new UniPopup(modalDetails), true);
            }
            catch(Exception ex)
            {
                StaticUtilities.DebugMessage(ex);
            }

        }
    }

    /// <summary>
    /// These two overloads navigate through the page's own Navigation rather than the shell's.
    /// </summary>
    void HandleSignIn(object sender, EventArgs e, bool verified = false)
    {
        Navigation.PushAsync(new SignInRegisterBase());
    }
    public void HandleCancel(object sender, EventArgs e, bool verified = false)
    {
        Navigation.PopAsync();
    }

    public void HandleEdit(object sender, EventArgs e)
    {
        var user = _currentShell.CardMemberUser;
        string month = "";
        string day = "";
        // Without a user the method returns and no edit page is pushed.
        if (user == null)
            return;

        if (!string.IsNullOrEmpty(user.Birthdate))
        {
            // For "4/2/1990" this gives month "4" and day "2"; for "3/14/1001 12:00:00 AM" the
            // third part's first token is "1001", so month and day stay empty.
            var split = user.Birthdate.Split("/");
            if (split.Length > 1)
            {
                bool isEmptyDay = false;
                if (split.Length == 3)
                {
                    if (split[2].Split(" ")[0] == "1001")
                        isEmptyDay = true;
                }

                if (!isEmptyDay)
                {
                    month = split[0];
                    day = split[1];
                }
            }
        }

        EditProfileVM editProfileVM = new EditProfileVM()
        {
            FirstName = user.FirstName,
            LastName = user.LastName,
            Address = user.Address1,
            City = user.City,
            Email = user.Email,
            State = user.State,
            PhoneNumber = user.PhoneNumber,
            Zip = user.Zip,
            BirthdayDay = day,
            BirthdayMonth = month,
            OriginalPhone = user.PhoneNumber,
            Profile = user,
            PasswordNew = user.Password,
            PasswordExists = string.IsNullOrEmpty(user.Password) ? false : true
        };

        _currentShell.Navigation.PushAsync(new EditProfile(editProfileVM, true));
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Rebuilding the view model here makes the bindings reflect the shell's current
        // CardMemberUser each time the page reappears.
        if (_currentShell != null && _currentShell.SignedIn)
        {
            var info = _currentShell.CardMemberUser;
            _VM = new PersonalInfoVM(info);
            BindingContext = _VM;
        }
    }

}
