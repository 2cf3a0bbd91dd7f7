/*
 * Collects a star rating, a comment and a contact email, and sends them with device and account
 * details as a feedback email record. The constructor fills in the email from the signed-in
 * AppShell user. It also builds five tappable star images that share one command; that command
 * sets SelectedStars and repaints the stars through UpdateStars. SubmitFeedback validates the
 * input, builds the message, hands it to SharedClient.InsertEmail on a background thread, thanks
 * the user and clears the navigation stack.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using System.Diagnostics;
using Universal.Models;
using Universal.WebClients;
using Universal.Utilities;

namespace Universal.Pages;

public partial class Feedback : ContentPage
{
    /// <summary>
    /// Count of lit stars. It starts at 5 so a full rating shows before any tap, and star taps set
    /// it to a value from 1 to 5.
    /// </summary>
    public int SelectedStars { get; set; } = 5;
    private Command<int> selectStarCommand;
    private CardMemberUser profile;
    private List<Image> starImages = new List<Image>();
    /// <summary>
    /// Reads Shell.Current on each access. The `as` cast yields null when the shell is not an
    /// AppShell, so every member access through it would throw.
    /// </summary>
    private AppShell _currentShell => Shell.Current as AppShell;

    public Feedback()
	{
		InitializeComponent();
        // Only signed-in users get their email filled in. Otherwise profile stays null and
        // SubmitFeedback sends a blank name and phone.
        if (_currentShell.SignedIn)
        {
            profile = _currentShell.CardMemberUser;
            if (profile != null)
            {
                feedbackEmail.Text = profile.Email;
            }
        }
        else
        {
            profile = null;
            feedbackEmail.Text = "";
        }
        // Each star passes its 1-based position as the parameter, so tapping the third star sets
        // SelectedStars to 3.
        selectStarCommand = new Command<int>(starCount =>
        {
            SelectedStars = starCount;
            UpdateStars();
        });
        // The loop index is also the grid column, so the stars sit left to right in columns 0 to
        // 4.
        for (int i = 0; i < 5; i++)
        {
            var starImage = new Image
            {
                Source = "favorite_inactive.png",
                VerticalOptions = LayoutOptions.Center,
                GestureRecognizers = { new TapGestureRecognizer { Command = selectStarCommand, CommandParameter = i + 1 } }
            };

            starImages.Add(starImage);
            gdStars.Children.Add(starImage);
            gdStars.SetColumn(starImage, i);
        }

        // Paints the starting state, so all five stars show as active for the default of 5.
        UpdateStars();
    }

    /// <summary>
    /// A star is lit when its index is below SelectedStars; with 2, indexes 0 and 1 are active and
    /// 2 to 4 are inactive.
    /// </summary>
    private void UpdateStars()
    {
        for (int i = 0; i < 5; i++)
        {
            if (i < SelectedStars)
            {
                starImages[i].Source = "favorite_active.png";
            }
            else
            {
                starImages[i].Source = "favorite_inactive.png";
            }
        }
    }

    private async void SubmitFeedback(object sender, EventArgs e)
    {
        int rating = SelectedStars;
        string comments = edtComments.Text;
        // A missing rating, empty comments, or an empty or invalid email shows a toast and returns
        // without sending anything.
        if (rating == 0 || string.IsNullOrEmpty(comments) || string.IsNullOrEmpty(feedbackEmail.Text) || !Utilities.Extensions.IsEmailValid(feedbackEmail.Text))
        {
            var errorToast = Toast.Make("Please enter a star rating, message, and a valid email for feedback.",
                    ToastDuration.Short,
                    14);
            await errorToast.Show();
            return;
        }

        #region Email Send
        string name = profile == null ? "" : profile.FirstName.ToTitleCase() + " " + profile.LastName.ToTitleCase();
        string phone = profile == null ? "" : profile.PhoneNumber;
        string email = feedbackEmail.Text;
        string toEmail = LoadedData.FeedbackEmail;
        string deviceId = _currentShell.DeviceId.ToString();
        string platform = DeviceInfo.Current.Platform.ToString();
        string manufacturer = DeviceInfo.Manufacturer;
        string model = DeviceInfo.Model;
        string deviceName = DeviceInfo.Name;
        string version = DeviceInfo.VersionString;
        string osVersion = DeviceInfo.Platform + " " + DeviceInfo.VersionString;
        var subject = "Feedback from User via " + AppInfo.Current.Name + " Mobile App";
        string BodyText =
            $"Device ID: {deviceId}\n" +
            $"App Version: {StaticUtilities.AppVersion} {platform}\n" +
            $"Account Id: {StaticUtilities.StaticAccountIdString}\n" +
            $"Manufacturer: {manufacturer}\n" +
            $"Model ID: {model}\n" +
            $"Version: {version}\n" +
            $"OS Version: {osVersion}\n" +
            $"Name: {name}\n" +
            $"Phone: {phone}\n" +
            $"Email: {email}\n" +
            $"Rating: {rating} stars\n" +
            $"Comments: {comments}\n";

        Models.Email emailModel = new Models.Email
        {
            DeviceId = deviceId,
            UserName = name,
            UserPhone = phone,
            UserEmail = feedbackEmail.Text,
            EmailType = 3,
            CompanyId = StaticUtilities.StaticAccountIdInt,
            RecipientAddress = toEmail,
            SubjectLine = subject,
            BodyText = BodyText
        };
        // While a debugger is attached, the configured LoadedData.FeedbackEmail recipient is
        // replaced with a fixed test address.
        if (Debugger.IsAttached)
        {
            emailModel.RecipientAddress = "dev.tester@feedback.example";
        }
        // Runs the send off the UI thread and awaits it, so the thank-you toast appears only after
        // InsertEmail returns.
        await Task.Run(() =>
        {
            SharedClient.InsertEmail(emailModel);
        });
        #endregion

        var toast = Toast.Make("Thank you for your feedback.",
                    ToastDuration.Short,
                    14);
        await toast.Show();

        _currentShell.ClearNavigationStack();
    }

    public void PhoneHelp_Clicked(object sender, EventArgs e)
    {
        if (PhoneDialer.Default.IsSupported)
        {
            // Dials whatever number is shown as the button's text. On devices without a dialer the
            // tap does nothing.
            PhoneDialer.Default.Open(btnCallCS.Text);
        }
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        // Removes this page from the navigation stack directly instead of popping it.
        _currentShell.Navigation.RemovePage(this);
    }
}
