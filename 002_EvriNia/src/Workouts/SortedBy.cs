/*
 * Workout sort keys, distinct from Routes.SortedBy. Name is zero.
 */
namespace EvriNia.Workouts
{
    public enum SortedBy
    {
        Name = 0,
        Duration,
        TSS,
        Rating
    }
}
