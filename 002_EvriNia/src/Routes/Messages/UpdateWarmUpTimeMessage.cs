/*
 * Immutable warm-up progress update holding elapsed time, real power and heart rate exactly as the
 * publisher passes them, with no ranges enforced. The cool-down update derives from it.
 */
namespace EvriNia.Routes.Messages
{
    public class UpdateWarmUpTimeMessage
    {
        public double ElapsedTime { get; private set; }
        public double RealPower { get; private set; }
        public double HeartRate { get; private set; }

        public UpdateWarmUpTimeMessage(double elapsedTime, double realPower, double heartRate)
        {
            ElapsedTime = elapsedTime;
            RealPower = realPower;
            HeartRate = heartRate;
        }
    }
}
