/*
 * _status starts as NeedsVerification, and OnAppearing replaces it with the member's fetched
 * status. While the lookup runs, Continue is hidden and a spinner shows, so the button cannot be
 * clicked mid-lookup. Without a CardMemberUser no lookup runs, and Continue keeps the
 * NeedsVerification default, which leads to AgeVerifyStageOne. The same AgeVerifyVM is passed on
 * to whichever verification page Continue opens.
 */
using Universal.Enums;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

// Opened by AgeRestrictedTalrizo's "21+ promo" button with the member's AgeVerifyVM: shows where the member stands in
// Talrizo age verification and continues the way NotificationDetails' P+ button does (offers once authenticated,
// otherwise the next verification step).
public partial class TalrizoAgeVerified : ContentPage
{
    private readonly AgeVerifyVM vm;
    private TalrizoEaivStatuses _status = TalrizoEaivStatuses.NeedsVerification;

    private AppShell _currentShell => Shell.Current as AppShell;

    public TalrizoAgeVerified(AgeVerifyVM vm)
    {
        this.vm = vm;

        InitializeComponent();

        // Where the verification pages go once the member is verified.
        vm.DestinationPage = "TobaccoOffers";

        // Appends to the label's own text; a missing member adds nothing.
        lblLoyaltyId.Text += _currentShell?.CardMemberUser?.CardNumber;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (_currentShell?.CardMemberUser == null)
            return;

        btnContinue.IsVisible = false;
        aiStatus.IsRunning = aiStatus.IsVisible = true;

        // This runs on every appearance, so coming back from a verification step fetches the
        // status again.
        _status = await StaticUtilities.GetTalrizoEaivStatus(_currentShell.CardMemberUser);

        aiStatus.IsRunning = aiStatus.IsVisible = false;

        if (_status == TalrizoEaivStatuses.Authenticated)
        {
            lblStatus.Text = "You have been age verified for 21+ promotions.";
            btnContinue.Text = "VIEW OFFERS";
        }
        else
        {
            lblStatus.Text = "Please verify your age to view 21+ promotions.";
            btnContinue.Text = "VERIFY AGE";
        }

        btnContinue.IsVisible = true;
    }

    private async void HandleContinueClick(object sender, EventArgs e)
    {
        switch (_status)
        {
            case TalrizoEaivStatuses.Authenticated:
                await Navigation.PushAsync(new TobaccoOffers(new TobaccoDealsVM()));
                break;
            case TalrizoEaivStatuses.Certified:
                await Navigation.PushAsync(new TalrizoIdentityQuiz(vm));
                break;
            case TalrizoEaivStatuses.Verified:
                await Navigation.PushAsync(new TalrizoCertify(vm));
                break;
            default:
                // Any other status, NeedsVerification included, starts at stage one with the
                // status as an int and the separately fetched CYROTOR status.
                string cyrotorAVStatus = await StaticUtilities.GetCYROTOREaivStatus(_currentShell);
                await Navigation.PushAsync(new AgeVerifyStageOne(vm, (int)_status, cyrotorAVStatus));
                break;
        }
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }
}
