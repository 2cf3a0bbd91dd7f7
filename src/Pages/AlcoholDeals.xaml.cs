using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.ViewModels;

namespace Universal.Pages;

// The alcohol deals, pushed as new AlcoholDeals(new AlcoholDealsVM()) once the member is age verified (route "AlcoholDeals").
public partial class AlcoholDeals : ContentPage
{
    public AlcoholDealsVM AlcoholDealsVM { get; private set; }

    public AlcoholDeals(AlcoholDealsVM vm)
    {
        InitializeComponent();

        BindingContext = AlcoholDealsVM = vm;

        // Keep the wallet marks in step with the wallet (the deal cards and the details page send these).
        WeakReferenceMessenger.Default.Register<AddDealToSavedDealsMessage>(this, (r, m) => AlcoholDealsVM.ToggleSavedDeal(m.Deal.Id, m.Deal.DealType, true));
        // WeakReferenceMessenger holds this page weakly, so these registrations do not keep it
        // alive once it leaves the stack.
        WeakReferenceMessenger.Default.Register<RemoveDealFromSavedDealsMessage>(this, (r, m) => AlcoholDealsVM.ToggleSavedDeal(m.Id, m.DealType, false));
        WeakReferenceMessenger.Default.Register<SignOutMessage>(this, (r, m) => AlcoholDealsVM.ClearFavorites());
    }

    /// <summary>
    /// OnNavigatedTo runs on every navigation to this page, so LoadData runs again each time the
    /// member comes back, not only on first show.
    /// </summary>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        await AlcoholDealsVM.LoadData();
    }

    private async void Deals_Refreshing(object sender, EventArgs e)
    {
        await AlcoholDealsVM.RefreshPage();
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        // The page removes itself from the navigation stack directly instead of popping.
        Navigation.RemovePage(this);
    }
}
