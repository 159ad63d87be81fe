/*
 * Base for workout lists backed by a synchronizable collection, which derived classes must assign
 * before DoLoad. Loading shows the stored workouts, starts a sync, and reloads the list on the UI
 * thread after each successful sync.
 */
using System.Linq;
using alroVel;
using alroVel.Synchronization;
using alroVel.Workout;

namespace EvriNia.Workouts
{
    /// <summary>
    /// Workout list fed by a synchronizable collection: shows the stored workouts first, then
    /// reloads each time a sync succeeds.
    /// </summary>
    public abstract class SynchronizedWorkoutsViewModel : WorkoutsViewModel
    {
        protected dravivioSynchronizableCollection<dravivioWorkout> _managerList;

        protected override void DoLoad()
        {
            // The handler is attached before Synchronize so that a quick finish is not missed.
            _managerList.SynchronizationFinished += ManagerList_SynchronizationFinished;
            base.DoLoad();
            LoadWorkouts();
            if (_all.Length == 0)
                ProgressVisible(true);
            if (!_managerList.Synchronize())
                ProgressVisible(false);
        }

        protected override void DoUnload()
        {
            _managerList.SynchronizationFinished -= ManagerList_SynchronizationFinished;
            base.DoUnload();
        }

        private void LoadWorkouts()
        {
            _all = _managerList.ToArray();
            // A reload keeps the user's last filter; without one, the list is sorted by name.
            if (lastFilterMessage != null)
                Handle(lastFilterMessage);
            else
                Workouts = _all.OrderBy(w => w.Name).ToArray();
        }

        private void ManagerList_SynchronizationFinished(dravivioISynchronizable syncObject, bool success)
        {
            ProgressVisible(false);
            if (success)
                Caliburn.Micro.Execute.OnUIThread(LoadWorkouts);
        }
    }
}
