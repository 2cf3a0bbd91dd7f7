/*
 * Starts the app. The constructor shows a loader window, then loads configuration attributes and,
 * if they load, tries to sign in again with a stored loyalty member. When that work ends, the
 * window's page switches to the injected shell. The sign-in check decrypts the first stored
 * member's saved passwords, validates them with the server and keeps the returned user in a static
 * property. A reply with an empty card number removes the stored member, while network failures
 * keep it. Static properties create one shared instance of each repository on first use.
 */
using System.IO;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Messaging;
using PatronPoints.Net;
using Universal.Events;
using Universal.Models;
using Universal.Pages;
using Universal.SqliteEntities;
using Universal.SqliteRepositories;
using Universal.Utilities;
using Universal.WebClients;

namespace Universal
{
    public partial class App : Application
    {
        /// <summary>
        /// Shell passed to the constructor; kept until startup loading finishes and it replaces the
        /// loader page.
        /// </summary>
        AppShell shell;

        /// <summary>
        /// Set by LoadConfigurationAttributes; once true, later calls return at once without
        /// reloading or repeating the sign-in check.
        /// </summary>
        public static bool InitialLoadConfigurationsLoadedSuccessfully = false;

        /// <summary>
        /// User returned by startup validation, with Password overwritten by the password that was
        /// sent; stays null when there is no stored member or validation fails.
        /// </summary>
        public static CardMemberUser InitialLoadCardMemberUser { get; set; }

        // Radius in km of the Locations map around its centre; the Locations page sets it when it zooms.
        public static double mapUnits = 1000;

        /// <summary>
        /// Backing fields for the repository properties below; each stays null until its property
        /// is first read.
        /// </summary>
        static DeviceSpecRepository deviceSpecRepo = null;

        static DeviceLoyaltyMemberRepository deviceLoyaltyMemberRepo = null;

        static WalletRepository _walletRepository = null;

        static NotificationRepository _notificationRepository = null;

        public App(AppShell mainPage)

