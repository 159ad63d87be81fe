/*
 * Builds the logged user's notification items once, newest first, when the view is created. A
 * refresher's minute timer is tied to the view's lifetime, so the ages advance only while the view
 * is loaded.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using alroVel.Notification;
using alroVel.User;
using Caliburn.Micro;

namespace EvriNia.RightBar
{
    /// <summary>
    /// The logged user's notifications in the right bar, newest first.
    /// </summary>
    public partial class NotificationsView : UserControl
    {
        private readonly NotificationViewModelNowRefresher _refresher;

        public NotificationsView()
        {
            InitializeComponent();
            var user = IoC.Get<dravivioUsersManager>().LoggedUser;
            var messenger = IoC.Get<IEventAggregator>();
            // ToArray copies the manager's list before sorting, so later changes to that list do
            // not reach this view.
            var items = IoC.Get<dravivioNotificationManager>().NotificationList.ToArray()
                .OrderByDescending(n => n.Created)
                .Select(n => new NotificationViewModel(n, user, messenger)).ToList();
            notifications.ItemsSource = items;
            _refresher = new NotificationViewModelNowRefresher(() => items);
            Loaded += (s, e) => _refresher.Start();
            Unloaded += (s, e) => _refresher.Stop();
        }

        /// <summary>
        /// The DataContext of the clicked element is the item's view model.
        /// </summary>
        private void Open_Click(object sender, RoutedEventArgs e)
        {
            ((NotificationViewModel)((FrameworkElement)sender).DataContext).Open();
        }
    }
}
