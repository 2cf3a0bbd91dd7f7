/*
 * Acts as the app's navigation shell and holds the session state that pages share: the signed-in
 * card member, wallet deals, wallet locations and notifications. The constructor registers page
 * routes, subscribes to messenger messages and hooks connectivity changes. Startup runs through
 * OnHomeLaunch, which may call LoadConfigurationAttributes; that in turn runs InitialSignInCheck
 * and GetUserLocationData before any version check or sign-in. Wallet and notification handlers
 * update the in-memory lists first, then the local repositories, and then start a server call
 * without awaiting it. OnSignIn and OnSignOut replace the lists wholesale and broadcast messages
 * so subscribers can refresh.
 */
using AsyncAwaitBestPractices;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Networking;
using Mopups.Services;
using PatronPoints.Net;
using System.Data;
using System.Globalization;
using System.Net.Http.Json;
using System.Xml;
using Universal.Events;
using Universal.Models;
using Universal.Pages;
using Universal.Services;
using Universal.Utilities;

namespace Universal;

public partial class AppShell : Shell
{
    /// <summary>
    /// Assigned in RegisterEventMessages and used by HandleNoInternetConnection and
    /// GetConnectivity, so it is only usable once the constructor has run.
    /// </summary>
    public IConnectivityService _connectivityService;
    public CardMemberUser CardMemberUser { get; set; }
    /// <summary>
    /// OnSignIn and OnSignOut assign a new list here rather than clearing this one, so any code
    /// holding an earlier reference keeps the old contents.
    /// </summary>
    public List<BaseDeal> WalletDeals { get; set; } = [];
    public List<SyrenoAppLocation> WalletLocations { get; set; } = [];
    public List<Notification> Notifications { get; set; } = [];
    /// <summary>
    /// Once true, LoadConfigurationAttributes returns at once without reloading configuration,
    /// signing in or fetching locations again.
    /// </summary>
    public bool _ConfigurationsLoadedSuccessfully;
    public bool SignedIn { get; set; }
    /// <summary>
    /// Stays null until a stored "device_id" parses as an integer, so a missing or unparsable value
    /// is looked up again on every read.
    /// </summary>
    private int? _deviceId;
    /// <summary>
    /// Set by HandlePushNotificationSelectedMessage and read by OnHomeLaunch, which then opens the
    /// Notifications page after startup.
    /// </summary>
    private bool _pushNotificationSelected;

    /// <summary>
    /// Starts at count 0 with a maximum of 1. GetUserLocationData releases it after the first
    /// location load, and a second release while the count is already 1 throws.
    /// </summary>
    private readonly SemaphoreSlim _locationPermissionChecked = new(0, 1);
    /// <summary>
    /// A new source is created for each GetCurrentLocation call. While _isCheckingLocation is true,
    /// CancelRequest uses it to stop the lookup in progress.
    /// </summary>
    private CancellationTokenSource _cancelTokenSource;
    private bool _isCheckingLocation;

    // Single instance of HttpClient to be kept alive for the duration of the app
    public HttpClient SharedHttpClient { get; private set; }

    // Property to safely retrieve and cache the device ID.
    // This avoids repeated parsing of a value that doesn't change throughout the app's lifecycle.
    public int DeviceId
    {
        // Example: a stored value of "42" is cached as 42 and returned from then on. A stored
        // value of "abc" returns 0 and leaves the field null, so the next read tries the
        // repository again.
        get
        {
            // Check if the _deviceId field has a value, which indicates it has been loaded previously.
            // This prevents repeated calls to the device specification repository for the same value.
            if (!_deviceId.HasValue)
            {
                // Attempt to retrieve the device ID from the device specification repository.
                // The method is expected to return true if the key 'device_id' is found.
                if (App.DeviceSpecRepo.TryGetDeviceSpecValue("device_id", out var deviceId))
                {
                    // Ensure the retrieved ID can be parsed into an integer.
                    // If parsing succeeds, the integer value is stored in _deviceId for future use.
                    if (int.TryParse(deviceId, out int parsedDeviceId))
                    {
                        _deviceId = parsedDeviceId;
                    }
                }
            }

            // Return the cached device ID. If none was loaded or found, the default value of 0 is returned.
            // The GetValueOrDefault method simplifies returning the default value when _deviceId is null.
            return _deviceId.GetValueOrDefault();
        }
    }

    // Wrapper around BottomNavBar to maintain consistency with the original approach.
    public TabBar BottomNavigationBar => BottomNavBar;

    /// <summary>
    /// InitializeComponent must run first, because the XAML-defined BottomNavBar and statusBar are
    /// used later. Routes are registered before any GoToAsync call that names them.
    /// </summary>
    public AppShell(IConnectivityService service)
    {
        InitializeComponent();
        RegisterRoutes();
        RegisterEventMessages(service);
    }

