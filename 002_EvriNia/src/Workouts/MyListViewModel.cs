/*
 * Shows the user's own workouts by pointing the shared synchronized list at MyWorkouts, using an
 * empty collection when it is null. After the base load, it publishes Name as the default sort for
 * the filter panel.
 */
using alroVel.Synchronization;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Controls;

namespace EvriNia.Workouts
{
    public class MyListViewModel : SynchronizedWorkoutsViewModel
    {
        public MyListViewModel()
        {
            _managerList = dravivioSynchronizableCollection<dravivioWorkout>.NullToEmpty(_manager.MyWorkouts);
        }

        protected override void DoLoad()
        {
            base.DoLoad();
             _messenger.PublishOnUIThread(new SetDefaultSortMessage(SortedBy.Name));
        }       
    }
}
