/*
 * Signals that the cool-down has ended and carries its race-mode flag.
 */
namespace EvriNia.Routes.Messages
{
    public class CoolDownFinishedMessage
    {
        public bool RaceMode { get; private set; }

        public CoolDownFinishedMessage(bool raceMode)
        {
            RaceMode = raceMode;
        }
    }
}
