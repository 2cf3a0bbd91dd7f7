/*
 * Drives the home screen. The constructor subscribes the page to wallet, sign-in, sign-out and
 * logo messages, binds the injected view model, reports the launch to the shell and records a
 * launch event. Tap and click handlers route to deal details, profile or sign-in, age
 * verification, notifications, rewards and the PPlus page, checking the shell's signed-in state
 * first where a page needs it. Favorite taps send add or remove messages, which this same page
 * receives through its registered handlers and forwards to the view model. Each navigation to the
 * page reloads data and refreshes points, notifications and the greeting header.
 */
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Pages.Popups;
using Universal.Utilities;
using Universal.ViewModels;

namespace Universal.Pages;
public partial class Home : ContentPage
{
    private bool _isLoaded;

    public HomeVM HomeVM { get; private set; }

    /// <summary>
    /// Recomputed on every read, so it always follows Shell.Current; the cast yields null when the
    /// current shell is not an AppShell.
    /// </summary>
    private static AppShell _currentShell => Shell.Current as AppShell;
    public Home(HomeVM vm)
    {
        InitializeComponent();

        // Set up Messaging for adding/removing of deals from wallet (if signed in) and syncing on sign out
        WeakReferenceMessenger.Default.Register<AddDealToSavedDealsMessage>(this, HandleAddToFavoriteDealsMessage);
        WeakReferenceMessenger.Default.Register<RemoveDealFromSavedDealsMessage>(this, HandleRemoveFromSavedDealsMessage);
        WeakReferenceMessenger.Default.Register<SignInMessage>(this, HandleSignInMessage);
        WeakReferenceMessenger.Default.Register<SignOutMessage>(this, HandleSignOutMessage);
        WeakReferenceMessenger.Default.Register<UpdateHomeLogoMessage>(this, HandleNewHomeLogoMessage);

        // One assignment sets both the binding context and the property, so the XAML bindings and
        // the code-behind share a single view model instance.
        BindingContext = HomeVM = vm;

        _currentShell.OnHomeLaunch();

        StaticUtilities.RegisterDigitalDataEvent("Launched Mobile App", _currentShell, "","","","");
    }

    public void UpdateHeaders(bool signedIn)
    {
        if (signedIn)
        {
            // A missing member user or an empty first name falls back to "Hi!"; a non-empty first
            // name yields "Hi, <name>!".
            var fn = _currentShell.CardMemberUser?.FirstName;
            lName.Text = string.IsNullOrEmpty(fn) ? "Hi!" : $"Hi, {fn}!";
        }
        else
        {
            lName.Text = "Hello";
        }
    }

    public void Home_Pressed(object sender, EventArgs e)
    {
        _currentShell.ClearNavigationStack();
    }

    private async void ProfileIcon_Tapped(object sender, EventArgs e)
    {
        // Comparing with true treats a null shell or null sign-in state the same as signed out,
        // which routes to the sign-in page.
        if (_currentShell?.SignedIn == true)
        {
            await HomeVM.NavigateAsync(new Profile());
        }
        else
        {
            await HomeVM.NavigateAsync(new SignInRegisterBase());
        }
    }

    private async void ProfileIcon_TappedGesture(object sender, TappedEventArgs e)
    {
        if (_currentShell?.SignedIn == true)
        {
            await HomeVM.NavigateAsync(new Profile());
        }
        else
        {
            await HomeVM.NavigateAsync(new SignInRegisterBase());
        }
    }

    private async void TopDealClicked(object sender, EventArgs e)
    {
        // The IsWorking check drops taps while the view model reports it is busy, so one tap
        // cannot start a second navigation on top of a running one.
        if(sender is ImageButton ib && !HomeVM.IsWorking)
        {
            var selectedDeal = ib.BindingContext as Models.BaseDeal;

            // The tapped deal is matched by Id against MyTopDeals. SingleOrDefault returns null
            // when nothing matches and throws if two top deals share the Id.
            var deal = HomeVM.MyTopDeals.SingleOrDefault(x => x.Id == selectedDeal.Id);

            if(deal is null)
            {
                return;
            } 

            await HomeVM.NavigateAsync(new DealDetails(deal));
        }
    }