    /// <summary>
    /// Because this method is async void, callers get control back at its first await and cannot
    /// observe when it finishes or whether it fails. Each failed check stops the flow after
    /// navigating to an error page, so sign-in and push handling run only when configuration loaded
    /// and the app version is acceptable.
    /// </summary>
    public async void OnHomeLaunch()
    {
        CardMemberUser = App.InitialLoadCardMemberUser;
        _ConfigurationsLoadedSuccessfully = App.InitialLoadConfigurationsLoadedSuccessfully;

        if (!_ConfigurationsLoadedSuccessfully)
        {
            // This call also runs InitialSignInCheck and the initial location load, so a stored
            // login can be signed in here before the check on CardMemberUser below.
            bool configLoaded = await LoadConfigurationAttributes();

            if (!configLoaded)
            {
                await GoToAsync("NoInternet");
                return;
            }
        }
        if (!string.IsNullOrWhiteSpace(LoadedData.RequiredAppVersion))
        {
            // Example: a current version of "2.3.1" against a required "2.4" compares below zero
            // and opens UpdateNeeded. Components left out count as lower, so "2.4" is also below
            // "2.4.0". A string the Version constructor cannot parse makes it throw.
            Version lCurrentAppVersion = new(StaticUtilities.AppVersion);
            Version lRequiredAppVersion = new(LoadedData.RequiredAppVersion);

            if (lCurrentAppVersion.CompareTo(lRequiredAppVersion) < 0)
            {
                await GoToAsync("UpdateNeeded");
                return;
            }
        }

        // OnSignIn is async void, so the push-notification navigation below can run before the
        // wallet has finished loading.
        if (CardMemberUser != null)
        {
            OnSignIn(CardMemberUser);
        }

        if (_pushNotificationSelected)
        {
            await GoToAsync("Notifications");
        }
    }

    /// <summary>
    /// These names are the strings passed to GoToAsync throughout this class, for example
    /// "NoInternet", "UpdateNeeded" and "Notifications". A page needs an entry here before it can
    /// be reached by that name.
    /// </summary>
    private void RegisterRoutes()
    {
        Routing.RegisterRoute("HomeLoader", typeof(HomeLoader));
        Routing.RegisterRoute("Home", typeof(Home));
        Routing.RegisterRoute("Notifications", typeof(Notifications));
        Routing.RegisterRoute("NotificationDetails", typeof(NotificationDetails));
        Routing.RegisterRoute("LocationDetails", typeof(LocationDetails));
        Routing.RegisterRoute("DealDetails", typeof(DealDetails));
        Routing.RegisterRoute("Profile", typeof(Profile));
        Routing.RegisterRoute("PersonalInfo", typeof(PersonalInfo));
        Routing.RegisterRoute("EditProfile", typeof(EditProfile));
        Routing.RegisterRoute("Transactions", typeof(Transactions));
        Routing.RegisterRoute("TransactionDetails", typeof(TransactionDetails));
        Routing.RegisterRoute("NotificationSettings", typeof(NotificationSettings));
        Routing.RegisterRoute("Feedback", typeof(Feedback));
        Routing.RegisterRoute("Help", typeof(Help));
        Routing.RegisterRoute("TermsAndConditions", typeof(TermsAndConditions));
        Routing.RegisterRoute("NoInternet", typeof(NoInternet));
        Routing.RegisterRoute("UpdateNeeded", typeof(UpdateNeeded));
        Routing.RegisterRoute("Register", typeof(Register));
        Routing.RegisterRoute("SignInRegisterBase", typeof(SignInRegisterBase));
        Routing.RegisterRoute("ForgotPassword", typeof(ForgotPassword));
        Routing.RegisterRoute("ForgotPasswordEmailSent", typeof(ForgotPasswordEmailSent));
        Routing.RegisterRoute("AgeVerifyStageOne", typeof(AgeVerifyStageOne));
        Routing.RegisterRoute("AgeRestrictedAll", typeof(AgeRestrictedAll));
        Routing.RegisterRoute("TalrizoAgeVerified", typeof(TalrizoAgeVerified));
        Routing.RegisterRoute("TalrizoIdentityQuiz", typeof(TalrizoIdentityQuiz));
        Routing.RegisterRoute("TalrizoCertify", typeof(TalrizoCertify));
        Routing.RegisterRoute("TobaccoManufacturerDeals", typeof(TobaccoManufacturerDeals));
        Routing.RegisterRoute("AlcoholDeals", typeof(AlcoholDeals));
        Routing.RegisterRoute("TobaccoOffers", typeof(TobaccoOffers));
    }

    /// <summary>
    /// WeakReferenceMessenger holds this shell weakly. Each handler receives the recipient and the
    /// message, and Send calls handlers synchronously on the sender's thread.
    /// </summary>
    private void RegisterEventMessages(IConnectivityService service)
    {
        WeakReferenceMessenger.Default.Register<InitialLocationsLoadedMessage>(this, HandleInitialLocationsLoadedMessage);
        WeakReferenceMessenger.Default.Register<RefreshConnectionMessage>(this, HandleRefreshConnectionEvent);
        WeakReferenceMessenger.Default.Register<AddDealToSavedDealsMessage>(this, HandleAddToFavoriteDealsMessage);
        WeakReferenceMessenger.Default.Register<AddLocationToFavoriteLocationsMessage>(this, HandleAddToFavoriteLocationsMessage);
        WeakReferenceMessenger.Default.Register<RemoveDealFromSavedDealsMessage>(this, HandleRemoveFromFavoriteDealsMessage);
        WeakReferenceMessenger.Default.Register<RemoveLocationFromFavoriteLocationsMessage>(this, HandleRemoveFromFavoriteLocationsMessage);
        WeakReferenceMessenger.Default.Register<NotificationDismissedMessage>(this, HandleNotificationDismissedMessage);
        WeakReferenceMessenger.Default.Register<NotificationReadMessage>(this, HandleNotificationReadMessage);
        WeakReferenceMessenger.Default.Register<PushNotificationSelectedMessage>(this, HandlePushNotificationSelectedMessage);

        // This one client is reused for every request made through this class, currently the ZIP
        // geocode lookup in GetZipCoordinates.
        SharedHttpClient = new HttpClient();

        _connectivityService = service;
        // Connectivity changes and RefreshConnectionMessage both end in
        // HandleNoInternetConnection.
        _connectivityService.SetEventHandler(HandleConnectivityChangedEvent);
    }

