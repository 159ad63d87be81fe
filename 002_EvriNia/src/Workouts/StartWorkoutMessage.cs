namespace EvriNia.Workouts
{
    /// <summary>
    /// The pre-training right bar asks to start the workout shown.
    /// </summary>
    public class StartWorkoutMessage
    {
    }
}
