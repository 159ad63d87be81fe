/*
 * Cool-down start message that reuses the warm-up message's resistance, race and power-control
 * fields unchanged.
 */
namespace EvriNia.Routes.Messages
{
    public class StartCoolDownMessage : StartWarmUpMessage
    {   
        public StartCoolDownMessage(float res, bool race, bool powerControl) : base(res, race, powerControl)
        {
        }
    }
}
