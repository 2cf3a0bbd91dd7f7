/*
 * Shows the bound notification list and handles its interactions: tapping an item marks it read,
 * broadcasts a read message on the default messenger and opens the details route with that
 * notification as a parameter. The trash action only broadcasts a dismissed message, after the
 * user confirms. Each arrival at the page reloads data through the view model.
 */
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Models;
using Universal.ViewModels;

namespace Universal.Pages;

public partial class Notifications : ContentPage
{
  public NotificationsVM NotificationsVM { get; private set; }
  private static AppShell _currentShell => Shell.Current as AppShell;

  public Notifications(NotificationsVM vm)
  {
    InitializeComponent();

    // The same view model instance serves as both binding source and the property the handlers
    // call.
    BindingContext = NotificationsVM = vm;
  }

  private async void NotificationDetails_Clicked(object sender, TappedEventArgs e)
  {
    var ctrl = sender as BindableObject;
    if (ctrl != null)
    {
      // The tapped control's binding context is the list item's Notification.
      var notification = (Notification)ctrl.BindingContext;

      NotificationsVM.ReadNotification(notification);

      WeakReferenceMessenger.Default.Send(new NotificationReadMessage(notification.NotificationId));

      await NotificationsVM.NavigateAsync(
        "NotificationDetails",
        new Dictionary<string, object>
        {
          ["Notification"] = notification,
        }
      );
    }
  }

  private async void Trash_Clicked(object sender, EventArgs e)
  {
    var ctrl = sender as BindableObject;
    if (ctrl != null)
    {
      var confirm = await DisplayAlert("Delete Notification", "Are you sure?", "Yes", "No");
      if (confirm)
      {
        await NotificationsVM.InvokeAction(() =>
        {
          var notification = (Notification)ctrl.BindingContext;

          WeakReferenceMessenger.Default.Send(
            new NotificationDismissedMessage(notification.NotificationId)
          );
        });
      }
    }
  }

  protected override async void OnNavigatedTo(NavigatedToEventArgs args)
  {
    base.OnNavigatedTo(args);

    NotificationsVM.ForceReload();

    await NotificationsVM.LoadData();

    // Checked after loading, so signed-out users see a sign-in prompt in the empty view.
    if (!_currentShell.SignedIn)
      lEmptyViewMessage.Text = "No active notifications. Please sign in to view.";
  }

  public void Back_Pressed(object sender, EventArgs e)
  {
    Navigation.RemovePage(this);
  }
}
