/*
 * Gates the tobacco and alcohol promotion pages behind age verification. A tobacco tap combines a
 * stored or online-fetched numeric status with a second status string and then opens a
 * verification stage, a certification page, a quiz page or the deals page. An alcohol tap checks a
 * device-stored flag and falls back to the same online lookup. If that still fails, it shows a
 * date-of-birth popup whose buttons call back into HandleViewPromos or HandleCancel.
 * LookUpAgeVerifiedStatus saves what it finds locally and sets the alcohol flag for any positive
 * status.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Maui.Alerts;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;

namespace Universal.Pages;

public partial class AgeRestrictedAll : ContentPage
{

    /// <summary>
    /// The same view model is handed to the verification pages pushed from here, so they can read
    /// the DestinationPage chosen on a tobacco tap.
    /// </summary>
    readonly AgeVerifyVM VM;
    public AgeRestrictedAll(AgeVerifyVM vm)
	{
		InitializeComponent();
        BindingContext = VM = vm;
    }

    /// <summary>
    /// The `as` cast yields null when the current shell is not an AppShell.
    /// </summary>
    AppShell _currentShell => Shell.Current as AppShell;

    /// <summary>
    /// The destination is "TobaccoManufacturerDeals" only when a Button's CommandParameter equals
    /// "digital coupons" ignoring case. Any other parameter, or a non-Button sender, gives
    /// "TobaccoOffers".
    /// </summary>
    private async void HandleTobaccoClicked(object sender, EventArgs e)
    {
        if (sender is Button b)
            if (b.CommandParameter?.ToString().ToLower() == "digital coupons")
                VM.DestinationPage = "TobaccoManufacturerDeals";
            else
                VM.DestinationPage = "TobaccoOffers";
        else
            VM.DestinationPage = "TobaccoOffers";

        VM.PopulateFromCardMemberUser();

        //check local storage eaiv status first
        TalrizoEAIVCust localEaivCust = StaticUtilities.GetUserEAIVInformation();

        // This 0 stands if the online lookup throws, and 0 always routes to the first verification
        // stage.
        int talrizoAVStatus = 0;
        if (localEaivCust != null)
            talrizoAVStatus = localEaivCust.eaiv_status;
        else
            try
            {
                //no LocalStorage talrizo eaiv info- check online
                talrizoAVStatus = await LookUpAgeVerifiedStatus();

            }
            catch { }
        var cyrotorAVStatus = await StaticUtilities.GetCYROTOREaivStatus(_currentShell);

        // Direct navigation needs both a status of 3 or more and the string "1". For example, a
        // status of 2 with "1" opens the quiz, and a status of 4 with "0" still goes to stage one.
        if (talrizoAVStatus < 3 || cyrotorAVStatus != "1")
        {
            if (cyrotorAVStatus != "1" || talrizoAVStatus == 0)
            {
                // Stage one receives both statuses so it can work out which checks remain.
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _currentShell.Navigation.PushAsync(new AgeVerifyStageOne(VM, talrizoAVStatus, cyrotorAVStatus));
                });
            }
            else if (talrizoAVStatus == 1)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _currentShell.Navigation.PushAsync(new TalrizoCertify(VM));
                });
            }
            else if (talrizoAVStatus == 2)
            {

                MainThread.BeginInvokeOnMainThread(() =>
                {
                    _currentShell.Navigation.PushAsync(new TalrizoIdentityQuiz(VM));
                });


            }
        }
        else
        {
            //already verifed, go to page
            if (VM.DestinationPage == "TobaccoManufacturerDeals")
                await VM.NavigateAsync(VM.DestinationPage);
            else
            {
                //Go to Talrizo Tobacco Deals page
                VM.IsWorking = true;
                // IsWorking is raised only for the awaited push to the Talrizo offers page.
                await _currentShell.Navigation.PushAsync(new TobaccoOffers(new ViewModels.TobaccoDealsVM()));
                VM.IsWorking = false;
            }

        }
        // Resets the busy flag on every path, including the branches that only queue a navigation
        // and return at once.
        VM.IsWorking = false;
        return;

    }

    /// <summary>
    /// Looks up the record by card and customer id, both converted from the shell's card member
    /// user. It returns the first row's eaiv_status, or 0 when there are no rows or any step
    /// throws, including a failed conversion.
    /// </summary>
    private async Task<int> LookUpAgeVerifiedStatus()
    {
        int result = 0;
        try
        {
            var dt = await SharedClient.SelectTalrizoEAIVCustByModel(new TalrizoEAIVCust
            {
                talrizo_eaiv_cust_id = 0,
                card_id = Convert.ToInt32(_currentShell.CardMemberUser.CardID),
                cust_id = Convert.ToInt32(_currentShell.CardMemberUser.CustID)
            });
            if (dt != null && dt.Rows.Count > 0)
            {
                result = Convert.ToInt32(dt.Rows[0]["eaiv_status"]);
                // Not awaited, so the caller gets the status without waiting for the local save.
                StaticUtilities.UpdateLocalTalrizoEaivStatus(_currentShell.CardMemberUser, result).SafeFireAndForget();

                // Any positive tobacco status also counts as alcohol verification, so later
                // alcohol taps skip the lookup.
                if (result > 0)
                {
                    App.DeviceSpecRepo.UpSertDeviceSpec("AlcoholAgeVerified", "YES");
                }
            }
        }
        catch { }
        return result;
    }
    private async void HandleAlcoholClicked(object sender, EventArgs e)
    {

        // Once the flag is "YES", the online lookup and the popup are skipped entirely.
        App.DeviceSpecRepo.TryGetDeviceSpecValue("AlcoholAgeVerified", out string alcoholVerified);
        if (alcoholVerified != "YES")
        {

            try
            {
                var result = await LookUpAgeVerifiedStatus();

                if (result > 0)
                {
                    alcoholVerified = "YES";
                }
            }
            catch
            {

            }

        }

        if (alcoholVerified != "YES")
        {
            //Warn user that they must age verify
            ButtonBehavior[] buttons = new ButtonBehavior[] {
                                new(text: "VIEW 21+ PROMOTIONS", action: new ButtonCallBack(HandleViewPromos), backgroundColor: Color.FromArgb("#404040"), textColor: Microsoft.Maui.Graphics.Colors.White),
                                new(text: "BACK", action: new ButtonCallBack(HandleCancel), backgroundColor: StaticUtilities.ppLight, textColor: Microsoft.Maui.Graphics.Colors.White)};

            var headerBackgroundColor = Color.FromArgb("#404040");
            var headerTextColor = Colors.White;
            int width = 300;
            Color messageBackgroundColor = Colors.White;
            Color messageTextColor = Colors.Black;

            // IncludeDateSelector adds the date-of-birth input. The outcome comes back through the
            // button callbacks, not through this method.
            ModalModel modalModel = new(title: "AGE VERIFY", message: $"Please Enter Your Date of Birth"
                    , buttons: buttons,
                    headerBackgroundColor: headerBackgroundColor,
                    headerTextColor: headerTextColor,
                    messageBackgroundColor: messageBackgroundColor,
                    messageTextColor: messageTextColor, width, 0)
            {
                CornerRadius = 35, MessageFontSize = 15, ButtonsPerLine = 1, IncludeDateSelector = true
            };

            try
            {
                Mopups.Services.MopupService.Instance.PushAsync(new UniPopup(modalModel), true);

            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
            }
        }
        else
        {
            //deals are already verified for alcohol, go to them
            MainThread.BeginInvokeOnMainThread(() =>
          {
              _currentShell.Navigation.PushAsync(new AlcoholDeals(new ViewModels.AlcoholDealsVM()));
          });
        }

    }

    /// <summary>
    /// With verified false, the default, it only shows a failure toast. With true, it stores the
    /// alcohol flag before opening the deals page, so later taps go straight through.
    /// </summary>
    public void HandleViewPromos(object sender, EventArgs e, bool verified = false)
    {
        if (!verified)
        {
            var toast = Toast.Make($"Unable to age verify for Alcohol promotions.", duration: CommunityToolkit.Maui.Core.ToastDuration.Long, textSize: 14);
            toast.Show();
            return;
        }
        else
        {
            var toast = Toast.Make($"You have been age verified for Alcohol promotions.", duration: CommunityToolkit.Maui.Core.ToastDuration.Long, textSize: 14);
            toast.Show();

            App.DeviceSpecRepo.UpSertDeviceSpec("AlcoholAgeVerified", "YES");

            MainThread.BeginInvokeOnMainThread(() =>
            {
                _currentShell.Navigation.PushAsync(new AlcoholDeals(new ViewModels.AlcoholDealsVM()));
            });
        }

    }

    /// <summary>
    /// Does nothing, unlike the two-parameter overload below, which pops this page.
    /// </summary>
    void HandleCancel(object sender, EventArgs e, bool verified = false)
    {
        //nothing to do
    }

    void HandleCancel(object sender, EventArgs e)
    {
        _currentShell.Navigation.PopAsync();

    }

    /// <summary>
    /// Clears the busy indicator whenever the page is shown again, for example after returning from
    /// a pushed page.
    /// </summary>
    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);
        VM.IsWorking = false; 
    }
}
