/*
 * A right-bar panel whose Start publishes StartOnlineRaceMessage to begin the online race.
 */
using Caliburn.Micro;

namespace EvriNia.OnlineRaces
{
	public class PretrainingRightBarViewModel : EvriNia.Training.PretrainingRightBarViewModelBase
	{
		public void Start()
		{
			_messenger.PublishOnUIThread(new StartOnlineRaceMessage());
		}
	}
}
