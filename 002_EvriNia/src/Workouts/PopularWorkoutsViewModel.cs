/*
 * Lists popular workouts through the shared synchronized view model, using an empty collection
 * when PopularWorkouts is null. After loading, it publishes Rating as the default sort so the
 * filter panel starts sorted by rating.
 */
using alroVel.Synchronization;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Controls;

namespace EvriNia.Workouts
{
    public class PopularWorkoutsViewModel : SynchronizedWorkoutsViewModel
    {
        public PopularWorkoutsViewModel()
        {
            _managerList = dravivioSynchronizableCollection<dravivioWorkout>.NullToEmpty(_manager.PopularWorkouts);
        }
        
        protected override void DoLoad()
        {
            base.DoLoad();
            _messenger.PublishOnUIThread(new SetDefaultSortMessage(SortedBy.Rating));             
            
        }

        
    }
}
