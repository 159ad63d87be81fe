/*
 * Runs a free ride for the logged-in user. A static factory builds and registers the training
 * before the base constructor runs. Time-change callbacks then update lap times and enforce a
 * one-hour limit for free subscriptions, the load buttons step slope or power by a fixed offset,
 * and an optional video follows the pause state. The view mode and the mute choice are kept in
 * settings between rides.
 */
using System;
using alroVel;
using alroVel.Training;
using alroVel.Training.Freeride;
using alroVel.Workout;
using Caliburn.Micro;
using EvriNia.Controls;
using EvriNia.Controls.Video;
using EvriNia.Properties;
using EvriNia.Training;
using EvriNia.Training.CurrentDataPanel;

namespace EvriNia.OtherRides.Training
{
	public class TrainingViewModel : IntervalTrainingViewModelBase<dravivioTrainingFreerideLocalUser>
	{
		#region Fields
		private readonly PretrainingCheckerService _pretrainingCheckerService;
		private readonly CurrentPreviousLapViewModel _lap;
		private readonly LapViewModel _currentLap;
		private SettingsViewModel _settings;
		private TrainingSimpleVideoElement _videoPlayer;
		private double _timeLimit;
		private bool _isTimeLimitOver;
		#endregion

		#region Properties
		public CurrentPreviousLapViewModel Lap
		{
			get { return _lap; }
		}

		public LapViewModel CurrentLap
		{
			get { return _currentLap; }
		}

		public SettingsViewModel Settings
		{
			get { return _settings; }
			// Swapping settings moves the PropertyChanged hook from the old object to the new one
			// and seeds it with the current ShowVideo, so later toggles flow back here.
			set
			{
				if (_settings != value)
				{
					if (_settings != null)
					{
						_settings.PropertyChanged -= _settings_PropertyChanged;
					}
					_settings = value;
					if (_settings != null)
					{
						_settings.ShowVideo = ShowVideo;
						_settings.PropertyChanged += _settings_PropertyChanged;
					}

					NotifyOfPropertyChange("Settings");
				}
			}
		}

		public TrainingSimpleVideoElement VideoPlayer
		{
			get { return _videoPlayer; }
			// Applies the saved mute choice as soon as a player is assigned.
			set
			{
				_videoPlayer = value;
				MuteVideo(RideSettings.Default.MuteVideo);
				NotifyOfPropertyChange("VideoPlayer");
			}
		}

		private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			ShowVideo = Settings.ShowVideo;
		}

		/// <summary>
		/// Returns null when no video path is set, which also makes HasVideo false.
		/// </summary>
		public Uri VideoUrl
		{
			get
			{
				string path = FreeRideSettings.Default.VideoPath;
				if (!String.IsNullOrWhiteSpace(path))
				{
					return new Uri(path);
				}

				return null;
			}
		}

		public bool VideoRepeat
		{
			get { return FreeRideSettings.Default.AutoRepeat; }
		}

		public bool VideoAutoPause
		{
			get { return FreeRideSettings.Default.AutoPause; }
		}

		public override bool HasVideo
		{
			get { return VideoUrl != null; }
		}

		public bool IsTimeLimitOver
		{
			get { return _isTimeLimitOver; }
			set
			{
				_isTimeLimitOver = value;
				NotifyOfPropertyChange("IsTimeLimitOver");
			}
		}
		#endregion

		public TrainingViewModel()
			: base(CreateLocalTraining(), true)
		{
			_pretrainingCheckerService = IoC.Get<PretrainingCheckerService>();
			_lap = new CurrentPreviousLapViewModel();
			_currentLap = new LapViewModel();
			FreeRideSlopeModeChanged();
			InitTimeLimit();
		}

		protected override void DoLoad()
		{
			base.DoLoad();

			// Restores video mode only when a video is configured; otherwise the graph view is
			// used.
			if (RideSettings.Default.FreerideViewMode == TrainingViewMode.Video && HasVideo)
			{
				ViewMode = TrainingViewMode.Video;
			}
			else
			{
				ViewMode = TrainingViewMode.Graph;
			}
		}

		protected override void DoUnload()
		{
			// Remembers the current view mode for the next free ride.
			RideSettings.Default.FreerideViewMode = ViewMode;
			base.DoUnload();
		}

