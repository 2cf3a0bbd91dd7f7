/*
 * Collects which tobacco offers the user wants plus a consent checkbox, validates them, saves the
 * choices locally and sends them to the server before moving to the identity quiz. HandleSubmit
 * clears old errors and calls ValidateTalrizoConsent; only an empty result lets
 * SubmitCertifyConsentInformation run. That method builds a comma-separated code list, stores
 * status and list as device specs, updates the customer record through SharedClient and pushes
 * TalrizoIdentityQuiz with the same view model. Cancel and the hardware back button both reset
 * navigation to AgeRestrictedAll.
 */
using System.Text;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;
using Universal.WebClients;

namespace Universal.Pages;

public partial class TalrizoCertify : ContentPage
{
    readonly AgeVerifyVM VM;
    AppShell? _currentShell => Shell.Current as AppShell;


    public string AccountRetailerName => StaticUtilities.StaticAccountRetailerName;
    public string ConsentMessage => $"By clicking SUBMIT, I consent to {AccountRetailerName} selling my personal information "
        + "(such as name, date of birth, email, etc.) to Talrizo's tobacco operating companies including Phillip Morris USA Inc, "
        + "U.S. Smokeless Tobacco Company, John Middleton Co., Helix Innovations, and their affiliates, "
        + "so that I may receive their marketing or other communications";

    public TalrizoCertify(AgeVerifyVM vm)
    {
        VM = vm;
        InitializeComponent();
        // The page is its own binding context, so XAML bindings resolve to ConsentMessage and
        // AccountRetailerName here rather than to the view model.
        BindingContext = this;
    }
    private void HandleSubmit(object? sender, EventArgs e)
    {
        // Hiding the label first keeps a previous message from staying on screen after a valid
        // submit.
        lblConsentErrors.IsVisible = false;
        var errors = ValidateTalrizoConsent();
        if (errors.Length > 0)
        {
            lblConsentErrors.Text = errors;
            lblConsentErrors.IsVisible = true;
            return;
        }

        SubmitCertifyConsentInformation();
    }

    /// <summary>
    /// Returns an empty string when input is valid; when both checks fail the two messages are
    /// joined by a newline, giving a two-line error.
    /// </summary>
    private string ValidateTalrizoConsent()
    {
        var sb = new StringBuilder();

        if (!cbxCigarettes.IsChecked && !cbxCigars.IsChecked
            && !cbxDip.IsChecked && !cbxSnus.IsChecked && !cbxOralNicotine.IsChecked)
        {
            _ = sb.Append("Please check at least one tobacco offer");
        }

        if (!cbxConsent.IsChecked)
        {
            if (sb.Length > 0)
            {
                _ = sb.Append('\n');
            }
            _ = sb.Append("Please check consent box");
        }

        return sb.ToString();
    }
    /// <summary>
    /// The work runs on a pool thread, so every UI change from here goes through MainThread.
    /// </summary>
    private async void SubmitCertifyConsentInformation() => await Task.Run(async () =>
   {
       try
       {
           var preferences = new StringBuilder();

           if (cbxCigarettes.IsChecked)
           {
               _ = preferences.Append("7262");
           }

           if (cbxCigars.IsChecked)
           {
               // A comma is added only when a code is already present, so checking just cigars and
               // snus gives "7263,7265" with no leading or trailing comma.
               if (preferences.Length > 0)
               {
                   _ = preferences.Append(",");
               }
               _ = preferences.Append("7263");
           }

           if (cbxDip.IsChecked)
           {
               if (preferences.Length > 0)
               {
                   _ = preferences.Append(",");
               }
               _ = preferences.Append("7264");
           }

           if (cbxSnus.IsChecked)
           {
               if (preferences.Length > 0)
               {
                   _ = preferences.Append(",");
               }
               _ = preferences.Append("7265");
           }

           if (cbxOralNicotine.IsChecked)
           {
               if (preferences.Length > 0)
               {
                   _ = preferences.Append(",");
               }
               _ = preferences.Append("8437");
           }

           // The local status value matches eaiv_status set on the model below.
           _ = App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVStatus", "2");
           _ = App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVTobaccoResponses", preferences.ToString());

           TalrizoEAIVCust talrizo = StaticUtilities.GetUserEAIVInformation();
           talrizo.eaiv_status = 2;
           talrizo.channel = "MOBILE";
           talrizo.insert_user = "SymeVel";
           talrizo.last_modified_user = "SymeVel";
           talrizo.account_id = StaticUtilities.StaticAccountIdInt;
           talrizo.dob = talrizo.dob.StandardizeYYYYMMDD();

           var CustomerResult = await SharedClient.UpdateTalrizoEAIVCustByModel(talrizo).ConfigureAwait(false);

           // Only a negative result counts as failure; zero or any positive value moves on to the
           // quiz.
           if (CustomerResult < 0)
           {
               FailedSubmission();
           }
           else
           {
               await MainThread.InvokeOnMainThreadAsync(() => _currentShell.Navigation.PushAsync(new TalrizoIdentityQuiz(VM)));
           }
       }
       catch (Exception)
       {
           // Any exception during saving, the update call or navigation ends here with the same
           // generic message.
           FailedSubmission();
        }
   });

    private void FailedSubmission() => MainThread.BeginInvokeOnMainThread(() =>
    {
        lblConsentErrors.Text = "Unexpected error occurred.\nPlease try again later.";
        lblConsentErrors.IsVisible = true;
    });
    private void HandleCancel(object? sender, EventArgs e) => MainThread.BeginInvokeOnMainThread(() =>
    {
        // Clearing the stack first means going back from AgeRestrictedAll cannot return to this
        // page.
        _currentShell.ClearNavigationStack();
        _ = _currentShell.Navigation.PushAsync(new AgeRestrictedAll(VM), true);
    });

    protected override bool OnBackButtonPressed()
    {
        HandleCancel(null, null);
        // Returning true consumes the press so the default back navigation does not also run.
        return true;
    }


    private void HandleClear(object? sender, EventArgs e)
    {
        cbxTobacco.IsChecked = false;

        cbxCigarettes.IsChecked = false;
        cbxCigars.IsChecked = false;
        cbxDip.IsChecked = false;
        cbxSnus.IsChecked = false;
        cbxOralNicotine.IsChecked = false;
        cbxAlcohol.IsChecked = false;
        cbxLottery.IsChecked = false;
        cbxConsent.IsChecked = false;
    }

    public void TobaccoClicked(object sender, CheckedChangedEventArgs e)
    {
        var tobacco = e.Value;
        // Chained assignment copies the master box's new value to all five offers, so checking it
        // selects every offer and unchecking clears them all.
        cbxCigarettes.IsChecked =
        cbxCigars.IsChecked =
        cbxDip.IsChecked =
        cbxSnus.IsChecked =
        cbxOralNicotine.IsChecked = tobacco;

    }
}