        {
            InitializeComponent();

            shell = mainPage;

            // Forces the light theme whatever the device setting is.
            App.Current.UserAppTheme = AppTheme.Light;

            // Not awaited. The continuation runs whether the load returns true, returns false or
            // throws, so the shell replaces the loader after every attempt. The page change is
            // marshalled to the main thread.
            LoadConfigurationAttributes().ContinueWith(t =>
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // Replaces the HomeLoader page of the window built in CreateWindow.
                    Windows[0].Page = shell;
                });
            });
        }

        protected override Window CreateWindow(IActivationState activationState)
        {
            // The first page is HomeLoader, shown while the constructor's load runs.
            return new Window(new HomeLoader());
        }

        /// <summary>
        /// Returns true if configuration loaded now or earlier. Returns false if DataLoader reports
        /// failure, and then the sign-in check is skipped, so sign-in only runs after configuration
        /// has loaded.
        /// </summary>
        public async Task<bool> LoadConfigurationAttributes()
        {
            if (InitialLoadConfigurationsLoadedSuccessfully)
            {
                return true;
            }

            InitialLoadConfigurationsLoadedSuccessfully = await DataLoader.LoadConfigAttributes();

            if (InitialLoadConfigurationsLoadedSuccessfully == false)
            {
                return false;
            }

            await InitialSignInCheck();

            return true;
        }

        public async Task InitialSignInCheck()
        {
            string loyaltyNumber = "";
            string password = "";
            string encryptedPasswordNew = "";
            string passwordNew = "";
            List<SqliteEntities.DeviceLoyaltyMember> deviceLoyaltyMemberList = new List<SqliteEntities.DeviceLoyaltyMember>();
            try
            {
                // Only the first stored record is used; an empty list or a null first entry ends
                // the check with no sign-in.
                deviceLoyaltyMemberList = await DeviceLoyaltyMemberRepo.GetDeviceLoyaltyMemberAsync();
                if (deviceLoyaltyMemberList.Count > 0)
                {
                    if (deviceLoyaltyMemberList[0] != null)
                    {
                        loyaltyNumber = deviceLoyaltyMemberList[0].LoyaltyNumber;
                        password = Encryption.Decrypt(deviceLoyaltyMemberList[0].EncryptedPassword);
                        // A null new encrypted password counts as empty; a non-empty one is
                        // decrypted and sent instead of the old password.
                        encryptedPasswordNew = deviceLoyaltyMemberList[0].EncryptedPasswordNew ?? "";
                        if (encryptedPasswordNew != "")
                        {
                            passwordNew = Encryption.Decrypt(encryptedPasswordNew);
                        }
                        else
                        {
                            passwordNew = "";
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                else
                {
                    return;
                }

                // For example, with both passwords stored, Password is the decrypted new one,
                // while LastName always carries the decrypted old one.
                ValidateCardRequest validateCardRequest = new ValidateCardRequest()
                {
                    CardNumberPrefixes = null,
                    CardNumber = loyaltyNumber,
                    LastName = password,
                    AlternateId = null,
                    Password = encryptedPasswordNew != "" ? passwordNew : password,
                    UseLastName = LoadedData.TestUserLogin
                };
                CardMemberUser cardMemberUser;
                // ConfigureAwait(false) lets the remaining code run off the original context; only
                // static fields and repository calls follow.
                cardMemberUser = await SharedClient.ValidatePostGresCredentials(validateCardRequest).ConfigureAwait(false);
                // Success needs a non-null CardID and a non-empty card number.
                if (cardMemberUser?.CardID != null && cardMemberUser.CardNumber != "")
                {
                    InitialLoadCardMemberUser = cardMemberUser;
                    InitialLoadCardMemberUser.Password = validateCardRequest.Password;
                }
                else if (cardMemberUser != null && cardMemberUser.CardNumber.Equals(""))
                {
                    // An empty card number is taken as rejected credentials, so the stored member
                    // is deleted and the next start does not retry. A null reply leaves the member
                    // in place.
                    await DeviceLoyaltyMemberRepo.DeleteDeviceLoyaltyMemberAsync(deviceLoyaltyMemberList[0]);
                }
            }
            catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
            {
                // The server was not reached: the saved login stays for the next start.
                StaticUtilities.DebugMessage(ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure rereads the stored members and deletes the first one; errors
                // during this cleanup are ignored.
                StaticUtilities.DebugMessage(ex.Message);
                try
                {
                    deviceLoyaltyMemberList = await DeviceLoyaltyMemberRepo.GetDeviceLoyaltyMemberAsync();
                    if (deviceLoyaltyMemberList is not null)
                        await DeviceLoyaltyMemberRepo.DeleteDeviceLoyaltyMemberAsync(deviceLoyaltyMemberList[0]);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Created on first read and reused afterwards; the other repository properties follow the
        /// same pattern.
        /// </summary>
        public static DeviceSpecRepository DeviceSpecRepo
        {
            get
            {
                if (deviceSpecRepo == null)
                {
                    deviceSpecRepo = new();
                }

                return deviceSpecRepo;
            }
        }

        public static DeviceLoyaltyMemberRepository DeviceLoyaltyMemberRepo
        {
            get
            {
                // The database file lives in the local application data folder.
                if (deviceLoyaltyMemberRepo == null)
                    deviceLoyaltyMemberRepo = new DeviceLoyaltyMemberRepository(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "deviceLoyaltyMember.db3"));
                return deviceLoyaltyMemberRepo;
            }
        }

        public static WalletRepository WalletRepository
        {
            get
            {
                if (_walletRepository == null)
                    _walletRepository = new WalletRepository();
                return _walletRepository;
            }
        }

        public static NotificationRepository NotificationRepository
        {
            get
            {
                if (_notificationRepository == null)
                    _notificationRepository = new NotificationRepository();
                return _notificationRepository;
            }
        }
        private void RefreshButton_Clicked(object sender, EventArgs e)
        {
            // Sends a RefreshConnectionMessage carrying true through the default weak-reference
            // messenger, for whatever recipients are registered.
            WeakReferenceMessenger.Default.Send(new RefreshConnectionMessage(true));
        }
    }
}
