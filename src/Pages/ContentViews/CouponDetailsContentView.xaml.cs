using Universal.Enums;
using Universal.Events;
using Universal.Models;
using Universal.ViewModels;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;
using Universal.Utilities;
using Universal.WebClients;
using CommunityToolkit.Mvvm.Messaging;
using Plugin.Maui.ScreenSecurity;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices.Sensors;

namespace Universal.Pages.ContentViews;

public partial class CouponDetailsContentView : ContentView
{
    private BarcodeGeneratorView barcode;

    private AppShell? _currentShell => Shell.Current as AppShell;

    public CouponDetailsContentView()
    {
        InitializeComponent();
    }

    // ------------------------------------------------------------------------
    // INITIALIZATION
    // ------------------------------------------------------------------------
    public void SetCouponDetailsVM(CouponDetailsContentVM vm)
    {
        this.BindingContext = CouponDetailsVM = vm;

        if (CouponDetailsVM.IsCouponAvailable())
        {
            AddUseCouponButton();
        }
    }

    public CouponDetailsContentVM CouponDetailsVM { get; private set; }

    // ------------------------------------------------------------------------
    // USE COUPON
    // ------------------------------------------------------------------------
    private async void PromptUseCoupon(object sender, EventArgs e)
    {
        // Prompt before using coupon
        if (await Application.Current.Windows[0].Page.DisplayAlert(
            "Use Coupon?",
            $"You will only have {CouponDetailsVM.MinutesRemaining} minutes to present coupon to the cashier.\n\n" +
            $"Once you select 'Use Now' the timer will start.\n\nAre you sure you want to use this coupon now?",
            "Use Now", "Go Back"))
        {
            CouponDetailsVM.ErrorMessage = "";
            this.bUseCoupon.IsEnabled = false; // no second use while this one is on its way
            if (await UseCoupon())
            {
                this.bUseCoupon.IsVisible = false; // Hide use button after using

                // Dynamically add timer and UPC label values
                StartTimer();

#if ANDROID
                this.lUPC.IsVisible = true;
                GenerateBarcode();
#endif
            }
            else
            {
                CouponDetailsVM.ErrorMessage = "There has been an unexpected error. Try again later.";
            }
            this.bUseCoupon.IsEnabled = true;
        }
    }

    // ------------------------------------------------------------------------
    // COUPON TIMER
    // ------------------------------------------------------------------------
    private void StartTimer()
    {
        hslTimer.IsVisible = true; // Start timer; never hide after use

        DateTime startTime = DateTime.Now;

        // Update countdown every second
        CouponDetailsVM.Timer = Application.Current.Dispatcher.CreateTimer();
        CouponDetailsVM.Timer.Interval = TimeSpan.FromSeconds(1);
        CouponDetailsVM.Timer.Tick += (s, e) => { CountDown(startTime); };
        CouponDetailsVM.Timer.Start();
    }

    // ------------------------------------------------------------------------
    // TIMER COUNTDOWN
    // ------------------------------------------------------------------------
    private async void CountDown(DateTime startTime)
    {
        TimeSpan timeDifference = DateTime.Now - startTime;

        // Determine seconds remaining before checking
        int storedSecondsTotal = CouponDetailsVM.SecondsRemaining + CouponDetailsVM.MinutesRemaining * 60;
        int totalSecondsExpected = CouponDetailsVM.timerDurationMinutes * 60 - storedSecondsTotal;
        int seconds = (int)(timeDifference.TotalSeconds - totalSecondsExpected);

        if (seconds > 1)
        {
            CouponDetailsVM.SecondsRemaining -= seconds;
        }
        else
        {
            CouponDetailsVM.SecondsRemaining--;
        }

        bool stopTimer = false;
        while (CouponDetailsVM.SecondsRemaining < 0 && !stopTimer)
        {
            if (CouponDetailsVM.MinutesRemaining > 0)
            {
                CouponDetailsVM.MinutesRemaining--;
                CouponDetailsVM.SecondsRemaining += 60;
            }
            else
            {
                CouponDetailsVM.Timer.Stop();
                stopTimer = true;
            }
        }

        if (stopTimer)
        {
            if (CouponDetailsVM.SecondsRemaining < 0)
            {
                CouponDetailsVM.SecondsRemaining = 0;
            }

#if ANDROID
            grdBarcode.Remove(barcode);
            lUPC.IsVisible = false;
#endif
            CouponDetailsVM.IsRedeemed = true;
        }
    } // End CountDown()

    // ------------------------------------------------------------------------
    // REDEEM COUPON (CLOUD DATABASE)
    // ------------------------------------------------------------------------
    private async Task<bool> UseCoupon()
    {
        bool redeemCouponSuccessful = false;

        try
        {
            PromotionInteraction useCoupon = new PromotionInteraction()
            {
                account_id = StaticUtilities.StaticAccountIdInt,
                promotion_id = CouponDetailsVM.Id,
                device_id = _currentShell.DeviceId,
                interaction_date = DateTime.Now,
            };

            int response = await SharedClient.UseCoupon(useCoupon);

            if (response == 0)
            {
                redeemCouponSuccessful = true;
            }
        }
        catch (Exception e)
        {
            StaticUtilities.DebugMessage(e.Message);
        }

        return redeemCouponSuccessful; // Returns true if response is successful
    }

    // ------------------------------------------------------------------------
    // ADD USE COUPON BUTTON
    // ------------------------------------------------------------------------
    private void AddUseCouponButton()
    {
        bUseCoupon.IsVisible = true; // Display button if available
    }

    // ------------------------------------------------------------------------
    // GENERATE BARCODE FOR COUPON
    // ------------------------------------------------------------------------
    private void GenerateBarcode()
    {
        if (string.IsNullOrEmpty(CouponDetailsVM.UPC))
        {
            return;
        }

        // Store UPC for formatting determination below
        string upc = CouponDetailsVM.UPC;

        // Determine barcode format
        BarcodeFormat format = upc.Length switch
        {
            12 => BarcodeFormat.UpcA,
            13 => BarcodeFormat.Ean13,
            _ => BarcodeFormat.Code128,
        };

        barcode = new()
        {
            Format = format,
            WidthRequest = 250,
            HeightRequest = 70,
            Value = CouponDetailsVM.UPC,
            BackgroundColor = Colors.White,
            Margin = new Thickness(10, 20, 10, 0),
        };

        ScreenSecurity.Default.ActivateScreenSecurityProtection();

        grdBarcode.Add(barcode);
    }


    public void ViewLocations(object sender, EventArgs e)
    {
        // Switch to Locations tab
        CouponDetailsVM.NavigateToTab("Locations");
    }

    public void HandleDetailsWalletClick(object sender, EventArgs e)
    {
        if (!CouponDetailsVM.IsFavorite)
        {
            WeakReferenceMessenger.Default.Send(new AddDealToSavedDealsMessage(CouponDetailsVM.BaseDeal));
        }
        else
        {
            DealTypes type = CouponDetailsVM.BaseDeal.DealType;
            WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(CouponDetailsVM.BaseDeal.Id, type));
        }

        CouponDetailsVM.IsFavorite = !CouponDetailsVM.IsFavorite;
    }
}
