/*
 * Filters the base race list down to the logged-in user's races, meaning those they own or are
 * registered to ride.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.OnlineRace;
using alroVel.User;
using StringComparison = System.StringComparison;

namespace EvriNia.OnlineRaces
{
	public class MyRacesViewModel : OnlineRaceListViewModelBase
	{
		private readonly dravivioUser _loggedUser;

		public MyRacesViewModel()
		{
			_loggedUser = IoC.Get<dravivioApplicationBackend>().LoggedUser;
		}

		#region Logic methods
		/// <summary>
		/// Owner names are matched ignoring case under the current culture. The user object is read
		/// once, in the constructor.
		/// </summary>
		private bool IsMyRace(dravivioOnlineRace race)
		{
			return string.Equals(race.OwnerUserName, _loggedUser.UserName, StringComparison.CurrentCultureIgnoreCase) ||
				  race.IsRiderRegistered(_loggedUser.Id);
		}
		#endregion

		protected override IEnumerable<dravivioOnlineRace> DoSelectRaces(dravivioOnlineRace[] allRaces)
		{
			return allRaces.Where(IsMyRace);
		}
	}
}