    /// <summary>
    /// Runs synchronously by blocking on each async call, and tries the first stored loyalty login
    /// against the server. There are four outcomes. A valid user is signed in, and a reply with an
    /// empty card number deletes the stored login. A network error or timeout keeps the login for a
    /// later attempt, and any other exception deletes it. A null reply changes nothing.
    /// </summary>
    public void InitialSignInCheck()
    {
        string cardNumber = "";
        string lastName = "";
        string encryptedPasswordNew = "";
        string decryptedPasswordNew = "";

        try
        {
            // GetAwaiter().GetResult() blocks the calling thread until the repository returns.
            // Exceptions come out unwrapped, which lets the typed catch filters below match them.
            var devices = App.DeviceLoyaltyMemberRepo.GetDeviceLoyaltyMemberAsync().GetAwaiter().GetResult();

            // Only the first stored record is used. With no record, the method returns before
            // making any request.
            if (devices != null && devices.Count > 0 && devices[0] != null)
            {
                cardNumber = devices[0].LoyaltyNumber;
                lastName = Encryption.Decrypt(devices[0].EncryptedPassword);
                // A null EncryptedPasswordNew becomes empty. In that case the request sends the
                // decrypted EncryptedPassword value (held in lastName) as the password; otherwise
                // it sends the decrypted new password.
                encryptedPasswordNew = devices[0].EncryptedPasswordNew ?? string.Empty;
                decryptedPasswordNew = Encryption.Decrypt(encryptedPasswordNew);
            }
            else
            {
                return;
            }

            // Validate credentials
            var validateCardRequest = new ValidateCardRequest
            {
                CardNumberPrefixes = null,
                CardNumber = cardNumber,
                LastName = lastName,
                AlternateId = null,
                Password = string.IsNullOrEmpty(encryptedPasswordNew) ? lastName : decryptedPasswordNew,
                UseLastName = LoadedData.TestUserLogin
            };

            // Call the service method
            CardMemberUser validateUser = WebClients.SharedClient
                .ValidatePostGresCredentials(validateCardRequest)
                .ConfigureAwait(false)
                .GetAwaiter()
                .GetResult();

            // Handle validation results
            if (validateUser?.CardID != null && validateUser?.CardNumber != "")
            {
                // A null reply fails the CardID check through ?. and falls through both branches.
                // A CardNumber of null passes this test, because only the empty string is
                // rejected.
                OnSignIn(validateUser);
                return;
            }

            // If the CardNumber is empty, delete the device
            if (validateUser != null && validateUser.CardNumber == "")
            {
                // An empty card number is treated as rejected credentials, so the stored login is
                // removed and is not tried on the next launch.
                App.DeviceLoyaltyMemberRepo
                    .DeleteDeviceLoyaltyMemberAsync(devices[0])
                    .GetAwaiter()
                    .GetResult();
            }
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            // The server was not reached: the saved login stays for the next try.
            StaticUtilities.DebugMessage(ex.Message);
        }
        catch (Exception ex)
        {
            // Any failure other than a network error or timeout leads to the stored login being
            // removed. With an empty device list, devices[0] throws and the inner catch swallows
            // it.
            StaticUtilities.DebugMessage(ex.Message);

            // Handle unexpected errors
            try
            {
                var devices = App.DeviceLoyaltyMemberRepo.GetDeviceLoyaltyMemberAsync().GetAwaiter().GetResult();
                if (devices != null)
                {
                    App.DeviceLoyaltyMemberRepo
                        .DeleteDeviceLoyaltyMemberAsync(devices[0])
                        .GetAwaiter()
                        .GetResult();
                }
            }
            catch
            {
                // Ignore exceptions here, as the goal is just to clean up the sign-in state
            }
        }
    }


    private void HandleRefreshConnectionEvent(object sender, RefreshConnectionMessage message)
    {
        HandleNoInternetConnection(sender);
    }

    private void HandleConnectivityChangedEvent(object sender, ConnectivityChangedEventArgs e)
    {
        HandleNoInternetConnection(sender);
    }

