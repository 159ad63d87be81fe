/*
 * Drives the dashboard screen, which has a rotating promo carousel, a first row that mixes unread
 * notifications with running challenges, and a second row of unfinished career tasks. DoLoad
 * subscribes to messenger messages, dashboard synchronization, notification saves and user
 * changes, starts the promo timer and the notification refresher, and then starts a sync; DoUnload
 * undoes these steps. The rows are rebuilt when synchronization finishes, when notifications are
 * saved, or when a width change alters how many items fit. SizeChanged stores that item count in a
 * field, and both row loaders use it.
 */
using Caliburn.Micro;
using alroVel.Challenge;
using alroVel.Dashboard;
using alroVel.Device;
using alroVel.Notification;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using EvriNia.Helper;
using EvriNia.Main;
using EvriNia.RightBar;
using EvriNia.Routes.PreTraining;
using EvriNia.Settings.Bike;
using EvriNia.User;
using EvriNia.Workouts;

namespace EvriNia.Dashboard
{
    public class DashboardViewModel : ViewModelBase, IHandle<RefreshTrainerMessage>
    {
        /// <summary>
        /// SizeChanged uses both values, in pixels, to work out how many items fit across the first
        /// row.
        /// </summary>
        private const int PADDING = 20;
        private const int ITEM_WIDTH = 170;

        private readonly dravivioDashboard _dashboard;
        private readonly dravivioNotificationList _notificationList;

        private IEnumerable<dravivioChallengeInfo> _challenges;
        private IEnumerable<NotificationViewModel> _notifications;
        private IEnumerable<CareerTaskViewModel> _careerTasks;
        /// <summary>
        /// Holds -1 until the first SizeChanged, so the first real size always differs and triggers
        /// a reload.
        /// </summary>
        private int _firstRowItems = -1;

        private dravivioUser _user;
        private int _selectedPromosIndex;
        private DispatcherTimer _autoPromoTimer;
        private readonly NotificationViewModelNowRefresher _notificationRefresher;

        public DashboardViewModel(dravivioDashboardManager dashboardManager, dravivioNotificationManager notificationManager, dravivioUsersManager usersManager)
        {
            _dashboard = dashboardManager.Dashboard;
            _notificationList = notificationManager.NotificationList;
            _user = usersManager.LoggedUser;

            _autoPromoTimer = new DispatcherTimer();
            _autoPromoTimer.Interval = TimeSpan.FromSeconds(5);
            _autoPromoTimer.Tick += AutoPromoTimer_Tick;

            // The refresher gets a getter rather than the list, so each call reads whatever
            // Notifications holds after the latest reload.
            _notificationRefresher = new NotificationViewModelNowRefresher(() => Notifications);
        }

        public IEnumerable<dravivioDashboardPromo> Promos => _dashboard.Promos;

        public int SelectedPromosIndex
        {
            get { return _selectedPromosIndex; }
            set
            {
                _selectedPromosIndex = value;
                NotifyOfPropertyChange(nameof(SelectedPromosIndex));
            }
        }

        public IEnumerable<dravivioChallengeInfo> Challenges
        {
            get { return _challenges; }
            set
            {
                _challenges = value;
                NotifyOfPropertyChange(nameof(Challenges));
            }
        }

        public IEnumerable<NotificationViewModel> Notifications
        {
            get { return _notifications; }
            set
            {
                _notifications = value;
                NotifyOfPropertyChange(nameof(Notifications));
            }
        }

        public dravivioUserCareerLevel CareerLevelNext => _user.CareerLevelNext;

        public IEnumerable<CareerTaskViewModel> CareerTasks
        {
            get { return _careerTasks; }
            set
            {
                _careerTasks = value;
                NotifyOfPropertyChange(nameof(CareerTasks));
            }
        }


        public bool TrainerSelected
        {
            // False both when there is no device manager and when no trainer is set.
            get { return _user.DeviceManager?.Trainer != null; }
        }


        protected override void DoLoad()
        {
            LoadPromos();

            // Handlers are attached before Synchronize, so a synchronization that finishes during
            // that call still reaches them.
            _messenger.Subscribe(this);
            _dashboard.SynchronizationFinished += Dashboard_SynchronizationFinished;
            _notificationList.onSave += NotificationList_Saved;
            _user.PropertyChanged += User_PropertyChanged;

            AutoPromoStart();
            _notificationRefresher.Start();

            _dashboard.Synchronize();
        }

