/*
 * Shows every race the manager holds that is not finished. Loading, synchronization and sorting
 * all come from the base list view model.
 */
using alroVel.OnlineRace;
using System.Collections.Generic;
using System.Linq;

namespace EvriNia.OnlineRaces
{
    public class ScheduledViewModel : OnlineRaceListViewModelBase
    {
        private bool IsScheduled(dravivioOnlineRace race)
        {
            return !race.IsFinished();
        }

        protected override IEnumerable<dravivioOnlineRace> DoSelectRaces(dravivioOnlineRace[] allRaces)
        {
            return allRaces.Where(IsScheduled);
        }
    }
}
