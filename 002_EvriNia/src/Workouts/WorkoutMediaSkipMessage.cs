/*
 * Carries a media time for a skip, set once in the constructor and read through Time.
 */
namespace EvriNia.Workouts
{
    public class WorkoutMediaSkipMessage
    {
        private double _time;

        public WorkoutMediaSkipMessage(double time)
        {
            _time = time;
        }

        public double Time
        {
            get
            {
                return _time;
            }
        }
    }
}
