/*
 * Shared base for screens that list online races. Each subclass picks which of the manager's races
 * to show, and the base sorts and publishes them. Loading subscribes to the manager's
 * SynchronizationFinished event, shows the progress overlay and forces a synchronization. When
 * that finishes, the overlay is hidden, any failure is reported and the list is rebuilt either
 * way. Unloading unsubscribes and drops the list.
 */
using System.Collections.Generic;
using System.Linq;
using alroVel.OnlineRace;
using alroVel.Synchronization;
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using EvriNia.Main;
using EvriNia.Extensions;

namespace EvriNia.OnlineRaces
{
    public abstract class OnlineRaceListViewModelBase : ViewModelBase
    {
        private readonly dravivioOnlineRaceManager _manager;

        private dravivioOnlineRace[] _races;

        public OnlineRaceListViewModelBase()
        {
            _manager = IoC.Get<dravivioOnlineRaceManager>();
        }

        public dravivioOnlineRace[] Races
        {
            get { return _races; }
            private set
            {
                if (_races != value)
                {
                    _races = value;
                    NotifyOfPropertyChange("Races");
                }
            }
        }

        /// <summary>
        /// Navigates to pretraining only when the race is entering or running and the user is a
        /// registered rider who has not finished. In every other case it returns without a message.
        /// </summary>
        public void StartRace(dravivioOnlineRace race, dravivioUser user)
        {
            if (!race.IsEnteringOrRunning())
            {
                return;
            }

            var riderUser = race.GetRiderById(user.Id);
            if (riderUser == null || riderUser.Status == dravivioOnlineRiderStatus.Finished)
            {
                return;
            }

            _messenger.PublishOnUIThread(new MainNavigateMessage(new PretrainingView(race)));
        }

        private void manager_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            _messenger.PublishOnUIThread(MainProgressMessage.Hide);

            if (!success)
            {
                _messenger.PublishOnUIThread(NotificationMessage.Error(Resources.txtRaceListSyncFailed, this));
            }

            RebuildRaces();
        }

        protected void RebuildRaces()
        {
            // Races are listed latest first on a FinishedViewModel and earliest first everywhere
            // else. Name and then id break ties, so races with equal start times still come out in
            // a fixed order.
            var ascending = this is FinishedViewModel ? false : true;

            Races = DoSelectRaces(_manager.OnlineRaces).OrderByWithDirection(r => r.StartTime, ascending).ThenBy(r => r.Name).ThenBy(r => r.Id).ToArray();
        }

        protected abstract IEnumerable<dravivioOnlineRace> DoSelectRaces(dravivioOnlineRace[] allRaces);

        private void ReloadRaces()
        {
            _messenger.PublishOnUIThread(MainProgressMessage.Show);
            _manager.ForceSynchronize();
        }

        protected override void DoLoad()
        {
            base.DoLoad();

            _manager.SynchronizationFinished += manager_SynchronizationFinished;
            ReloadRaces();
        }

        protected override void DoUnload()
        {
            base.DoUnload();

            _manager.SynchronizationFinished -= manager_SynchronizationFinished;
            Races = null; // free memory
        }
    }
}
