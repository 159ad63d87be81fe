/*
 * Loads premium workouts through a search instead of a synchronized list. On load it subscribes to
 * the workout manager's find and synchronization events, shows progress and requests a find with
 * Premium set. Each successful synchronization starts a new find. Each finished find replaces
 * _all, then reapplies the stored lastFilterMessage or, if there is none, sorts by name.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using alroVel.Workout;
using EvriNia.Controls;
using alroVel.Device;

namespace EvriNia.Workouts
{
    public class PremiumWorkoutsViewModel : WorkoutsViewModel
    {
        public PremiumWorkoutsViewModel()
            : base()
        {
        }

        protected override void DoLoad()
        {
            _manager.WorkoutFindFinished += new dravivioWorkoutManager.dravivioWorkoutManagerAction(Manager_WorkoutFindFinished);
            _manager.SynchronizationFinished += new alroVel.Synchronization.dravivioSynchronizableFinishAction(Manager_SynchronizationFinished);            

            base.DoLoad();

            ProgressVisible(true);
            BeginFind();
        }       

        protected override void DoUnload()
        {
            // Removing a newly created delegate works because delegates compare equal when they
            // have the same target and method. These therefore match the handlers added in DoLoad.
            _manager.WorkoutFindFinished -= new dravivioWorkoutManager.dravivioWorkoutManagerAction(Manager_WorkoutFindFinished);
            _manager.SynchronizationFinished -= new alroVel.Synchronization.dravivioSynchronizableFinishAction(Manager_SynchronizationFinished);            

            base.DoUnload();
        }

        private void Manager_WorkoutFindFinished(dravivioWorkoutManager manager)
        {
            ProgressVisible(false);

            // A null result keeps the earlier _all and Workouts, and the progress indicator is
            // hidden in either case.
            if (manager.FindingRoutesResult == null)
            {
                return;
            }

            _all = manager.FindingRoutesResult;
            
            if (lastFilterMessage != null)
            {
                Handle(lastFilterMessage);
                return;
            }

            Workouts = _all.OrderBy(w => w.Name).ToArray();
        }

        private void BeginFind()
        {
            _manager.BeginFindRoutes(new dravivioWorkoutFindRequest() { Premium = true });
        }

        private void Manager_SynchronizationFinished(alroVel.Synchronization.dravivioISynchronizable syncObject, bool success)
        {
            // A failed synchronization leaves the current results in place. Only a successful one
            // starts a new premium find.
            if (!success)
            {
                return;
            }

            BeginFind();
        }
    }
}