    /// <summary>
    /// Deals are identified by Id together with DealType, so two deals with the same Id but
    /// different types can both be in the wallet. The server insert is sent even when the deal was
    /// already in the list. SafeFireAndForget starts the task without awaiting it, so this handler
    /// returns before the server replies.
    /// </summary>
    private void HandleAddToFavoriteDealsMessage(object recipient, AddDealToSavedDealsMessage message)
    {
        if (message.Deal == null)
        {
            return;
        }

        try
        {
            if (WalletDeals.SingleOrDefault(x => x.Id == message.Deal.Id && x.DealType == message.Deal.DealType) == null)
            {
                WalletDeals.Add(message.Deal);
            }

            WebClients.SharedClient.InsertWalletPromotion(CardMemberUser.CardID, message.Deal.Id, message.Deal.DealType)
            .SafeFireAndForget();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// A location is saved in three places: the in-memory WalletLocations list, the local
    /// WalletRepository and the server. An exception part-way through leaves the earlier steps in
    /// place.
    /// </summary>
    private void HandleAddToFavoriteLocationsMessage(object recipient, AddLocationToFavoriteLocationsMessage message)
    {
        var location = message.Value;

        if (location == null)
        {
            return;
        }

        try
        {
            if (WalletLocations.SingleOrDefault(x => x.StoreId == location.StoreId) == null)
            {
                WalletLocations.Add(location);
            }

            App.WalletRepository.AddLocation(location);

            // A non-numeric CardID is sent as card 0. For example, "00123" becomes 123 and "abc"
            // becomes 0.
            if (!int.TryParse(CardMemberUser.CardID, out int cardId))
            {
                cardId = 0;
            }

            WebClients.SharedClient.InsertWalletStore(cardId, location.StoreId)
            .SafeFireAndForget();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// Ids of zero or below are ignored. The server delete is sent even when no matching deal is in
    /// the list. OnSignIn also sends this message for each expired deal.
    /// </summary>
    private void HandleRemoveFromFavoriteDealsMessage(object recipient, RemoveDealFromSavedDealsMessage message)
    {
        if (message.Id <= 0)
        {
            return;
        }

        try
        {
            BaseDeal deal = WalletDeals.SingleOrDefault(x => x.Id == message.Id && x.DealType == message.DealType);

            if (deal != null)
            {
                WalletDeals.Remove(deal);
            }

            WebClients.SharedClient.DeleteWalletPromotion(CardMemberUser.CardID, message.Id, message.DealType)
            .SafeFireAndForget();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// Mirrors the add handler: the location is removed from memory and the local repository, and a
    /// server delete is started without awaiting it.
    /// </summary>
    private void HandleRemoveFromFavoriteLocationsMessage(object recipient, RemoveLocationFromFavoriteLocationsMessage message)
    {
        var locationId = message.Value;

        if (locationId <= 0)
        {
            return;
        }

        try
        {
            SyrenoAppLocation location = WalletLocations.SingleOrDefault(x => x.StoreId == locationId);

            if (location != null)
            {
                WalletLocations.Remove(location);
            }

            App.WalletRepository.RemoveLocation(locationId);

            if (!int.TryParse(CardMemberUser.CardID, out int cardId))
            {
                cardId = 0;
            }

            WebClients.SharedClient.DeleteWalletStore(cardId, locationId)
            .SafeFireAndForget();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// Only notifications already in the Notifications list are updated; unknown ids are ignored.
    /// Setting Active to false makes this notification no longer count in the result of
    /// HandleNotifications.
    /// </summary>
    private void HandleNotificationReadMessage(object recipient, NotificationReadMessage message)
    {
        if (message.Value <= 0)
        {
            return;
        }

        Notification notification = Notifications.SingleOrDefault(x => x.NotificationId == message.Value);

        if (notification == null)
        {
            return;
        }

        notification.Active = false;

        try
        {
            App.NotificationRepository.EditNotification(notification);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// Dismissal sets only Dismissed and leaves Active unchanged, so a dismissed notification that
    /// was never read still counts as active.
    /// </summary>
    private void HandleNotificationDismissedMessage(object recipient, NotificationDismissedMessage message)
    {
        if (message.Value <= 0)
        {
            return;
        }

        Notification notification = Notifications.SingleOrDefault(x => x.NotificationId == message.Value);

        if (notification == null)
        {
            return;
        }

        notification.Dismissed = true;

        try
        {
            App.NotificationRepository.EditNotification(notification);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    private void HandlePushNotificationSelectedMessage(object recipient, PushNotificationSelectedMessage message)
    {
        _pushNotificationSelected = true;
    }

    // Checks the status of the internet connection
    private async void HandleNoInternetConnection(object sender)
    {
        // A boolean 'connection' is returned with a true or a false if internet is available or not.
        // Redirects the user to the NoInternet page when there is no connection available

        try
        {
            // Shell.Current is null until the shell has been attached. Without this check, the
            // page and navigation lookups below would fail.
            if (Current == null)
            {
                return;
            }

            bool connection = await _connectivityService.GetConnectivityAsync();

            if (!connection)
            {
                // The page type is checked so that repeated connectivity events do not push more
                // than one NoInternet page.
                if (Current.CurrentPage.GetType() != typeof(NoInternet))
                {
                    await Current.GoToAsync("NoInternet");
                }
            }
            else
            {
                // When the connection is back, every page above the root is removed, and that
                // includes a NoInternet page pushed earlier.
                ClearNavigationStack();
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }
    }

    /// <summary>
    /// Only section (tab) changes clear the stack. Pushes and pops within a section keep their
    /// history.
    /// </summary>
    protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        base.OnNavigating(args);

        if (Current == null)
        {
            return;
        }

        if (args.Source == ShellNavigationSource.ShellSectionChanged)
        {
            ClearNavigationStack();
        }
    }

    // Returns the current state of the connectivity service
    public bool GetConnectivity()
    {
        return _connectivityService.GetConnectivity();
    }

    /// <summary>
    /// Walks from the top of the stack down to index 1 and keeps index 0, the root. Example: with
    /// [root, A, B], B is removed and then A. A stack holding only the root is left unchanged.
    /// </summary>
    public void ClearNavigationStack()
    {
        INavigation navigation = Current.Navigation;
        var navStack = navigation.NavigationStack;

        // Remove all pages except the root
        for (int i = navStack.Count - 1; i >= 1; i--)
        {
            navigation.RemovePage(navStack[i]);
        }
    }

    // Signs in the given user, loads the wallet and notifies subscribers.
    public async void OnSignIn(CardMemberUser user)
    {
        // Session state is set before the first await, so code that runs while the wallet loads
        // already sees a signed-in user.
        CardMemberUser = user;
        StaticUtilities.UserSignedIn = true;
        SignedIn = true;

        WalletLocations = await GetWalletLocations(user);
        WalletDeals = await GetWalletDeals(user);

        DateTime now = DateTime.Now;
        // ExpirationDate of DateTime.MinValue means the deal has no expiry. ToList takes a
        // snapshot because the Send below runs the remove handler synchronously, and that handler
        // removes from WalletDeals during the loop.
        foreach (var deal in WalletDeals.Where(x => x.ExpirationDate != DateTime.MinValue && x.ExpirationDate < now).ToList())
        {
            WeakReferenceMessenger.Default.Send(new RemoveDealFromSavedDealsMessage(deal.Id, deal.DealType));
        }

        // Safely convert CardID to an integer
        int cardId = 0;

        try
        {
            // Convert.ToInt32 returns 0 for a null CardID. A non-numeric CardID throws, the
            // exception is swallowed, and cardId stays 0.
            cardId = Convert.ToInt32(user.CardID);
        }
        catch { }

        // Runs after SignedIn is set to true, because UpdateAlternativeHomeLogo fetches logos only
        // for a signed-in user.
        await UpdateAlternativeHomeLogo();

        // Retrieve and assign reward card data asynchronously
        LoadedData.RewardCardBase64s = await WebClients.SharedClient.GetRewardCardBase64(cardId);

        // Both messages are sent on the main thread so that their subscribers run on the UI
        // thread.
        await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new SignInMessage(CardMemberUser)));
        await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new AgeVerifiedMessage()));
    }

    public void OnSignOut()
    {
        if (!SignedIn)
        {
            // Nothing is cleared when no user is signed in.
            Toast.Make("User not signed in.", CommunityToolkit.Maui.Core.ToastDuration.Long, 14).Show();
            return;
        }

        try
        {
            // A missing status is treated as empty, which ClearEAIVFields reads as status 0.
            if (!App.DeviceSpecRepo.TryGetDeviceSpecValue("UserEAIVStatus", out string userEAIVStatus))
            {
                userEAIVStatus = string.Empty;
            }

            ClearEAIVFields(userEAIVStatus);

            var devices = App.DeviceLoyaltyMemberRepo.GetDeviceLoyaltyMemberAsync().GetAwaiter().GetResult();
            // Removes the first stored login so that InitialSignInCheck finds nothing on the next
            // launch. With no stored record, devices[0] throws into the catch below.
            App.DeviceLoyaltyMemberRepo.DeleteDeviceLoyaltyMemberAsync(devices[0]);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }
        finally
        {
            // This block runs even when the stored-data cleanup above threw, so the in-memory
            // session is always reset.
            WalletDeals = [];
            WalletLocations = [];
            Notifications = [];
            StaticUtilities.UserSignedIn = false;
            // The outgoing user is kept so SignOutMessage can carry it after CardMemberUser is
            // cleared.
            var signedOutUser = CardMemberUser;
            CardMemberUser = null;
            SignedIn = false;

            if (LoadedData.AlternateHomeLogoBase64s.Count > 0)
            {
                // With SignedIn now false, this call compares an empty list against the stored
                // logos, clears them and sends UpdateHomeLogoMessage.
                UpdateAlternativeHomeLogo();
            }

            WeakReferenceMessenger.Default.Send(new SignOutMessage(signedOutUser));
            WeakReferenceMessenger.Default.Send(new AgeVerifiedMessage());
            ClearNavigationStack();
            CurrentItem = (ShellItem)Current.Items[0].Items[0]; //a hack to update the tab text color on signout            
        }
    }

    /// <summary>
    /// Builds the logo list for the current state: fetched from the server for a signed-in user
    /// with a CardID, otherwise empty. It stores the list and notifies subscribers only when it
    /// differs, element by element, from LoadedData.AlternateHomeLogoBase64s. Example: stored ["x"]
    /// and signed out gives [], which differs, so the stored list is cleared and the message is
    /// sent. A non-numeric CardID makes Convert.ToInt32 throw out of this method.
    /// </summary>
    private async Task UpdateAlternativeHomeLogo()
    {
        var logos = new List<string>();

        if (SignedIn)
        {
            if (!string.IsNullOrEmpty(CardMemberUser?.CardID))
            {
                logos = await WebClients.SharedClient.AlternativeHomeLogoBase64(Convert.ToInt32(CardMemberUser.CardID));
            }
        }

        if (!logos.SequenceEqual(LoadedData.AlternateHomeLogoBase64s))
        {
            LoadedData.AlternateHomeLogoBase64s = logos;
            await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new UpdateHomeLogoMessage()));
        }
    }

    /// <summary>
    /// An empty status counts as 0. A positive status also clears "AlcoholAgeVerified". A
    /// non-numeric status makes Convert.ToInt32 throw before any key is written, and the exception
    /// goes to OnSignOut's catch, which skips the login deletion there.
    /// </summary>
    private static void ClearEAIVFields(string userEAIVStatus)
    {
        int iStatusID = 0;

        if (!string.IsNullOrEmpty(userEAIVStatus))
        {
            iStatusID = Convert.ToInt32(userEAIVStatus);
        }

        if (iStatusID > 0)
        {
            App.DeviceSpecRepo.UpSertDeviceSpec("AlcoholAgeVerified", "");
        }

        // These keys are overwritten with empty strings rather than removed.
        App.DeviceSpecRepo.UpSertDeviceSpec("RJREAIVStatus", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVId", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVCardId", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVCustId", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVCardNum", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVTobaccoResponses", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVStatus", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVFirstName", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVLastName", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVAddress", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVCity", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVState", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVZip", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVEmail", "");
        App.DeviceSpecRepo.UpSertDeviceSpec("UserEAIVPhone", "");
    }

    /// <summary>
    /// Returns true at once once configuration has loaded. Otherwise it loads configuration and
    /// then, only on success, tries the stored login and fetches locations if none are loaded yet.
    /// Because of ConfigureAwait(false), the steps after the first await may run on a thread-pool
    /// thread, including the blocking InitialSignInCheck.
    /// </summary>
    public async Task<bool> LoadConfigurationAttributes()
    {
        if (_ConfigurationsLoadedSuccessfully)
        {
            return true;
        }

        _ConfigurationsLoadedSuccessfully = await DataLoader.LoadConfigAttributes().ConfigureAwait(false);

        if (!_ConfigurationsLoadedSuccessfully)
        {
            return false;
        }

        InitialSignInCheck();

        // The location load is skipped when initial locations are already present, for example
        // from an earlier successful call.
        if (LoadedData.initialLocations == null || !LoadedData.initialLocations.Any())
        {
            await GetUserLocationData();
        }

        return true;
    }

    /// <summary>
    /// Fetches server notifications for the account and this device (DeviceId is 0 when none is
    /// stored). Conversions that return null are dropped, and the rest are added to the local
    /// repository. The in-memory list is then reloaded from the repository. The result is true only
    /// if at least one stored notification is still active.
    /// </summary>
    public async Task<bool> HandleNotifications()
    {
        var syrenoAppNotifications = await WebClients.SharedClient.GetNotifications(StaticUtilities.StaticAccountIdInt, DeviceId);

        if (syrenoAppNotifications != null)
        {
            foreach (var new_notification in syrenoAppNotifications.Select(Notification.ConvertSyrenoAppNotification).Where(notification => notification != null))
            {
                App.NotificationRepository.AddNotification(new_notification);
            }
        }

        // The read and dismiss handlers search this reloaded list, so notifications stored on
        // earlier runs can be updated too.
        Notifications = App.NotificationRepository.GetNotifications();

        return Notifications != null && Notifications.Any(x => x.Active);
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Reads HeaderColor from the first merged resource dictionary. This lookup is outside the
        // try, so a missing key is not caught here.
        var headerColor = (Color)Application.Current.Resources.MergedDictionaries.First()["HeaderColor"];

        try
        {
            // IsAndroidVersionAtLeast returns false on other platforms, so the status bar colour
            // is set only on Android API 22 or later.
            if (OperatingSystem.IsAndroidVersionAtLeast(22, 0, 0, 0))
            {
                // A pure white header colour is swapped for light gray before it is applied to the
                // status bar.
                if (headerColor.Equals(Color.FromArgb("#FFFFFF")))
                {
                    headerColor = Colors.LightGray;
                }

                statusBar.StatusBarColor = headerColor;
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }
    }

    /// <summary>
    /// Cancels only while GetCurrentLocation is waiting. The cancelled lookup throws,
    /// GetCurrentLocation catches it and returns null.
    /// </summary>
    public void CancelRequest()
    {
        if (_isCheckingLocation && _cancelTokenSource != null && !_cancelTokenSource.IsCancellationRequested)
        {
            _cancelTokenSource.Cancel();
        }
    }

    /// <summary>
    /// Blocks on an HTTP request to a geocoding service and reads every "location" element in the
    /// XML reply; when there are several, the last one wins. A reply with no such element gives (0,
    /// 0). A "location" element without a lat or lng child throws a NullReferenceException.
    /// </summary>
    private Location GetZipCoordinates(string zip)
    {
        var url = "http://maps.googleapis.com/maps/api/geocode/xml?components=postal_code:" + zip.Trim() + "&sensor=false";
        string xmlData = SharedHttpClient.GetStringAsync(url).GetAwaiter().GetResult();

        var doc = new XmlDocument();
        doc.LoadXml(xmlData);
        XmlNodeList coordinateNodes = doc.GetElementsByTagName("location");

        string lat = "";
        string lng = "";

        foreach (XmlNode coordinateNode in coordinateNodes)
        {
            lat = coordinateNode.SelectSingleNode("lat").InnerText;
            lng = coordinateNode.SelectSingleNode("lng").InnerText;
        }

        // The invariant culture makes "40.71" parse as 40.71 on devices whose locale uses a comma
        // as the decimal separator.
        return lat == "" ? new Location(0, 0) : new Location(Convert.ToDouble(lat, CultureInfo.InvariantCulture), Convert.ToDouble(lng, CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Checks if the user is signed in. If not, displays a modal prompting the user to sign in or 
    /// return to the app, depending on the provided title.
    /// </summary>
    /// <param name="title">The title of the modal, indicating which feature requires signing in.</param>
    public void UserSignedInCheck(string title)
    {
        if (!SignedIn)
        {
            // The first button always signs in. The second returns to the app, and its action
            // depends on the title: only the exact title "FAVORITE LOCATIONS" sends the user to
            // the Locations map, and any other title pops the current page.
            var buttonBehaviors = new ButtonBehavior[2];

            // Always display a "Sign In" button
            buttonBehaviors[0] = new ButtonBehavior("SIGN IN", HandleSignIn, StaticUtilities.ppLight, Colors.White);

            // Determine the appropriate cancel button action based on the title
            buttonBehaviors[1] = title == "FAVORITE LOCATIONS"
                ? new ButtonBehavior("GO BACK TO APP", HandleCancelLocationsHome, Colors.WhiteSmoke, Colors.Black)
                : new ButtonBehavior("GO BACK TO APP", HandleCancel, Colors.WhiteSmoke, Colors.Black);

            // Configure the modal popup
            ModalModel modal = new(title, "Please sign in to view", buttonBehaviors, Color.FromArgb("#444444"), Colors.White, Colors.White, Colors.Black, 300)
            {
                CornerRadius = 35,
                MessageFontSize = 15,
                ButtonsPerLine = 1
            };

            // Attempt to show the modal
            try
            {
                // PushAsync is not awaited, so this catch sees only exceptions thrown before the
                // push returns its task.
                MopupService.Instance.PushAsync(new UniPopup(modal));
            }
            catch (Exception ex)
            {
                StaticUtilities.DebugMessage(ex.Message);
            }
        }
    }

    /// <summary>
    /// The signature matches the callback expected by ButtonBehavior. The sign-in page is pushed
    /// onto the current navigation stack.
    /// </summary>
    private void HandleSignIn(object sender, EventArgs e, bool verified = false)
    {
        Navigation.PushAsync(new SignInRegisterBase());
    }

    /// <summary>
    /// Pops the top page of the shell's navigation stack, returning the user to the page below it.
    /// </summary>
    public void HandleCancel(object sender, EventArgs e, bool verified = false)
    {
        Navigation.PopAsync();
    }

    /// <summary>
    /// The "///" prefix makes Home an absolute route, replacing the current navigation stack.
    /// </summary>
    public void HandleCancelBasePageHome(object sender, EventArgs e, bool verified = false)
    {
        GoToAsync("///Home");
    }
    /// <summary>
    /// Passes the Map tab's name as "DefaultTab", so the Locations page can open on its map tab.
    /// </summary>
    public void HandleCancelLocationsHome(object sender, EventArgs e, bool verified = false)
    {
        Dictionary<string, object> parameters = new() { { "DefaultTab", Enums.TabTypes.Locations.Map.ToString() } };
        GoToAsync($"//Locations", parameters);
    }

    /// <summary>
    /// Starts five server requests at once and awaits them all. The results are mapped into one
    /// list in a fixed order: deals, coupons, redemptions, clubs, then "for me" deals. Three of the
    /// requests are keyed by the numeric card id (0 when CardID is not numeric), and two by the
    /// card number. If any request fails, Task.WhenAll throws and no list is returned. A null
    /// result makes its Select throw.
    /// </summary>
    private static async Task<List<BaseDeal>> GetWalletDeals(CardMemberUser user)
    {
        List<BaseDeal> walletDeals = [];

        if (!int.TryParse(user.CardID, out int iCardID))
        {
            iCardID = 0;
        }

        int iAccountID = StaticUtilities.StaticAccountIdInt;

        // Define all tasks
        Task<List<SyrenoAppDeal>> getWalletDealsTask = WebClients.SharedClient.GetWalletDeals(iCardID, iAccountID);
        Task<List<SyrenoAppDeal>> getWalletCouponsTask = WebClients.SharedClient.GetWalletCoupons(iCardID, iAccountID);
        Task<List<SyrenoAppRedemption>> getWalletRedemptionsTask = WebClients.SharedClient.GetWalletRedemptions(user.CardNumber);
        Task<List<SyrenoAppClub>> getWalletClubsTask = WebClients.SharedClient.GetWalletClubs(user.CardNumber);
        Task<List<SyrenoAppDeal>> getWalletForMeDealsTask = WebClients.SharedClient.GetWalletForMeDeals(iCardID);

        // Wait for all tasks to complete
        await Task.WhenAll(
            getWalletDealsTask,
            getWalletCouponsTask,
            getWalletRedemptionsTask,
            getWalletClubsTask,
            getWalletForMeDealsTask
        );

        // Process results
        walletDeals.AddRange(getWalletDealsTask.Result.Select(Deal.MapFromSyrenoAppDeal));
        walletDeals.AddRange(getWalletCouponsTask.Result.Select(Coupon.MapFromSyrenoAppDeal));
        walletDeals.AddRange(getWalletRedemptionsTask.Result.Select(Redemption.MapFromSyrenoRedemption));
        walletDeals.AddRange(getWalletClubsTask.Result.Select(CardClub.MapFromSyrenoCardClub));
        walletDeals.AddRange(getWalletForMeDealsTask.Result.Select(ForMeDeal.MapFromSyrenoAppDeal));

        return walletDeals;
    }

    /// <summary>
    /// Locally stored wallet locations are returned first, without contacting the server. Otherwise
    /// the user's location is ensured and the server is asked for locations near it. A non-empty
    /// reply is stored locally and returned. An empty or null reply returns the local result, which
    /// may itself be null or empty.
    /// </summary>
    private async Task<List<SyrenoAppLocation>> GetWalletLocations(CardMemberUser user)
    {
        var localLocations = App.WalletRepository.GetLocations();

        if (localLocations is not null && localLocations.Any())
        {
            return localLocations;
        }

        if (LoadedData.initialLocations == null || !LoadedData.initialLocations.Any())
        {
            await GetUserLocationData();
        }

        if (!int.TryParse(user.CardID, out int iCardID))
        {
            iCardID = 0;
        }

        int iAccountID = StaticUtilities.StaticAccountIdInt;
        var walletLocations = await WebClients.SharedClient.GetWalletLocations(iCardID, iAccountID, LoadedData.userLocation.Latitude, LoadedData.userLocation.Longitude);

        if (walletLocations is null || !walletLocations.Any())
        {
            return localLocations;
        }

        foreach (var location in walletLocations)
        {
            App.WalletRepository.AddLocation(location);
        }

        return walletLocations;
    }

    /// <summary>
    /// The pattern `is not { } user` both rejects a null CardMemberUser and binds it to user. If
    /// the request fails, the points become "0". Example: a user with "150" whose request throws is
    /// set to "0", and UpdatePointsMessage is sent because the value changed.
    /// </summary>
    public async Task UpdateCurrentPoints()
    {
        if (!SignedIn || CardMemberUser is not { } user)
        {
            return;
        }

        string updatedPoints = "0";

        try
        {
            updatedPoints = await WebClients.SharedClient.GetCurrentPoints(user.CardNumber);
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }

        bool pointsChanged = !string.Equals(updatedPoints, user.CurrentPoints);
        user.CurrentPoints = updatedPoints;

        if (pointsChanged)
        {
            WeakReferenceMessenger.Default.Send(new UpdatePointsMessage());
        }
    }

    /// <summary>
    /// Returns true at once when a user location is already known. Otherwise the location comes
    /// from the device when permission is granted, or else from the signed-in user's ZIP code. If
    /// neither gives a value, (0, 0) is used. The first location list is then loaded; a result
    /// below 1 sends the app to NoInternet and returns false.
    /// </summary>
    public async Task<bool> GetUserLocationData()
    {
        if (LoadedData.userLocation != null)
        {
            return true;
        }

        var status = await CheckAndRequestLocationPermission();

        if (status == PermissionStatus.Granted)
        {
            LoadedData.userLocation = await GetCurrentLocation();
        }
        else if (CardMemberUser?.Zip != null)
        {
            var coordinate = await WebClients.SharedClient.GetCoordinatesByZipcode(CardMemberUser.Zip);

            if (coordinate != null)
                LoadedData.userLocation = new Location(Convert.ToDouble(coordinate.latitude), Convert.ToDouble(coordinate.longitude));
        }

        // Safely convert CardID to an integer
        if (!int.TryParse(CardMemberUser?.CardID, out var cardId))
        {
            cardId = 0;
        }

        var accountId = StaticUtilities.StaticAccountIdInt;

        // This fallback means LoadLocations and GetWalletLocations always receive coordinates,
        // even when permission is refused and no ZIP code is available.
        if (LoadedData.userLocation == null)
        {
            LoadedData.userLocation = new Location(0, 0);
        }

        if (LoadedData.initialLocations == null || !LoadedData.initialLocations.Any())
        {
            // This runs synchronously. The check below reads LoadedData.initialLocations after
            // this call, and when it has entries the InitialLocationsLoadedMessage enables the
            // Locations tab.
            var result = DataLoader.LoadLocations(cardId, accountId, "", LoadedData.userLocation.Latitude, LoadedData.userLocation.Longitude);

            // initially load
            if (LoadedData.initialLocations != null && LoadedData.initialLocations.Any())
            {
                await MainThread.InvokeOnMainThreadAsync(() => WeakReferenceMessenger.Default.Send(new InitialLocationsLoadedMessage()));
            }

            try
            {
                // When the count is already 1, Release throws; the exception is caught and written
                // to the console.
                _locationPermissionChecked.Release();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            if (result < 1)
            {
                await GoToAsync("NoInternet");
                return false;
            }

            return true;
        }

        return true;
    }

    /// <summary>
    /// Always overwrites LoadedData.userLocation, unlike GetUserLocationData. With permission
    /// granted the current position is used, when denied the last known position, and otherwise the
    /// synchronous ZIP lookup or (0, 0). A null from GetCurrentLocation or GetCachedLocation leaves
    /// userLocation null.
    /// </summary>
    public async void HandlePermissionsAndSettingUserLocation()
    {
        var status = await CheckAndRequestLocationPermission();

        if (status == PermissionStatus.Granted)
        {
            LoadedData.userLocation = await GetCurrentLocation();
        }
        else if (status == PermissionStatus.Denied)
        {
            LoadedData.userLocation = await GetCachedLocation();
        }
        else if (CardMemberUser?.Zip != null)
        {
            LoadedData.userLocation = GetZipCoordinates(CardMemberUser.Zip.ToString());
        }
        else
        {
            LoadedData.userLocation = new Location(0, 0);
        }
    }

    /// <summary>
    /// The tab is found by its exact title "Locations". SingleOrDefault throws if two tab bar items
    /// share that title.
    /// </summary>
    private void HandleInitialLocationsLoadedMessage(object recipient, InitialLocationsLoadedMessage message)
    {
        var locationSection = BottomNavBar.Items.SingleOrDefault(x => x.Title == "Locations");

        if (locationSection != null && !locationSection.IsEnabled)
        {
            locationSection.IsEnabled = true;
        }
    }

    /// <summary>
    /// A granted status is returned at once. On iOS, a denied status is returned without asking
    /// again, and any other status triggers a permission prompt. On other platforms, the checked
    /// status is returned without a request. Example: Denied on Android returns Denied, while
    /// Unknown on iOS shows the prompt.
    /// </summary>
    public async Task<PermissionStatus> CheckAndRequestLocationPermission()
    {
        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();

        if (status == PermissionStatus.Granted)
        {
            return status;
        }

        if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // Cannot request again on iOS
            return status;
        }

        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
        }

        return status;
    }

    /// <summary>
    /// Asks for a medium-accuracy position and waits at most 10 seconds. A timeout, a cancellation
    /// from CancelRequest or any other exception returns null. The finally block clears
    /// _isCheckingLocation on every path, so CancelRequest has no effect once the lookup ends.
    /// </summary>
    private async Task<Location> GetCurrentLocation()
    {
        try
        {
            _isCheckingLocation = true;
            GeolocationRequest request = new(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(10));
            _cancelTokenSource = new CancellationTokenSource();
            Location location = await Geolocation.Default.GetLocationAsync(request, _cancelTokenSource.Token);

            if (location != null)
            {
                return location;
            }
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex.Message);
        }
        finally
        {
            _isCheckingLocation = false;
        }

        return null;
    }

    /// <summary>
    /// Returns the position the platform last recorded, or null when none is available or the call
    /// throws.
    /// </summary>
    public async Task<Location> GetCachedLocation()
    {
        try
        {
            return await Geolocation.Default.GetLastKnownLocationAsync();
        }
        catch (Exception ex)
        {
            StaticUtilities.DebugMessage(ex);
        }

        return null;
    }
}