		protected override void OnStateChanged(dravivioTraining training)
		{
			base.OnStateChanged(training);

			// Keeps the video in step with the pause state; VideoPlayer must already be assigned
			// at this point.
			if (Paused && VideoPlayer.IsPlaying)
			{
				VideoPlayer.LoadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Pause;
				VideoPlayer.Pause();
			}
			else if (!Paused && VideoPlayer.IsPlaying == false)
			{
				VideoPlayer.LoadedBehavior = WPFMediaKit.DirectShow.MediaPlayers.MediaState.Play;
				VideoPlayer.Play();
			}
		}

		/// <summary>
		/// Static because it runs as the base constructor's argument, before the instance exists.
		/// The member is added before the training is handed to the backend.
		/// </summary>
		private static dravivioTrainingFreerideLocalUser CreateLocalTraining()
		{
			var user = IoC.Get<dravivioApplicationBackend>().LoggedUser;
			var activityManager = IoC.Get<alroVel.Activity.dravivioActivityManager>();
			dravivioTrainingFreeride training = new dravivioTrainingFreeride();
			dravivioTrainingFreerideLocalUser localUser = new dravivioTrainingFreerideLocalUser(training, user, user.Bikes.SelectedBike, activityManager);
			training.AddMember(localUser);
			IoC.Get<dravivioApplicationBackend>().CreateTraining(training);

			return localUser;
		}

		protected override void OnTimeChanged(dravivioTraining training)
		{
			base.OnTimeChanged(training);

			_lap.Current = TimeSpan.FromSeconds(_localTraining.CurrentLap.Duration);
			var prevLap = _localTraining.PreviousLap;
			_lap.Previous = prevLap == null ? TimeSpan.Zero : TimeSpan.FromSeconds(prevLap.Duration);

			// A limit of 0 means no limit. With the 3600-second free limit, an elapsed time of
			// 3600.5 pauses the ride and blocks auto-resume.
			if (_timeLimit > 0 && _timeLimit < _localTraining.Training.ElapsedTime)
			{
				Pause();
				AllowAutoResume = false;
				IsTimeLimitOver = true;
			}
			SetLapData(_currentLap, _localTraining.CurrentLap);
		}

		protected override void DoChangeLoad(float offset)
		{
			// Keeps only the sign of the requested offset. For example, ChangeOffset 0.5 and
			// offset -3 give -0.5, and an offset of 0 counts as positive.
			offset = FreeRideSettings.Default.ChangeOffset * (offset < 0 ? -1 : 1);
			if (_localTraining.FreerideTraining.SlopeMode)
			{
				// Slope is clamped to 0..30, so 29.8 + 0.5 gives 30. The trainer target is only
				// sent when the value changes.
				float newSlope = Math.Max(0, Math.Min(_localTraining.ResistanceSlope + offset, 30));
				if (_localTraining.ResistanceSlope != newSlope)
				{
					_localTraining.ResistanceSlope = newSlope;
					_loadControl.TargetLoad = newSlope;
				}
			}
			else
			{
				// Power has only a lower bound of 0.
				var newPower = Math.Max(0, _localTraining.ResistancePower + offset);
				if (_localTraining.ResistancePower != newPower)
				{
					_localTraining.ResistancePower = newPower;
					_loadControl.TargetLoad = newPower;
				}
			}
		}

		public override void NextInterval()
		{
			_localTraining.CreateLap();
		}

		/// <summary>
		/// Stays at 0, meaning no limit, for subscriptions that are not free.
		/// </summary>
		private void InitTimeLimit()
		{
			if (_pretrainingCheckerService.IsSubscriptionFree())
			{
				_timeLimit = 60 * 60; //1 hour limit
			}
		}

		public void ShowSettings()
		{
			Settings = new SettingsViewModel(this);
		}

		public void FreeRideSlopeModeChanged()
		{
			var slopeMode = FreeRideSettings.Default.SlopeMode;
			// Called from the constructor so that load type and training mode match the saved
			// setting from the start. Gears show only in slope mode on a trainer that supports
			// gearing.
			_loadControl.LoadType = slopeMode ? dravivioWorkoutType.Slope : dravivioWorkoutType.Power;
			_localTraining.FreerideTraining.SlopeMode = slopeMode;

			Gears.Visible = slopeMode && _localTraining.User.DeviceManager.Trainer.SupportGearing;
		}

		public void MuteVideo(bool muteVideo)
		{
			VideoHelper.Mute(VideoPlayer, muteVideo);
		}

	}
}
