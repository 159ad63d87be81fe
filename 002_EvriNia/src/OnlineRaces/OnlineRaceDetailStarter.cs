/*
 * Opens the online races view on its scheduled list, taking the race id either as a number or as
 * text. Text that is not an integer is logged and shown as an error notification instead.
 */
using System;
using System.Reflection;
using alroVel;
using alroVel.Challenge;
using Caliburn.Micro;
using log4net;
using EvriNia.Main;

namespace EvriNia.OnlineRaces
{
	public class OnlineRaceDetailStarter
	{
		#region Fields
		private readonly IEventAggregator _messenger;
		private dravivioChallengeManager _manager;
		#endregion

		public OnlineRaceDetailStarter()
		{
			_messenger = IoC.Get<IEventAggregator>();
			_manager = IoC.Get<dravivioChallengeManager>();
		}

		#region Methods
		public void Start(int id)
		{
			_messenger.PublishOnUIThread(new MainNavigateMessage(new OnlineRacesView("scheduled")));
		}

		/// <summary>
		/// TryParse rejects null, empty, non-numeric and out-of-range text. For example, "12a"
		/// reports "OnlineRace id=12a".
		/// </summary>
		public void Start(string strId)
		{
			int id;
			if (!Int32.TryParse(strId, out id))
			{
				NotifyError("OnlineRace id=" + strId);
				return;
			}

			Start(id);
		}
		#endregion

		#region Error info
		private static readonly ILog log =
			dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

		private void NotifyError(string err)
		{
			log.Error(err);
			_messenger.PublishOnUIThread(NotificationMessage.Error(err, null, false));
		}
		#endregion
	}
}
