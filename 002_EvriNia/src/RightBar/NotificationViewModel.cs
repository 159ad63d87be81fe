/*
 * Wraps notifications for display. Each item reports its age against a Now value it holds, and a
 * refresher moves that Now on every minute so the shown ages advance without rereading the
 * notifications. Opening an item sets its local read flag and then opens its web address, if it
 * has one.
 */
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using alroVel.Notification;
using alroVel.User;
using Caliburn.Micro;
using EvriNia.Helper;

namespace EvriNia.RightBar
{
    /// <summary>
    /// One notification in a list: its texts, how long ago it came, and opening it, which marks
    /// it read on this machine.
    /// </summary>
    public class NotificationViewModel : PropertyChangedBase
    {
        private readonly dravivioUser _user;
        private readonly IEventAggregator _messenger;
        /// <summary>
        /// Fixed at construction; Age changes only when Now is set.
        /// </summary>
        private DateTime _now = DateTime.Now;

        public NotificationViewModel(dravivioNotification notification, dravivioUser user, IEventAggregator messenger)
        {
            Notification = notification;
            _user = user;
            _messenger = messenger;
        }

        public dravivioNotification Notification { get; private set; }
        public string Title => Notification.Title;
        public string Text => Notification.Text;
        public string LogoUrl => Notification.LogoUrl;

        /// <summary>Time since the notification came, counted to Now: "5 min", "3 hours", "2 days".</summary>
        public string Age
        {
            get
            {
                var age = _now - Notification.Created;
                // Only whole units are shown. 26 hours gives 1 day, 3 days uses the few form and 7
                // days the many form. The counts come from Days, Hours and Minutes, not from the
                // totals.
                if (age.TotalDays >= 1)
                    return string.Format("{0} {1}", age.Days, age.Days == 1 ? Resources.txtDays1 : age.Days < 5 ? Resources.txtDaysFew : Resources.txtDaysMany);
                if (age.TotalHours >= 1)
                    return string.Format("{0} {1}", age.Hours, age.Hours == 1 ? Resources.txtHours1 : age.Hours < 5 ? Resources.txtHoursFew : Resources.txtHoursMany);
                // Math.Max keeps a Created later than Now from showing negative minutes.
                return string.Format("{0} {1}", Math.Max(0, age.Minutes), Resources.txtMin);
            }
        }

        public DateTime Now
        {
            get { return _now; }
            set
            {
                _now = value;
                // Raises a change for Age, the value the bindings show, rather than for Now.
                NotifyOfPropertyChange(() => Age);
            }
        }

        public NotificationViewModel WithNow(DateTime now)
        {
            Now = now;
            return this;
        }

        public void Open()
        {
            // The item is marked read before the address is opened, so an item without an address
            // is still marked.
            Notification.IsReadLocal = true;
            if (!string.IsNullOrEmpty(Notification.WebUrl))
                OpenUriHelper.Open(Notification.WebUrl);
        }
    }

    /// <summary>
    /// Moves the Now of the listed notifications on each minute while started.
    /// </summary>
    public class NotificationViewModelNowRefresher
    {
        private readonly Func<IEnumerable<NotificationViewModel>> _notifications;
        private readonly DispatcherTimer _timer = new DispatcherTimer { Interval = TimeSpan.FromMinutes(1) };

        public NotificationViewModelNowRefresher(Func<IEnumerable<NotificationViewModel>> notifications)
        {
            _notifications = notifications;
            _timer.Tick += (s, e) => Refresh();
        }

        public void Start()
        {
            // Refreshes at once so the ages are current before the first tick, one minute later.
            Refresh();
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        private void Refresh()
        {
            var now = DateTime.Now;
            // A null result from the delegate is treated as an empty list.
            foreach (var notification in _notifications() ?? new NotificationViewModel[0])
                notification.Now = now;
        }
    }
}
