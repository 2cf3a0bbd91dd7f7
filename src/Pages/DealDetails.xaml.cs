/*
 * Shows the details of one deal, choosing in the constructor which content view to fill, show and
 * enable, and which title to use, from the deal's DealType and its runtime type. The constructor
 * also sets two flags: whether the deal shows a barcode and whether viewing it requires sign-in.
 * OnAppearing reads the barcode flag to raise screen brightness to full, and OnDisappearing
 * restores the brightness captured at construction and turns off screen security protection.
 * OnNavigatedTo reads the sign-in flag and, for a signed-out user, pushes a popup whose buttons
 * either open the sign-in page or pop the current page.
 */
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Mopups.Services;
using Plugin.Maui.ScreenBrightness;
using Plugin.Maui.ScreenSecurity;
using Universal.Enums;
using Universal.Models;
using Universal.Utilities;

namespace Universal.Pages;

public partial class DealDetails : ContentPage
{
    /// <summary>
    /// Holds the deal passed to the constructor, even when a case below builds a converted copy to
    /// show.
    /// </summary>
    public BaseDeal Deal { get; private set; }
    /// <summary>
    /// Read only in OnAppearing; only the coupon, deal-with-coupon, LFP and enabled-redemption
    /// paths can set it to true.
    /// </summary>
    private bool hasBarcode;
    /// <summary>
    /// Saved before this page changes anything, so OnDisappearing can put the user's own brightness
    /// back.
    /// </summary>
    private float _userPreferredBrightness;
    /// <summary>
    /// Read in OnNavigatedTo; it stays false when no switch case matches.
    /// </summary>
    private bool _signInRequired = false;
    /// <summary>
    /// Evaluated on each access, so it follows whichever shell is current at call time, and yields
    /// null when that shell is not an AppShell.
    /// </summary>
    private AppShell _currentShell => Shell.Current as AppShell;

