using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Models;

namespace Universal.Pages.ContentViews;

// A deal card in a deals list (Deals, AlcoholDeals, TobaccoOffers): tapped, it opens the deal's details;
// its wallet button adds the deal to the wallet or removes it.
public partial class DealContentView : ContentView
{
    private AppShell _currentShell => Shell.Current as AppShell;

    public DealContentView()
    {
        InitializeComponent();
    }

    private async void Deal_Tapped(object sender, TappedEventArgs e)
    {
        if (BindingContext is BaseDeal deal)
            await _currentShell.Navigation.PushAsync(new DealDetails(deal));
    }

    // As the Deals page's wallet button: an instant redemption that the member can afford opens its details
    // (where it is redeemed); any other deal goes into the wallet or out of it.
    private async void ToggleWallet_Clicked(object sender, EventArgs e)
    {
        if (_currentShell?.SignedIn == false)
        {
            _currentShell.UserSignedInCheck("Add to Wallet");
            return;
        }

        if (BindingContext is not BaseDeal deal)
            return;

        if (deal is Redemption { IsInstantRedemption: true } redemption
            && int.TryParse(_currentShell.CardMemberUser?.CurrentPoints, out var points)
            && redemption.PointsNeeded <= points)
        {
            await _currentShell.Navigation.PushAsync(new DealDetails(deal));
            return;
        }

        if (!deal.IsFavorite)
            WeakReferenceMessenger.Default.Send(new AddDealToSavedDealsMessage(deal));
        else
            WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.Id, deal.DealType));
    }
}
