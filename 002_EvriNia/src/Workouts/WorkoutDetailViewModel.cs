using System;
using alroVel.Workout;
using alroVel.Workout.Tp;
using Caliburn.Micro;

namespace EvriNia.Workouts
{
    /// <summary>
    /// One workout as a list item with its start action (a TrainingPeaks workout of the day
    /// carries its date state too).
    /// </summary>
    public class WorkoutDetailViewModel : PropertyChangedBase
    {
        public dravivioWorkout Workout { get; private set; }
        public bool IsCompleted { get; private set; }
        public Action StartAction { get; set; }

        public WorkoutDetailViewModel SetWod(dravivioTpWodWorkout wod)
        {
            Workout = wod.Workout;
            IsCompleted = wod.IsCompleted;
            return this;
        }

        public void Start()
        {
            if (StartAction != null)
                StartAction();
        }
    }
}
