/*
 * Supplies the activity list screen. It takes the logged-in user and the activity manager's
 * synchronizable collection from the IoC container, starts a sync on load and rebuilds the list
 * newest first when the sync finishes. Filter messages replace the list with a filtered, sorted
 * copy, and choosing an item loads its full activity and publishes navigation to the detail view.
 */
using Caliburn.Micro;
using alroVel;
using System;
using System.Collections.Generic;
using System.Linq;
using EvriNia.Activities;
using EvriNia.Activities.Messages;
using EvriNia.Controls;
using alroVel.Activity;
using alroVel.Synchronization;
using alroVel.User;
using EvriNia.Main;

namespace EvriNia.Activities
{
    public class ActivitiesViewModel : SubscribedViewModelBase, IHandle<FilterActivitiesMessage>
    {
        private dravivioSynchronizableCollection<dravivioActivityInfo> _activityInfos;
        private readonly dravivioActivityManager _activityManager;
        private readonly dravivioUser _user;
        private DialogService _dialogService;

        /// <summary>
        /// Snapshots the collection with ToArray and wraps each info in a new list item on every
        /// read, so each access yields fresh objects reflecting the current contents.
        /// </summary>
        private dravivioActivityListItem[] AllActivities => _activityInfos.ToArray().Select(a => new dravivioActivityListItem(a)).ToArray();

        private IEnumerable<dravivioActivityListItem> _activities;

        public ActivitiesViewModel()
        {
            _user = IoC.Get<dravivioUsersManager>().LoggedUser;
            _dialogService = IoC.Get<DialogService>();
            _activityManager = IoC.Get<dravivioActivityManager>();
            _activityInfos = _activityManager.ActivityInfos;

            _activities = AllActivities.OrderByDescending(a => a.StartTime).ToArray();
        }

        public dravivioUser User
        {
            get
            {
                return _user;
            }
        }

        public IEnumerable<dravivioActivityListItem> Activities
        {
            get
            {
                return _activities;
            }
            set
            {
                // Reference comparison; both assignments in this class pass a new array, so every
                // rebuild raises PropertyChanged.
                if (_activities != value)
                {
                    _activities = value;
                    NotifyOfPropertyChange(() => Activities);
                }
            }
        }

        protected override void DoSubscribe()
        {
            base.DoSubscribe();
            // Paired with the removal in DoUnsubscribe so the handler does not stay attached to
            // the manager's collection after unsubscribing.
            _activityInfos.SynchronizationFinished += _activityInfos_SynchronizationFinished;
        }

        protected override void DoUnsubscribe()
        {
            base.DoUnsubscribe();
            _activityInfos.SynchronizationFinished -= _activityInfos_SynchronizationFinished;
        }

        protected override void DoLoad()
        {
            base.DoLoad();
            _activityInfos.Synchronize();
        }

        private void _activityInfos_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            ProgressVisible(false);
            // Re-reads the collection from the manager, then shows every activity newest first for
            // both values of success; a later filter message narrows it again.
            _activityInfos = _activityManager.ActivityInfos;
            Activities = AllActivities.OrderByDescending(a => a.StartTime).ToArray();
        }

        public async void ShowDetail(dravivioActivityListItem activityItem)
        {
            NotificationHide();

            var activityInfo = activityItem.Activity;

            ProgressVisible(true);
            var activity = await _activityManager.GetOrLoadActivity(activityInfo);
            ProgressVisible(false);

            // A null result means the load failed; the user sees an error naming the activity and
            // stays on the list.
            if (activity == null)
            {
                NotificationError(string.Format(Resources.txtActivityDownloadError, activityInfo.ActivityName));
                return;
            }

            _messenger.PublishOnUIThread(new Main.MainNavigateMessage(new ActivityDetailView(activity)));
        }

        public void Handle(FilterActivitiesMessage message)
        {
            // Type filter first, then the two band filters, then the sort, so sorting works on the
            // reduced set; ToArray materializes the deferred queries once.
            Activities = AllActivities.
                        Select(message.Type).
                        Limit(message.Distance).
                        Limit(message.Duration).
                        Sort(message.SortedBy).
                        ToArray();
        }
    }
}