        protected override void DoUnload()
        {
            _notificationRefresher.Stop();
            AutoPromoStop();

            _messenger.Unsubscribe(this);
            _user.PropertyChanged -= User_PropertyChanged;
            _notificationList.onSave -= NotificationList_Saved;
            _dashboard.SynchronizationFinished -= Dashboard_SynchronizationFinished;
        }

        public void AutoPromoStart()
        {
            _autoPromoTimer.Start();
        }

        public void AutoPromoStop()
        {
            _autoPromoTimer.Stop();
        }


        public void ConnectTrainer()
        {
            NotificationHide(); // hide notification

            // When a BlueGiga device exists but its use is not switched on, its hardware is
            // checked once before connecting.
            if (_user.DeviceManager.BlueGiga != null)
            {
                if (!_user.DeviceManager.SwitchUseBlueGiga)
                {
                    _user.DeviceManager.BlueGiga.CheckHwOneTime();
                }
            }

            // A false result ends the attempt without saving the bike or showing anything.
            if (!BikeSettingsUtil.ConnectTrainer(_user.DeviceManager, this)) return;

            var trainer = _user.DeviceManager.Trainer;

            if (trainer == null)
            {
                return;
            }

            var trainerController = trainer.ResistanceContorollerDevice;


            // Only once a trainer is actually set is the binding refreshed, the selected bike
            // saved, and the detail shown for the trainer's resistance controller.
            NotifyOfPropertyChange(nameof(TrainerSelected));
            _user.Bikes.SelectedBike.Save();

            BikeSettingsUtil.ShowTrainerDetail(trainerController, _user); // show detail
        }

        public void Help()
        {
            OpenUriHelper.Open("http://bit.do/vt-compatibility");
        }


        private void AutoPromoTimer_Tick(object sender, EventArgs e)
        {
            // With zero or one promo there is nothing to rotate, and this also avoids a modulo by
            // zero.
            if (_dashboard.Promos.Count <= 1) return;
            // Wraps around: with three promos, index 2 becomes (2 + 1) % 3 = 0.
            SelectedPromosIndex = (SelectedPromosIndex + 1) % _dashboard.Promos.Count;
        }

        public void OpenPromo(dravivioDashboardPromo promo)
        {
            // The two in-app types treat ActionValue as the id of a route or a workout to open in
            // pretraining; every other type opens the promo's Link.
            switch (promo.Type)
            {
                // in-app navigation
                case dravivioDashboardPromoType.InAppRoute:
                    ShowRoutePretraining(promo.ActionValue);
                    break;

                case dravivioDashboardPromoType.InAppWorkout:
                    ShowWorkoutPretraining(promo.ActionValue); 
                    break;
                     
                default:
                    OpenUriHelper.Open(promo.Link);
                    break;
            }
        }

        public void SizeChanged(Size size)
        {
            // PADDING / 2 is integer division, so 10 is subtracted; a width of 1000 gives
            // floor(990 / 170) = 5 items, and the Max below keeps at least one.
            var firstRowItems = (int)Math.Floor((size.Width - PADDING / 2) / ITEM_WIDTH);
            firstRowItems = Math.Max(1, firstRowItems);
            // Rows are rebuilt only when the number of items that fit changes, not on every
            // resize.
            if (_firstRowItems != firstRowItems)
            {
                _firstRowItems = firstRowItems;
                LoadFirstRow();
                LoadSecondRow();
            }
        }

        private void LoadPromos()
        {
            NotifyOfPropertyChange(() => Promos);
        }

        public void ShowMyCareer()
        {
            _messenger.PublishOnUIThread(new MainNavigateMessage(new MyCareerView()));
        }

