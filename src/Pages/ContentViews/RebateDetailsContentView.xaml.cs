/*
 * Shows a rebate's details and handles two taps: opening the rebate link through the view model,
 * and adding or removing the deal from saved deals by messenger. SetRebateDetailsContentVM must
 * run before either tap, since both handlers use RebateDetailsVM.
 */
using CommunityToolkit.Mvvm.Messaging;
using Universal.Enums;
using Universal.Events;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages.ContentViews;

public partial class RebateDetailsContentView : ContentView
{
    private AppShell _currentShell => Shell.Current as AppShell;
    public RebateDetailsContentVM RebateDetailsVM { get; private set; }
    public RebateDetailsContentView()
    {
        InitializeComponent();
    }
    public void SetRebateDetailsContentVM(RebateDetailsContentVM vm)
    {
        BindingContext = RebateDetailsVM = vm;
    }
    public async void HandleRebateUrlClick(object sender, EventArgs e)
    {
        try
        {
            RebateDetailsVM.NavigateToUrl();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }

        return;
    }
    public void HandleDetailsWalletClick(object sender, EventArgs e)
    {
        // When no AppShell is current, the comparison is null rather than false, so no sign-in
        // prompt appears and the toggle goes ahead.
        if (_currentShell?.SignedIn == false)
        {
            _currentShell.UserSignedInCheck("Add to Wallet");
            return;
        }

        if (!RebateDetailsVM.IsFavorite)

           WeakReferenceMessenger.Default.Send(new AddDealToSavedDealsMessage(RebateDetailsVM.BaseDeal));
        else
           WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(RebateDetailsVM.BaseDeal.Id, DealTypes.RebateDeal));


        // The flag flips right after the message is sent, without waiting for any reply.
        RebateDetailsVM.IsFavorite = !RebateDetailsVM.IsFavorite;
    }
}
