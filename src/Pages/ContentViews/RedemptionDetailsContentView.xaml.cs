/*
 * Drives a redemption's details view. SetRedemptionDetailsVM sets the VM that every handler reads,
 * so it has to run before any of them, and it adds a UPC-A barcode when the redemption is not
 * instant. Redeeming takes two steps: HandleRedeemClick fetches the queued deal and opens
 * QueuedRedemptionPopup, then Redeem runs as that popup's callback, spends the points and shows
 * the outcome. Both steps use the VM's IsWorking as a shared busy flag.
 */
using CommunityToolkit.Mvvm.Messaging;
using Mopups.Services;
using Universal.Events;
using Universal.Models;
using Universal.Pages.Popups;
using Universal.Utilities;
using Universal.ViewModels;
using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Universal.Pages.ContentViews;

// DealDetails' view of a points redemption: its barcode to scan, or, for an instant redemption, the REDEEM button
// (quantity in QueuedRedemptionPopup, then SharedClient.UseInstantRedemption).
public partial class RedemptionDetailsContentView : ContentView
{
    private AppShell _currentShell => Shell.Current as AppShell;

    public RedemptionDetailsContentVM RedemptionDetailsVM { get; private set; }

    public RedemptionDetailsContentView()
    {
        InitializeComponent();
    }

    public void SetRedemptionDetailsVM(RedemptionDetailsContentVM vm)
    {
        BindingContext = RedemptionDetailsVM = vm;

        if (!vm.IsInstantRedemption)
            GenerateBarcode();
    }

    private void GenerateBarcode()
    {
        BarcodeGeneratorView barcode = new BarcodeGeneratorView
        {
            Format = BarcodeFormat.UpcA,
            WidthRequest = 250,
            HeightRequest = 70,
            Value = RedemptionDetailsVM.UPC,
            Margin = new Thickness(10, 20, 10, 0),
            BackgroundColor = Colors.White
        };
        grdBarcode.Add(barcode);
    }

    public void HandleDetailsWalletClick(object sender, EventArgs e)
    {
        // If Shell.Current is not an AppShell, the null-conditional gives null, which is not
        // false, so the click goes on as if the member were signed in.
        if (_currentShell?.SignedIn == false)
        {
            _currentShell.UserSignedInCheck("Add to Wallet");
            return;
        }

        if (!RedemptionDetailsVM.IsFavorite)
            WeakReferenceMessenger.Default.Send(new AddDealToSavedDealsMessage(RedemptionDetailsVM.BaseDeal));
        else
            WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(RedemptionDetailsVM.BaseDeal.Id, RedemptionDetailsVM.BaseDeal.DealType));

        // The flag is flipped after sending, so the message that goes out depends on the state
        // before the click.
        RedemptionDetailsVM.IsFavorite = !RedemptionDetailsVM.IsFavorite;
    }

    private async void HandleRedeemClick(object sender, EventArgs e)
    {
        if (_currentShell?.SignedIn == false)
        {
            _currentShell.UserSignedInCheck("Redeem");
            return;
        }

        // A tap is ignored while a fetch or a redemption is already running.
        if (RedemptionDetailsVM.IsWorking)
            return;

        Deal redemptionDeal = null;
        RedemptionDetailsVM.IsWorking = true;
        try
        {
            // The queued deal that this redemption puts in the wallet (it also tells a fuel redemption).
            redemptionDeal = await RedemptionDetailsVM.GetInstantRedemptionDeal();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }
        finally
        {
            // Reset in finally so that a fetch that throws does not leave the view marked busy.
            RedemptionDetailsVM.IsWorking = false;
        }

        // Null both when the fetch threw and when it returned no deal.
        if (redemptionDeal == null)
        {
            await ShowMessage("This reward cannot be redeemed right now. Please try again later.");
            return;
        }

        var popup = new QueuedRedemptionPopup(RedemptionDetailsVM, redemptionDeal)
        {
            OnMopupCallbackComplete = Redeem
        };
        await MopupService.Instance.PushAsync(popup);
    }

    // The popup's OK: spend the points for the chosen quantity of this redemption.
    private async Task Redeem(QueuedRedemptionPopup popup)
    {
        await MopupService.Instance.PopAsync(true);

        // A quantity of zero or less means the member chose nothing, so there is no redemption and
        // no alert.
        if (popup.SelectedQuantity <= 0)
            return;

        RedemptionDetailsVM.IsWorking = true;
        RedemptionUsageResponse response = null;
        try
        {
            response = await RedemptionDetailsVM.UseInstantRedemption(popup.SelectedQuantity, RedemptionDetailsVM.BaseDeal.Id);

            // UpdatePoints runs only when the response reports success.
            if (response?.IsSuccess == true)
                await RedemptionDetailsVM.UpdatePoints();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }
        finally
        {
            RedemptionDetailsVM.IsWorking = false;
        }

        // The server's message wins. Without one, success picks the fallback text; for example, a
        // call that throws leaves response null, so the error text is shown.
        var message = response?.Message;
        if (string.IsNullOrEmpty(message))
            message = response?.IsSuccess == true
                ? "Your reward has been redeemed and will be applied on your next visit."
                : "There has been an unexpected error. Try again later.";

        await ShowMessage(message);
    }

    private Task ShowMessage(string message)
        => Application.Current.Windows[0].Page.DisplayAlert(RedemptionDetailsVM.Title, message, "OK");
}
