/*
 * Workout duration filter, separate from Routes.Duration. It ends at Three rather than OverTwo.
 */
namespace EvriNia.Workouts
{
    public enum Duration
    {
        All = 0,
        Half,
        One,
        Two,
        Three
    }
}