    private async void TapAgeRestricted_Tapped(object sender, EventArgs e)
    {
        if (_currentShell?.SignedIn == true)
        {
            await HomeVM.InvokeAction(() => StaticUtilities.GoToAgeVerification());
        }
        else
        {
            _currentShell.UserSignedInCheck("Attention");
        }
    }

    private async void TapAgeRestricted_TappedGesture(object sender, TappedEventArgs e)
    {
        if (_currentShell?.SignedIn == true)
        {
            await HomeVM.InvokeAction(() => StaticUtilities.GoToAgeVerification());
        }
        else
        {
            _currentShell.UserSignedInCheck("Attention");
        }
    }

    private void LoyaltyCardButton_Clicked(object sender, EventArgs e)
    {
        // The popup receives the page handler's MAUI context, so the page must already have a
        // handler when the button is clicked.
        var popup = new LoyaltyCard(Handler.MauiContext);
        this.ShowPopup(popup);
    }

    private async void NotificationBell_TappedGesture(object sender, TappedEventArgs e)
    {
        await HomeVM.NavigateAsync("Notifications", new Dictionary<string, object>());
    }

    private async void Detail_Tapped(object sender, EventArgs e)
    {
        if (sender is BindableObject bindableSender && !HomeVM.IsWorking)
        {
            var selectedDeal = bindableSender.BindingContext as Models.BaseDeal;

            await HomeVM.NavigateAsync(new DealDetails(selectedDeal));
        }
    }

    private async void Detail_TappedGesture(object sender, TappedEventArgs e)
    {
        if (sender is BindableObject bindableSender && !HomeVM.IsWorking)
        {
            var selectedDeal = bindableSender.BindingContext as Models.BaseDeal;

            await HomeVM.NavigateAsync(new DealDetails(selectedDeal));
        }
    }

    public async void ToggleFavorite_Tap(object sender, EventArgs e)
    {
        // Signed-out users get the sign-in prompt. Otherwise the deal bound to the tapped button
        // is passed to UpdateWallet inside the view model's InvokeAction.
        if (_currentShell?.SignedIn == false)
        {
            _currentShell.UserSignedInCheck("Favorite Deal");
        }
        else
        {
            if (sender is ImageButton ib)
            {
                var deal = ib.BindingContext as Models.BaseDeal;

                await HomeVM.InvokeAction(() => UpdateWallet(deal));
            }
        }
    }

