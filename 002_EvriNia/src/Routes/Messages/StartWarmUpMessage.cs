/*
 * Immutable message that starts a warm-up with a resistance value and flags for race mode and
 * power control; the cool-down start message derives from it.
 */
namespace EvriNia.Routes.Messages
{
    public class StartWarmUpMessage
    {
        public float Resistance { get; private set; }
        public bool RaceMode { get; private set; }
        public bool PowerControl { get; private set; }

        public StartWarmUpMessage(float resistance, bool raceMode, bool powerControl)
        {
            Resistance = resistance;
            RaceMode = raceMode;
            PowerControl = powerControl;
        }
    }
}
