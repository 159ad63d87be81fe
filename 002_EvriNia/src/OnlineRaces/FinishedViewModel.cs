/*
 * Narrows the base race list to the races whose IsFinished returns true, using this as the
 * DoSelectRaces filter.
 */
using System.Collections.Generic;
using System.Linq;
using alroVel.OnlineRace;

namespace EvriNia.OnlineRaces
{
	public class FinishedViewModel : OnlineRaceListViewModelBase
	{
		private bool IsFinished(dravivioOnlineRace race)
		{
			return race.IsFinished();
		}

		protected override IEnumerable<dravivioOnlineRace> DoSelectRaces(dravivioOnlineRace[] allRaces)
		{
			return allRaces.Where(IsFinished);
		}
	}
}
