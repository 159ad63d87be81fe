/*
 * Runs the right sidebar, where a tab state picks which view fills Content and a flag tracks
 * whether any notification is unread. The tab commands set ActiveTab, whose setter builds the new
 * view and raises every derived flag. DoLoad picks a starting tab and starts listening for
 * notification saves, and DoUnload stops listening.
 */
using alroVel.Notification;
using System.Linq;
using System.Windows;
using EvriNia.Activities;

namespace EvriNia.RightBar
{
    public class RightBarViewModel : ViewModelBase
    {
        private RightBarTab _activeTab = RightBarTab.None;
        private FrameworkElement _content;
        private bool _unreadNotification;

        private readonly dravivioNotificationList _notificationList;
        private readonly alroVel.Activity.dravivioActivityManager _activityManager; 

        /// <summary>
        /// None means no tab has been chosen yet; DoLoad replaces it on the first load.
        /// </summary>
        public enum RightBarTab
        {
            None,
            Activities,
            Notifications,
            Friends
        }

        public RightBarViewModel(dravivioNotificationManager notificationManager, alroVel.Activity.dravivioActivityManager activityManager)
        {
            _notificationList = notificationManager.NotificationList;
            _activityManager = activityManager;
        }

        public bool ActivitiesActive => _activeTab == RightBarTab.Activities;

        public bool NotificationsActive => _activeTab == RightBarTab.Notifications;

        public bool FriendsActive => _activeTab == RightBarTab.Friends;

        private RightBarTab ActiveTab
        {
            get { return _activeTab; }
            set
            {
                // Selecting the current tab again returns early, so its view is not rebuilt and no
                // change notifications fire.
                if (_activeTab == value) return;
                _activeTab = value;
                // Content is set first; then the tab and each of the three active flags are
                // announced, because all of them derive from _activeTab.
                SetContent();
                NotifyOfPropertyChange(nameof(ActiveTab));
                NotifyOfPropertyChange(() => ActivitiesActive);
                NotifyOfPropertyChange(() => NotificationsActive);
                NotifyOfPropertyChange(() => FriendsActive);
            }
        }

        public FrameworkElement Content
        {
            get { return _content; }
            set
            {
                _content = value;
                NotifyOfPropertyChange(nameof(Content));
            }
        }

        public bool UnreadNotification
        {
            get { return _unreadNotification; }
            set
            {
                _unreadNotification = value;
                NotifyOfPropertyChange(nameof(UnreadNotification));
            }
        }

        protected override void DoLoad()
        {
            _notificationList.onSave += NotificationList_onSave;
            // A starting tab is chosen only on the first load; later loads keep the tab that was
            // last active.
            if (ActiveTab == RightBarTab.None)
            {
                // Activities open if there are any, otherwise Notifications.
                if (_activityManager.HasActivities)
                {
                    ActiveTab = RightBarTab.Activities;
                }
                else
                {
                    ActiveTab = RightBarTab.Notifications;
                }
            }
            // Called directly with null so the unread flag is set at once rather than on the next
            // save; the handler ignores its argument.
            NotificationList_onSave(null);
        }

        protected override void DoUnload()
        {
            _notificationList.onSave -= NotificationList_onSave;
        }

        public void ShowActivities()
        {
            ActiveTab = RightBarTab.Activities;
        }

        public void ShowNotifications()
        {
            ActiveTab = RightBarTab.Notifications;
        }

        public void ShowFriends()
        {
            ActiveTab = RightBarTab.Friends;
        }

        private void SetContent()
        {
            switch (ActiveTab)
            {
                // Values outside the listed tabs leave Content unchanged.
                default:
                    return;

                case RightBarTab.None:
                    Content = null;
                    break;

                case RightBarTab.Activities:
                    // Each switch creates a fresh view instance.
                    Content = new LatestActivitiesView();
                    break;

                case RightBarTab.Notifications:
                    Content = new NotificationsView();
                    break;

                case RightBarTab.Friends:
                    Content = new FriendsView();
                    break;
            }
        }

        private void NotificationList_onSave(alroVel.dravivioIStorable storageObject)
        {
            // True when at least one notification in the list is unread; an empty list gives
            // false.
            UnreadNotification = _notificationList.Any(n => !n.IsReadAny);
        }
    }
}
