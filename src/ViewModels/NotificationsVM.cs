/*
 * Keeps the signed-in user's notification list and the count of active notifications for binding.
 * _LoadData builds the list from the current shell's notifications. Messenger handlers remove a
 * dismissed notification or empty everything on sign-out. Changes to the active set end by
 * recomputing NotificationCount, which counts only Active items, so reading a notification lowers
 * the count without removing it from the list.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;
using Universal.Events;
using Universal.Models;


namespace Universal.ViewModels
{
    public partial class NotificationsVM : BaseVM
    {
        /// <summary>
        /// Observable collection of notifications.
        /// </summary>
        [ObservableProperty]
        private ObservableCollection<Notification> _notifications;

        /// <summary>
        /// Number of items in Notifications whose Active flag is set, recomputed by
        /// UpdateNotificationCount rather than tracked incrementally.
        /// </summary>
        [ObservableProperty] 
        private int _notificationCount;

        
        public NotificationsVM()
        {
            Notifications = new();

            // WeakReferenceMessenger holds the recipient weakly, so these registrations do not
            // keep the view model alive.
            WeakReferenceMessenger.Default.Register<NotificationDismissedMessage>(this, HandleNotificationDismissedMessage);
            WeakReferenceMessenger.Default.Register<SignOutMessage>(this, HandleSignOutMessage);
        }


        protected override async Task<bool> _LoadData()
        {
            if (_currentShell == null)
            { return false; }

            // When the shell has no notifications, the current list is kept and the load still
            // reports success.
            if(_currentShell.Notifications != null && _currentShell.Notifications.Any())
            {
                // Drops dismissed items and keeps the first of any duplicate NotificationId. It
                // then sorts by newest SentDate; ties put items with a PriorityId first, then
                // lower PriorityId, then lower id. Example: two items sent together with priority
                // 2 and no priority come out in that order.
                var notifications = _currentShell.Notifications.Where(x => !x.Dismissed)
                                             .GroupBy(x => x.NotificationId).Select(g => g.First())
                                             .OrderByDescending(x => x.SentDate)
                                             .ThenByDescending(x => x.PriorityId.HasValue)
                                             .ThenBy(x => x.PriorityId)
                                             .ThenBy(x => x.NotificationId)
                                             .ToList();

                Notifications = new ObservableCollection<Notification>(notifications);

                UpdateNotificationCount();
            }

            return true;
        }


        public void AddNotification(Notification notification)
        {
            if (notification == null)
            { return; }

            // The grouping in _LoadData and this check keep ids unique, which SingleOrDefault
            // needs because it throws when more than one item matches.
            var verifyNotification = Notifications.SingleOrDefault(x => x.NotificationId == notification.NotificationId);

            if (verifyNotification == null)
            {
                Notifications.Add(notification);
            }
        }


        public void UpdateNotificationCount()
        {
            NotificationCount = Notifications != null ? Notifications.Count(x => x.Active) : 0;
        }


        public void ReadNotification(Notification notification)
        {
            if (notification == null)
            { return; }

            var match = Notifications.SingleOrDefault(x => x.NotificationId == notification.NotificationId);

            if (match == null)
            { return; }

            // Changes the instance held in the collection, which may differ from the argument, so
            // the item stays listed but drops out of the count.
            match.Active = false;

            UpdateNotificationCount();
        }

        private void DismissNotification(int notificationId)
        {

            if (notificationId <= 0)
            { return; }

            var match = Notifications.SingleOrDefault(x => x.NotificationId == notificationId);

            if (match == null)
            { return; }

            Notifications.Remove(match);

            UpdateNotificationCount();
        }

        public void ForceReload()
        {
            IsWorking = false;
            _isLoaded = false;
            // Empties the existing collection in place, so bindings to this instance see the
            // removals.
            Notifications.Clear();
        }

        private void HandleSignOutMessage(object recipient, SignOutMessage message)
        {
            Notifications = new ObservableCollection<Notification>();
            NotificationCount = 0;
        }


        private void HandleNotificationDismissedMessage(object recipient, NotificationDismissedMessage message)
        { DismissNotification(message.Value); }
    }
}
