/*
 * Carries a time value that is set once at construction and only read afterward.
 */
namespace EvriNia.Workouts
{
    public class WokoutMediaSkioMessage
    {
        private double _time;

        public WokoutMediaSkioMessage(double time)
        {
            _time = time;
        }

        public double Time => _time;
    }
}
