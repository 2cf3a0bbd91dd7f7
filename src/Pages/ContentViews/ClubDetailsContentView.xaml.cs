/*
 * Shows a buy-N club inside DealDetails through the ClubDetailsContentVM given to
 * SetClubDetailsVM. That call must come first, because the wallet handler reads ClubDetailsVM. The
 * handler sends an add or remove message over WeakReferenceMessenger and then flips IsFavorite
 * itself.
 */
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.ViewModels;

namespace Universal.Pages.ContentViews;

// DealDetails' view of a buy-N club: the purchases made out of those needed.
public partial class ClubDetailsContentView : ContentView
{
    private AppShell _currentShell => Shell.Current as AppShell;

    public ClubDetailsContentVM ClubDetailsVM { get; private set; }

    public ClubDetailsContentView()
    {
        InitializeComponent();
    }

    public void SetClubDetailsVM(ClubDetailsContentVM vm)
    {
        BindingContext = ClubDetailsVM = vm;
    }

    public void HandleDetailsWalletClick(object sender, EventArgs e)
    {
        // Only an explicit false stops the click here. With no AppShell, null == false is false,
        // so the toggle still runs.
        if (_currentShell?.SignedIn == false)
        {
            _currentShell.UserSignedInCheck("Add to Wallet");
            return;
        }

        if (!ClubDetailsVM.IsFavorite)
            WeakReferenceMessenger.Default.Send(new AddDealToSavedDealsMessage(ClubDetailsVM.BaseDeal));
        else
            WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(ClubDetailsVM.BaseDeal.Id, ClubDetailsVM.BaseDeal.DealType));

        // The flag flips as soon as the message is sent, without waiting for any reply.
        ClubDetailsVM.IsFavorite = !ClubDetailsVM.IsFavorite;
    }
}
