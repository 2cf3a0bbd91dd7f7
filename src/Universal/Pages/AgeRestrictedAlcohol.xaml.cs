/*
 * Shows alcohol promotions only after the user has passed an age check, and remembers the result
 * on the device. When the page appears it reads a stored flag: if the flag is set, the promotions
 * panel is shown at once; if not, a popup asks for a date of birth. The popup's two buttons call
 * back into the page's handlers, which either close the page or save the flag, reveal the panel
 * and broadcast an age-verified message.
 */
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Mvvm.Messaging;
using Mopups.Services;
using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;

public partial class AgeRestrictedAlcohol : ContentPage
{
    AppShell _currentShell => Shell.Current as AppShell;
    readonly AgeVerifyVM VM;

    public AgeRestrictedAlcohol(AgeVerifyVM vm)
    {
        VM = vm;
        InitializeComponent();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Any stored value other than exactly "YES" leads to the prompt.
        App.DeviceSpecRepo.TryGetDeviceSpecValue("AlcoholAgeVerified", out string ageVerifiedForAlcohol);
        if (ageVerifiedForAlcohol != "YES")
        {
            ButtonBehavior[] buttons =
            [
                new ButtonBehavior("VIEW 21+ PROMOTIONS", HandleViewPromos, Color.FromArgb("#404040"), Colors.White),
                new ButtonBehavior("BACK", HandleCancel, StaticUtilities.ppLight, Colors.White)
            ];


            var modalModel = new ModalModel("AGE VERIFY", "Please Enter Your Date of Birth", buttons, Color.FromArgb("#404040"), Colors.White, Colors.White, Colors.Black, 300)
            {
                CornerRadius = 35,
                MessageFontSize = 15,
                ButtonsPerLine = 1,
                IncludeDateSelector = true
            };

            try
            {
                // The push is not awaited, so OnAppearing returns while the popup is still
                // opening.
                _ = MopupService.Instance.PushAsync(new UniPopup(modalModel));
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
            }
        }
        else
        {
            vslAlcohol.IsVisible = true;
        }
    }

    /// <summary>
    /// Three-parameter form matching the popup button callbacks; the verified flag is ignored and
    /// the page is always closed.
    /// </summary>
    public void HandleCancel(object sender, EventArgs e, bool verified = false)
    {
        _currentShell.Navigation.PopAsync();
    }
    public void HandleViewPromos(object sender, EventArgs e, bool verified = false)
    {

        // A failed check closes the page without saving anything, so the prompt returns on the
        // next visit.
        if (!verified)
        {
            Toast.Make("Unable to age verify for Alcohol promotions.", ToastDuration.Long, 14).Show();
            _currentShell.Navigation.PopAsync();
            return;
        }
        Toast.Make("You have been age verified for Alcohol promotions.", ToastDuration.Long, 14).Show();

        // Saving "YES" makes later visits skip the popup and show the panel directly.
        App.DeviceSpecRepo.UpSertDeviceSpec("AlcoholAgeVerified", "YES");
        vslAlcohol.IsVisible = true;

        _ = WeakReferenceMessenger.Default.Send(new AgeVerifiedMessage());
    }

    /// <summary>
    /// Same pop behaviour for a plain two-argument event handler.
    /// </summary>
    private void HandleCancel(object sender, EventArgs e)
    {
        _currentShell.Navigation.PopAsync();
    }
}
