using Universal.ViewModels;

namespace Universal.Pages;

// The tobacco deals by category tab, with the member's P+ offer: pushed as new TobaccoOffers(new TobaccoDealsVM())
// and reached by route "TobaccoOffers" (AgeVerifyVM.DestinationPage).
public partial class TobaccoOffers : ContentPage
{
    public TobaccoDealsVM TobaccoDealsVM { get; private set; }

    public TobaccoOffers(TobaccoDealsVM vm)
    {
        InitializeComponent();

        TobaccoDealsVM = vm;

        // The VM loads from its constructor and then fills the tab header it holds (TabHeader.SetVM);
        // the header's tab taps reach it as SelectedGenericTabMessage, wallet changes as Add/RemoveDeal messages.
        vm.TabHeader = cvTabHeader;
        vm.UnregisterMessages();
        vm.RegisterMessages();

        BindingContext = vm;
    }

    private async void Deals_Refreshing(object sender, EventArgs e)
    {
        await TobaccoDealsVM.RefreshPage();
    }

    public void Back_Pressed(object sender, EventArgs e)
    {
        Navigation.RemovePage(this);
    }
}
