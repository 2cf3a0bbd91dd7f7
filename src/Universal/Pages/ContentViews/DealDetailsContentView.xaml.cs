using CommunityToolkit.Mvvm.Messaging;
#if IOS || ANDROID
using Microsoft.Maui.ApplicationModel;
#endif

using Universal.Events;
using Universal.Models;
using Universal.Utilities;
using Universal.ViewModels;

using ZXing.Net.Maui;
using ZXing.Net.Maui.Controls;

namespace Universal.Pages.ContentViews;

public partial class DealDetailsContentView : ContentView
{
    private AppShell _currentShell => Shell.Current as AppShell;
    public DealDetailsContentView()
    {
        InitializeComponent();
    }
    public DealDetailsContentVM DealDetailsVM { get; private set; }
    public void SetDealDetailsVM(DealDetailsContentVM vm)
    {
        BindingContext = DealDetailsVM = vm;
        GenerateBarcode();
    }
    private void GenerateBarcode()
    {
        BarcodeGeneratorView barcode = new BarcodeGeneratorView
        {
            Format = BarcodeFormat.UpcA,
            WidthRequest = 250,
            HeightRequest = 70,
            Value = DealDetailsVM.UPC,
            Margin = new Thickness(10, 20, 10, 0),
            BackgroundColor = Colors.White
        };
        grdBarcode.Add(barcode);
    }
    public void ViewLocations(object sender, EventArgs e)
    {
        DealDetailsVM.NavigateToTab("Locations");
    }
    public void HandleDetailsWalletClick(object sender, EventArgs e)
    {
        if (_currentShell?.SignedIn == false)
        {
            _currentShell.UserSignedInCheck("Add to Wallet");
            return;
        }
        if (!DealDetailsVM.IsFavorite)
            WeakReferenceMessenger.Default.Send(new AddDealToSavedDealsMessage(DealDetailsVM.BaseDeal));
        else
            WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(DealDetailsVM.BaseDeal.Id,DealDetailsVM.BaseDeal.DealType));
        DealDetailsVM.IsFavorite = !DealDetailsVM.IsFavorite;
    }
    private async void NavigateToLocation_Clicked(object sender, EventArgs e)
    {
        var button = sender as ImageButton;
        if (button != null)
        {
            var location = ((LocationDetailsVM)button.BindingContext).Location;
            var options = new MapLaunchOptions { Name = location.Name };
            var mapLocation = new Microsoft.Maui.Devices.Sensors.Location(location.Latitude, location.Longitude);
            try
            {
                await Map.Default.OpenAsync(mapLocation, options);
            }
            catch (Exception exc)
            {
                StaticUtilities.DebugMessage(exc);
            }
        }
    }
}