    public DealDetails(BaseDeal baseDeal)
    {
        // Read before InitializeComponent and before OnAppearing can set brightness to 1.
        _userPreferredBrightness = ScreenBrightness.Default.Brightness;
        InitializeComponent();

        Deal = baseDeal;
        hasBarcode = false;

        // Most cases have a type guard: if DealType matches but the runtime type does not, that
        // case is skipped, and with no default branch no content view is set up here and both
        // flags stay false.
        switch (baseDeal.DealType)
        {
            case DealTypes.PromoDeal when baseDeal is Deal deal:
                cvDealsDetails.SetDealDetailsVM(new ViewModels.DealDetailsContentVM(deal)); 
                lblTitle.Text = "Deal Details";
                // The chained assignment gives both flags the deal's IsCoupon value, so a coupon
                // deal both brightens the screen and needs sign-in.
                _signInRequired = hasBarcode = deal.IsCoupon;
                cvDealsDetails.IsVisible = true;
                cvDealsDetails.IsEnabled = true;
                break;
                
            case DealTypes.RebateDeal  when baseDeal is Rebate rebate:
                cvRebatesDetails.SetRebateDetailsContentVM(new ViewModels.RebateDetailsContentVM(rebate));
                lblTitle.Text = "External Offer";
                // Rebates never require sign-in and never set hasBarcode.
                _signInRequired = false;
                cvRebatesDetails.IsVisible = true;
                cvRebatesDetails.IsEnabled = true;
                break;
                
            case DealTypes.ForMeDeal  when baseDeal is ForMeDeal fMeDeal:
                // A coupon goes to the coupon view and anything else to the deal view; either way
                // both flags follow IsCoupon below.
                if (fMeDeal.IsCoupon)
                {
                    cvCouponsDetails.SetCouponDetailsVM(new ViewModels.CouponDetailsContentVM(fMeDeal));
                    lblTitle.Text = "Coupon Details";
                    cvCouponsDetails.IsVisible = true;
                    cvCouponsDetails.IsEnabled = true;
                }
                else
                {
                    cvDealsDetails.SetDealDetailsVM(new ViewModels.DealDetailsContentVM(fMeDeal));
                    lblTitle.Text = "Deal Details";
                    cvDealsDetails.IsVisible = true;
                    cvDealsDetails.IsEnabled = true;
                }
                _signInRequired = hasBarcode = fMeDeal.IsCoupon;
                break;
                
            // This case has no type guard: a Coupon is used as is, a Deal is copied into a new
            // Coupon, and any other type falls back to an empty Coupon. The Deal check runs
            // second, so it wins if both checks match.
            case DealTypes.Coupons:
                Coupon cDeal = new Coupon();

                if (baseDeal is Coupon cDealA) cDeal = cDealA;

                if (baseDeal is Deal cDealB)
                {
                    cDeal = new Coupon()
                    {
                        Id = cDealB.Id,
                        Description = cDealB.Description,
                        ExpirationDate = cDealB.ExpirationDate,
                        ImageSource = cDealB.ImageSource,
                        IsCoupon = true,
                        IsEnabled = true,
                        IsFavorite = cDealB.IsFavorite,
                        IsRedeemed = cDealB.IsRedeemed,
                        ProductDescription = cDealB.ProductDescription,
                        Subtext = cDealB.Subtext,
                        Terms = cDealB.Terms,
                        Title = cDealB.Title,
                        TopPromoImageFile = cDealB.TopPromoImageFile,
                        UPC = cDealB.UPC,
                        TypeId = cDealB.TypeId,
                        DealType = cDealB.DealType
                    };
                }
                cvCouponsDetails.SetCouponDetailsVM(new ViewModels.CouponDetailsContentVM(cDeal));
                lblTitle.Text = "Coupon Details";
                // For a converted Deal, IsCoupon was forced to true above, so both flags end up
                // true.
                _signInRequired = hasBarcode = cDeal.IsCoupon;
                cvCouponsDetails.IsVisible = true;
                cvCouponsDetails.IsEnabled = true;
                break;

            case DealTypes.Redemptions  when baseDeal is Redemption redeem:
                cvRedemptionsDetails.SetRedemptionDetailsVM(new ViewModels.RedemptionDetailsContentVM(redeem));
                lblTitle.Text = "Redemption Details";
                _signInRequired = true;
                // Redemptions always need sign-in, but the screen is only brightened when the
                // redemption is enabled.
                hasBarcode = redeem.IsEnabled;
                cvRedemptionsDetails.IsVisible = true;
                cvRedemptionsDetails.IsEnabled = true;
                break;

            case DealTypes.Clubs  when baseDeal is CardClub cclub:
                cvClubsDetails.SetClubDetailsVM(new ViewModels.ClubDetailsContentVM(cclub));
                lblTitle.Text = "Club Details";
                // Clubs always need sign-in and never brighten the screen.
                _signInRequired = true;
                cvClubsDetails.IsVisible = true;
                cvClubsDetails.IsEnabled = true;
                break;

            // A Deal is shown directly and a Coupon is copied into a new Deal; any other type
            // leaves qCDeal null, so nothing is shown and both flags stay false. hasBarcode is
            // never set on this path.
            case DealTypes.QueuedDeal:
                Deal qCDeal = null;

                if (baseDeal  is Deal complexQDeal) qCDeal = complexQDeal;

                else if (baseDeal is Coupon viewQDeal) qCDeal = new Deal()
                {
                    Description = viewQDeal.Description,
                    ExpirationDate = viewQDeal.ExpirationDate,
                    FilterStatus = viewQDeal.FilterStatus,
                    Id = viewQDeal.Id,
                    ImageSource = viewQDeal.ImageSource,
                    IsCoupon = viewQDeal.IsCoupon,
                    IsEnabled = viewQDeal.IsEnabled,
                    IsFavorite = viewQDeal.IsFavorite,
                    IsLocal = viewQDeal.IsLocal,
                    IsRedeemed = viewQDeal.IsRedeemed,
                    ProductDescription = viewQDeal.ProductDescription,
                    ProgressBar = viewQDeal.ProgressBar,
                    Subtext = viewQDeal.Subtext,
                    Terms = viewQDeal.Terms,
                    Title = viewQDeal.Title,
                    TopPromoImageFile = viewQDeal.TopPromoImageFile,
                    TypeId = viewQDeal.TypeId,
                    UPC = viewQDeal.UPC,
                };

                if (qCDeal != null)
                {
                    cvQueuedDealsDetails.SetDealDetailsVM(new ViewModels.DealDetailsContentVM(qCDeal));
                    lblTitle.Text = "Queued Deal Details";
                    _signInRequired = true;
                    cvQueuedDealsDetails.IsVisible = true;
                    cvQueuedDealsDetails.IsEnabled = true;
                }
                break;

            case DealTypes.LFPDeal when baseDeal is LfpDeal lfpDeal:
                // Reports a "Click" event tagged with the deal's Id and "LFP" before the view is
                // filled.
                Universal.Utilities.StaticUtilities.RegisterDigitalDataEvent("Click", _currentShell, "", "DealDetails", $"{lfpDeal.Id}", "LFP");
                cvDealsDetails.SetDealDetailsVM(new ViewModels.DealDetailsContentVM(lfpDeal));
                lblTitle.Text = "Deal Details";
                _signInRequired = hasBarcode = lfpDeal.IsCoupon;
                cvDealsDetails.IsVisible = true;
                cvDealsDetails.IsEnabled = true;
                break;
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        //If this currently visible deal requires a barcode, set the brightness to its maximum.
        if (hasBarcode)
            ScreenBrightness.Default.Brightness = 1f;

    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        //Set the screen brightness back to user's preference and allow screen shots to be taken again.
        ScreenSecurity.Default.DeactivateScreenSecurityProtection();
        // Restores the value captured in the constructor, not the value in effect when OnAppearing
        // ran.
        ScreenBrightness.Default.Brightness = _userPreferredBrightness;
    }

    async void HandleSignIn(object sender, EventArgs e)
    {
        // Pushes the sign-in page onto the shell's navigation stack and awaits it.
        await _currentShell.Navigation.PushAsync(new SignInRegisterBase());
    }

    void HandleSignIn(object sender, EventArgs e, bool verified = false)
    {
        // This overload pushes onto the page's own navigation and does not await the push.
        Navigation.PushAsync(new SignInRegisterBase());
    }

    public void HandleCancel(object sender, EventArgs e, bool verified = false)
    {
        // Pops the top page of the shell's navigation stack without awaiting.
        _currentShell.Navigation.PopAsync();
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        // Removes this page from the stack directly instead of popping it, so no pop transition
        // runs.
        Navigation.RemovePage(this);
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        // Checked on every navigation to this page, so the prompt shows again after returning
        // while still signed out.
        if (!_currentShell.SignedIn && _signInRequired)
        {
            ButtonBehavior[] buttons = new ButtonBehavior[2];

            buttons[0] = new ButtonBehavior("SIGN IN", new ButtonCallBack(HandleSignIn),
                StaticUtilities.ppLight, Colors.White);
            buttons[1] = new ButtonBehavior("GO BACK TO APP", new ButtonCallBack(HandleCancel),
                Colors.WhiteSmoke, Colors.Black);

            // The buttons are passed in array order, with "SIGN IN" first.
            ModalModel modalBehavior = new("REWARDS", "Please sign in to view", buttons,
                Color.FromArgb("#444444"), Colors.White, Colors.White, Colors.Black, 300, 0, null);

                modalBehavior.CornerRadius = 35;
                modalBehavior.MessageFontSize = 15;
                // Set after construction, which puts each button on a line of its own.
                modalBehavior.ButtonsPerLine = 1;

            try
            {
                // A failure raised while starting the push is caught and its message passed to
                // StaticUtilities.DebugMessage, so navigation to the page still completes.
                MopupService.Instance.PushAsync(new UniPopup(modalBehavior));
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
            }
        }
        // Called after the popup is requested, whether or not the popup was shown.
        base.OnNavigatedTo(args);
    }
}
