/*
 * Empty message whose arrival tells the pretraining view to start the race.
 */
namespace EvriNia.OnlineRaces
{
    public class StartOnlineRaceMessage
    {
    }
}
