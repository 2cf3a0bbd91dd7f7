/*
 * Shows the details of one notification and the actions it offers. Shell navigation passes a
 * Notification as a query property, and its setter hands it to the view model injected in the
 * constructor and binds that view model to the page. OnNavigatedTo then loads the data and shrinks
 * the image row when there is no image. The click handlers open the deal details, confirm a coupon
 * in a popup before using it, send the P+ offer through an age-verification check, or dismiss the
 * notification through the messenger and remove the page.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Mopups.Services;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Models;
using Universal.Events;
using Universal.Enums;
using Universal.ViewModels;
using Universal.Utilities;

namespace Universal.Pages
{
    [QueryProperty(nameof(Notification), nameof(Notification))]
    public partial class NotificationDetails : ContentPage
    {
        public NotificationDetailsVM NotificationDetailsVM { get; private set; }

        /// <summary>
        /// The app shell, which the handlers use for the sign-in state, the card member user,
        /// analytics events and navigation.
        /// </summary>
        private static AppShell _currentShell => Shell.Current as AppShell;

        public NotificationDetails(NotificationDetailsVM vm)
        {
            InitializeComponent();
            NotificationDetailsVM = vm;
        }

        public Notification Notification
        {
            set
            {
                // The constructor must have assigned the view model before Shell sets this
                // property; a null notification leaves the binding context unchanged.
                if (value != null && NotificationDetailsVM != null)
                {
                    NotificationDetailsVM.SetNotification(value);
                    BindingContext = NotificationDetailsVM;
                }
            }
        }

        private void HandleDealClicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new DealDetails(NotificationDetailsVM.NotificationDeal));
        }

        private async void HandlePPlusCouponClicked(object sender, EventArgs e)
        {
            // A user who is not signed in gets the sign-in prompt, and no status lookup or
            // navigation happens.
            if(_currentShell.SignedIn == false)
            {
                _currentShell.UserSignedInCheck("Attention");
                return;
            }

            AgeVerifyVM ageVerifyVM = new AgeVerifyVM();
            ageVerifyVM.PopulateFromCardMemberUser();
            ageVerifyVM.DestinationPage = "TobaccoOffers";

            TalrizoEaivStatuses talrizoAvStatus = await StaticUtilities.GetTalrizoEaivStatus(_currentShell.CardMemberUser);

            // Authenticated goes to the P+ content or the offers list, Certified goes to the
            // identity quiz, and Verified goes to the certify page. NeedsVerification and any
            // other status go to stage one of age verification.
            switch (talrizoAvStatus)
            {
                case TalrizoEaivStatuses.Authenticated:
                    StaticUtilities.RegisterDigitalDataEvent("Click", _currentShell, "", "NotificationDetails", $"{NotificationDetailsVM.PPlus.TalrizoDigitalAssetId}", "P+");

                    // An authenticated user sees the P+ HTML when it is present and the tobacco
                    // offers list otherwise.
                    if (!string.IsNullOrEmpty(NotificationDetailsVM.PPlus.NonmodalHtml))
                    {
                        await Navigation.PushAsync(new PPlusDetails(NotificationDetailsVM.PPlus.NonmodalHtml));
                    }
                    else
                    {
                        await _currentShell.Navigation.PushAsync(new TobaccoOffers(new TobaccoDealsVM()), true);
                    }
                    break;
                case TalrizoEaivStatuses.Certified:
                    StaticUtilities.RegisterDigitalDataEvent("Click", _currentShell, "", "NotificationDetails", "", "P+");
                    MainThread.BeginInvokeOnMainThread(() => { _currentShell.Navigation.PushAsync(new TalrizoIdentityQuiz(ageVerifyVM)); });
                    break;
                case TalrizoEaivStatuses.Verified:
                    StaticUtilities.RegisterDigitalDataEvent("Click", _currentShell, "", "NotificationDetails", "", "P+");
                    MainThread.BeginInvokeOnMainThread(() => { _currentShell.Navigation.PushAsync(new TalrizoCertify(ageVerifyVM)); });
                    break;
                case TalrizoEaivStatuses.NeedsVerification:
                default:
                    StaticUtilities.RegisterDigitalDataEvent("Click", _currentShell, "", "NotificationDetails", "", "P+");
                    // The second status is fetched only on this path and passed to stage one
                    // together with the numeric value of the first status.
                    string cyrotorAVStatus = await StaticUtilities.GetCYROTOREaivStatus(_currentShell);
                    MainThread.BeginInvokeOnMainThread(() => { _currentShell.Navigation.PushAsync(new AgeVerifyStageOne(ageVerifyVM, (int)talrizoAvStatus, cyrotorAVStatus)); });
                    break;
            }
        }

        public void HandleCouponClicked(object sender, EventArgs e)
        {
            // The popup has one button per line: "USE COUPON" runs HandleUseCoupon, and "GO BACK
            // TO APP" runs HandleCancel, which does nothing.
            ButtonBehavior[] buttons = new ButtonBehavior[2];
            buttons[0] = new ButtonBehavior("USE COUPON", HandleUseCoupon, StaticUtilities.ppLight, Colors.White);
            buttons[1] = new ButtonBehavior("GO BACK TO APP", HandleCancel, Colors.WhiteSmoke, Colors.Black);
            ModalModel modal = new ModalModel("COUPON", "Do you really want to use this coupon?", buttons, Color.FromArgb("#444444"), Colors.White, Colors.White, Colors.Black, 300, 0, null);
            modal.CornerRadius = 35;
            modal.MessageFontSize = 15;
            modal.ButtonsPerLine = 1;
            try
            {
                // Exceptions thrown while starting the popup push are logged and not shown to the
                // user.
                MopupService.Instance.PushAsync(new UniPopup(modal), true);
            }
            catch (Exception exc)
            {
                StaticUtilities.DebugMessage(exc);
            }
        }

        /// <summary>
        /// This matches the ButtonBehavior callback shape, and the verified flag is ignored. The
        /// coupon is marked used before the deal details page opens.
        /// </summary>
        private void HandleUseCoupon(Object sender, EventArgs e, bool verified = false)
        {
            NotificationDetailsVM.UseCoupon();
            Navigation.PushAsync(new DealDetails(NotificationDetailsVM.NotificationDeal));
        }

        public void HandleCancel(Object sender, EventArgs e, bool verified = false)
        {
            //do nothing to cancel
        }

        private async void Trash_Tapped(object sender, TappedEventArgs e)
        {
            // A tap from anything other than a Border is ignored.
            Border ctrl = sender as Border;
            if (ctrl == null) return;
            bool answer = await DisplayAlert("Delete Notification", "Are you sure?", "Yes", "No");

            if (answer)
            {
                // The id in the dismissal message lets listeners drop the notification; the page
                // then removes itself from the navigation stack.
                NotificationDetailsVM vm = (NotificationDetailsVM)ctrl.BindingContext;
                WeakReferenceMessenger.Default.Send(new NotificationDismissedMessage(vm.Notification.NotificationId));
                Navigation.RemovePage(this);
            }
        }

        public void Back_Pressed(Object sender, EventArgs e)
        {
            Navigation.RemovePage(this);
        }

        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);

            // LoadData finishes before the image check, so the check reads the notification set
            // through the query property.
            await NotificationDetailsVM.LoadData();
            
            if (string.IsNullOrEmpty(NotificationDetailsVM.Notification.MessageImagePath))
            {
                // With no image path, the image row shrinks to a fixed height of 10.
                imageRow.Height = new GridLength(10);
            }
        }
    }
}
