/*
 * Keeps a status line for one online race and one rider. Start hooks the race's property changes
 * and a half-second dispatcher timer, and each tick recomputes Text from server time. Stop unhooks
 * both, and RefreshText calls Stop itself once the race is finished.
 */
using System;
using Caliburn.Micro;
using alroVel;
using alroVel.OnlineRace;
using System.Windows.Threading;
using EvriNia.Helper;
using PropertyChangedEventArgs = System.ComponentModel.PropertyChangedEventArgs;

namespace EvriNia.OnlineRaces
{
	public class OnlineRaceCountDown : PropertyChangedBase
	{
		#region Fields
		private readonly ServerTimeService _serverTimeService;
		private readonly dravivioOnlineRace _race;
		private readonly int _userId;
		private dravivioOnlineRider _riderUser;
		private DispatcherTimer _timer;
		private string _text;
		#endregion

		public OnlineRaceCountDown(dravivioOnlineRace race, int userId)
		{
			alroVel.Preconditions.CheckNotNull(race, "race");

			_race = race;
			_userId = userId;
			_serverTimeService = IoC.Get<ServerTimeService>();
		}

		public string Text
		{
			get { return _text; }
			private set
			{
				// Skips the change notification when the text is unchanged, so repeated ticks do
				// not re-notify the same string.
				if (_text == value)
				{
					return;
				}
				_text = value;
				NotifyOfPropertyChange("Text");
			}
		}

		public void Start()
		{
			_race.PropertyChanged += Race_PropertyChanged;
			LoadRider();

			_timer = new DispatcherTimer();
			_timer.Interval = TimeSpan.FromSeconds(0.5);
			_timer.Tick += timer_Tick;
			_timer.Start();
			Refresh();
		}

		public void Stop()
		{
			_race.PropertyChanged -= Race_PropertyChanged;
			if (_timer != null)
			{
				_timer.Stop();
				_timer.Tick -= timer_Tick;
				_timer = null;
			}
		}

		/// <summary>
		/// Checks in order: race finished, this rider finished, start time passed, otherwise a
		/// countdown. For example, a start of 10:05:00 and a server time of 10:04:30 give a
		/// 30-second span after the countdown text.
		/// </summary>
		public void RefreshText()
		{
			if (_race.IsFinished())
			{
				Text = Resources.txtRaceEnded;
				Stop();
				return;
			}

			if (_riderUser != null && _riderUser.Status == dravivioOnlineRiderStatus.Finished)
			{
				Text = Resources.txtYouHaveFinished;
				return;
			}

			DateTime now = _serverTimeService.GetServerTime();
			TimeSpan time = _race.StartTime - now;
			if (time < TimeSpan.Zero)
			{
				Text = Resources.txtRaceStarted;
				return;
			}

			string timeStr = UnitHelper.TimeSpanStr(time);
			Text = String.Format("{0} {1}", Resources.txtStartCountdown, timeStr);
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			RefreshText();
		}

		private void LoadRider()
		{
			_riderUser = _race.GetRiderById(_userId);
		}


		/// <summary>
		/// Looks the rider up again when the race's Riders change, because at Start the rider may
		/// be absent (null).
		/// </summary>
		private void Race_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Riders")
			{
				LoadRider();
			}
		}
	}
}
