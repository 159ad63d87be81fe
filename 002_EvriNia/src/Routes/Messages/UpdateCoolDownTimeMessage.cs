/*
 * Cool-down progress update that reuses the warm-up update's elapsed time, power and heart-rate
 * fields.
 */
namespace EvriNia.Routes.Messages
{
    public class UpdateCoolDownTimeMessage : UpdateWarmUpTimeMessage
    {
        public UpdateCoolDownTimeMessage(double time, double realPower, double heartRate) : base(time, realPower, heartRate)
        {
        }
    }
}
