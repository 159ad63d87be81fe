/*
 * Carries the workout filter bar's sort order, duration, TSS, type and rating choices as one
 * immutable message. Only the constructor sets its values.
 */
using alroVel.Workout;

namespace EvriNia.Workouts
{
    /// <summary>
    /// The whole state of the workout filter bar, published on every change.
    /// </summary>
    public class FilterWorkoutsMessage
    {
        public FilterWorkoutsMessage(SortedBy sortedBy, Duration duration, TSS tss, dravivioWorkoutType workoutType, int rating)
        {
            SortedBy = sortedBy;
            Duration = duration;
            TSS = tss;
            WorkoutType = workoutType;
            Rating = rating;
        }

        public SortedBy SortedBy { get; private set; }
        public Duration Duration { get; private set; }
        public TSS TSS { get; private set; }
        public dravivioWorkoutType WorkoutType { get; private set; }
        public int Rating { get; private set; }
    }
}