        private void LoadFirstRow()
        {
            var now = DateTime.Now;
            // Only challenges whose end date has not passed are candidates.
            var possibleChallenges = _dashboard.ChallengeInfos.Where(c => c.DateTo >= now);

            var challengesCount = possibleChallenges.Count();
            var notifications = GetNotifications();
            var notofoicationsCount = notifications.Count();

            // notificationsCount holds how many challenges to show. Each challenge takes two slots
            // and each notification takes one. Challenges first get a quarter of the slots,
            // notifications fill the rest, and any leftover widens the challenge share. Example
            // with 5 slots, 3 challenges and no notifications: min(3, 1) = 1, notifications 0, 5 -
            // 2 = 3 left over, so challenges become min(3, 5 / 2) = 2.
            var notificationsCount = Math.Min(challengesCount, _firstRowItems / 4);
            // Before the first SizeChanged the count is -1: -1 / 4 truncates to 0, this becomes
            // negative and Take returns nothing, so the row is empty.
            var notificationsWithoutActions = Math.Min(notofoicationsCount, _firstRowItems - (2 * notificationsCount));

            if (_firstRowItems - (2 * notificationsCount + notificationsWithoutActions) > 0)
            {
                notificationsCount = Math.Min(challengesCount, (_firstRowItems - notificationsWithoutActions) / 2);
            }

            Notifications = notifications.Take(notificationsWithoutActions).Select(n => new NotificationViewModel(n, _user, _messenger).WithNow(now)).ToList();


            // Challenges are ordered by user time sum, then by earliest end, then by title, before
            // the computed count is taken.
            Challenges =
                possibleChallenges.ToArray()
                    .OrderBy(c => c.UserTimeSum)
                    .ThenBy(c => c.DateTo)
                    .ThenBy(c => c.Title)
                    .Take(notificationsCount)
                    .ToList();
        }

        private void LoadSecondRow()
        {
            var careerTasks = _dashboard.CareerTasks;
            // A null or empty task list clears the row instead of showing an empty collection.
            if (careerTasks == null || careerTasks.Count <= 0)
            {
                CareerTasks = null;
                return;
            }

            var currentUnitSystem = _user.UnitSystem;

            // One fewer task than first-row items, but never below one; with the initial -1 this
            // still yields one.
            var tasksCount = Math.Max(1, _firstRowItems - 1);

            // Finished tasks are dropped and the rest are ordered by Id, so the open tasks with
            // the lowest ids fill the row.
            CareerTasks = careerTasks.Where(t => !t.IsFinished)
                .OrderBy(t => t.Id)
                .Take(tasksCount)
                .Select(t => new CareerTaskViewModel(t, currentUnitSystem, _messenger))
                .ToList();
        }

        /// <summary>
        /// Returns only unread notifications: first those listed in the dashboard's
        /// NotificationIds, in that order, then the rest, with new-friend notifications first and
        /// the newest first within each group.
        /// </summary>
        private IEnumerable<dravivioNotification> GetNotifications()
        {
            // get notifications

            var allNotification = _notificationList.ToArray().Where(n => !n.IsReadAny).ToList();
            var sortedKeys = _dashboard.NotificationIds;

            var sortedNotifications = new List<dravivioNotification>(sortedKeys.Count);
            foreach (var nid in sortedKeys)
            {
                var toAdd = allNotification.FirstOrDefault(n => n.UniqueId.Equals(nid));
                // Ids with no unread match are skipped. Because a matched item is removed, a
                // repeated id finds nothing the second time and each notification appears once.
                if (toAdd == null) continue;
                sortedNotifications.Add(toAdd);
                allNotification.Remove(toAdd);
            }

            var newNotifications = allNotification.OrderByDescending(n => n.Type == dravivioNotificationType.NewFriend).ThenByDescending(n => n.Created);

            return sortedNotifications.Concat(newNotifications).ToList();
        }


        private void ShowRoutePretraining(string strId)
        {
            _routeStarter = new PretrainingRouteStarter();
            _routeStarter.Start(strId);
        }

        private void ShowWorkoutPretraining(string strId)
        {
            _workoutStarter = new PretrainingWorkoutStarter();
            _workoutStarter.Start(strId);
        }


        private void Dashboard_SynchronizationFinished(alroVel.Synchronization.dravivioISynchronizable syncObject, bool success)
        {
            LoadPromos();
            LoadFirstRow();
            LoadSecondRow();
        }

        private void NotificationList_Saved(alroVel.dravivioIStorable storageObject)
        {
            // Only the first row depends on notifications, so the second row is left as it is.
            LoadFirstRow();
        }

        private void User_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards only the user's CareerLevelNext change, under the same name, to this view
            // model's bindings.
            var careerNextProp = nameof(CareerLevelNext);
            if (e.PropertyName == careerNextProp)
            {
                NotifyOfPropertyChange(careerNextProp);
            }
        }

        public void Handle(RefreshTrainerMessage message)
        {
            // The message signals that the trainer may have changed, so bindings re-read
            // TrainerSelected.
            NotifyOfPropertyChange(nameof(TrainerSelected));
        }


        private PretrainingWorkoutStarter _workoutStarter;
        private PretrainingRouteStarter _routeStarter;
    }
}