    private static void UpdateWallet(Models.BaseDeal deal)
    {
        // The current IsFavorite value picks the direction. A deal that is not yet a favorite is
        // sent whole in an add message; a favorite is removed using only its Id and DealType.
        if (!deal.IsFavorite) // favorite to add status
        {
            WeakReferenceMessenger.Default.Send(new AddDealToSavedDealsMessage(deal));
        }
        else //favorite to remove status
        {
            WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.Id, deal.DealType));
        }
    }

    private void HandleRemoveFromSavedDealsMessage(object recipient, RemoveDealFromSavedDealsMessage message)
    {
        HomeVM.ToggleSavedDeal(message.Id, message.DealType, false);
    }

    private void HandleAddToFavoriteDealsMessage(object recipient, AddDealToSavedDealsMessage message)
    {
        // A null deal passes a null Id and DealType 0 to ToggleSavedDeal.
        HomeVM.ToggleSavedDeal(message.Deal?.Id, message.Deal?.DealType ?? 0, true);
    }

    private async void HandleSignInMessage(object recipient, SignInMessage message)
    {
        // Each step is awaited, so the header, then points and notifications, then the PPlus state
        // are updated before favorites are synced.
        UpdateHeaders(true);
        await HomeVM.UpdatePointsAndNotifications(true);

        await HandlePPlusUIUpdates();

        HomeVM.SyncFavoriteDeals();
    }

    private async void HandleSignOutMessage(object recipient, SignOutMessage message)
    {
        UpdateHeaders(false);
        await HomeVM.UpdatePointsAndNotifications(false);

        await HandlePPlusUIUpdates();

        HomeVM.SyncFavoriteDeals();
    }
    void HandleNewHomeLogoMessage(object recipient, UpdateHomeLogoMessage message)
    {
        HomeVM.HandleNewLogo();
    }

    /// <summary>
    /// User need to sign in popup messsage button
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <param name="verified"></param>
    private async void HandleSignIn(object sender, EventArgs e, bool verified = false)
    {
        await HomeVM.NavigateAsync(new SignInRegisterBase());
    }

    /// <summary>
    /// Cancel Sign In popup message
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <param name="verified"></param>
    public void HandleCancel(object sender, EventArgs e, bool verified = false)
    {
        //noop
    }

    /// <summary>
    /// Navigates to Rewards tab by using Query strings
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    public async void RewardsButton_Clicked(object sender, EventArgs e)
    {
        // The goToRewardsTab flag travels as a query parameter, so the Deals page can open on its
        // rewards tab.
        var d = new Dictionary<string, object> {
            { "goToRewardsTab", true }
        };

        // The "//" prefix makes this an absolute Shell route to Deals.
        await Shell.Current.GoToAsync("//Deals", d);
    }

    /// <summary>
    /// Hooked up to click event of PPlus Image AND PPlus Label on Home.xaml
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private async void ViewPPlus_Tapped(object sender, EventArgs e)
    {
        if (_currentShell?.SignedIn == true)
        {
            // The click is recorded with the PPlus asset id before the shell's navigation stack is
            // cleared and the details page is pushed.
            StaticUtilities.RegisterDigitalDataEvent("Click", _currentShell, "","Home",$"{HomeVM.PPlus.TalrizoDigitalAssetId}","P+");

            _currentShell.ClearNavigationStack();

            await Navigation.PushAsync(new PPlusDetails(HomeVM.PPlus.NonmodalHtml));
        }
        else
        {
            _currentShell.UserSignedInCheck("ATTENTION");
        }
    }

    /// <summary>
    /// Handles the visibility and updates to the PPlus deal
    /// </summary>
    protected async Task HandlePPlusUIUpdates()
    {
        await HomeVM.HandlePPlus();
    }

    /// <summary>
    /// Event handler for clicking on the Home.xaml and navigating to it
    /// </summary>
    /// <param name="args"></param>
    protected override async void OnNavigatedTo(NavigatedToEventArgs args)
    {
        base.OnNavigatedTo(args);

        // Resetting IsWorking on each arrival lets the tap handlers' busy checks accept taps again
        // after returning from another page.
        HomeVM.IsWorking = false;

        await HomeVM.LoadData();

        // The age-restricted banner shows only when the loaded data has 21+ content. The dummy row
        // is collapsed to zero height in either case.
        bAgeRestricted.IsVisible = HomeVM.Has21Plus;
        gAgeDummyRow.Height = 0;

        // Points, notifications and the header use the sign-in state read at this moment, after
        // LoadData has finished.
        await HomeVM.UpdatePointsAndNotifications(_currentShell.SignedIn);      
        UpdateHeaders(_currentShell.SignedIn);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        
        if(HomeVM.UseAltHomeLogo)
        {
            // Only the first stored base64 logo is used; First throws if the collection is empty.
            // The bytes are turned into an ImageSource by the toolkit converter and assigned to
            // the view model.
            var decoded = Convert.FromBase64String(LoadedData.AlternateHomeLogoBase64s.First());
            var converter = new ByteArrayToImageSourceConverter();
            HomeVM.AlternateHomeLogo = converter.ConvertFrom(decoded, null);
        }
    }
}
