/*
 * Exposes a right-bar action that starts a workout by publishing a StartWorkoutMessage on the
 * shared messenger inherited from the pre-training base class.
 */
using Caliburn.Micro;
using alroVel.Activity.Statistic;
using alroVel.User;
using alroVel.Workout;
using alroVel.Workout.Tp;
using EvriNia.Settings;

namespace EvriNia.Workouts.Tp
{
    public class TpWodListRightBarViewModel : EvriNia.Training.PretrainingRightBarViewModelBase
    {
        public TpWodListRightBarViewModel() { }

        public void StartWorkout()
        {
            _messenger.PublishOnUIThread(new StartWorkoutMessage());
        }
    }
}
