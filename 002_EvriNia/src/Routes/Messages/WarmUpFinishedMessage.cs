/*
 * Signals that the warm-up has ended and carries its race-mode flag.
 */
namespace EvriNia.Routes.Messages
{
    public class WarmUpFinishedMessage
    {
        public bool RaceMode { get; private set; }

        public WarmUpFinishedMessage(bool raceMode)
        {
            RaceMode = raceMode;
        }
    }
}
