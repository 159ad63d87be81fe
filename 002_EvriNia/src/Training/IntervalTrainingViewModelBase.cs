/*
 * Drives a live interval-training screen: it turns the training's timer ticks, sensor values,
 * pedaling events, hotkeys and remote-control buttons into updates of its metric panels, load
 * control, statistics and graph. Base-class hooks (DoLoad, DoBeforeStart, OnTimeChanged,
 * OnValueChanged, OnStateChanged, DoAfterStop, DoAfterUnload) are where this class attaches and
 * detaches event handlers and refreshes the panels. Load changes go through the abstract
 * DoChangeLoad and NextInterval, which subclasses supply. The Started and Paused flags mirror the
 * training state and decide what start, pause and resume inputs do. View mode and stats visibility
 * are announced to other listeners through ViewChangedMessage.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Activity.Statistic;
using alroVel.Device;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Workout;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.Workout;
using EvriNia.Activities;
using EvriNia.Controls;
using EvriNia.Main;
using EvriNia.Properties;
using EvriNia.Training.CurrentDataPanel;


namespace EvriNia.Training
{
	/// <summary>
	/// Generic base for interval-style training screens; subclasses supply how load changes and how
	/// the next interval is reached.
	/// </summary>
	public abstract class IntervalTrainingViewModelBase<TLocalTraining> : TrainingViewModelBase<TLocalTraining>,
		IHandle<GetViewMessage>, IHandle<SetViewMessage>, IHandle<PauseTrainingMessage>
		where TLocalTraining : dravivioTrainingLocalUser
	{
		/// <summary>
		/// Subclasses override this to stop the lap-finished panel popping up on its own after each
		/// lap.
		/// </summary>
		protected virtual bool ShowLapAutomatically => true;
		private readonly dravivioActivityManager activityManager;

		protected readonly CurrentRideTimeViewModel _rideTime;
		protected readonly CurrentDistanceWorkViewModel _distanceWork;
		protected readonly CurrentPowerViewModel _power;
		protected readonly CurrentCadenceViewModel _cadence;
		protected readonly CurrentHeartRateViewModel _heartRate;
		protected readonly CurrentGearsViewModel _gears;
		protected readonly LoadControlViewModel _loadControl;
		protected readonly LapFinishedViewModel _lapFinished;
		protected readonly StatisticsViewModel _statistics;
		private GraphViewModel _graphModel;
		/// <summary>
		/// Backing state for view mode and stats visibility, both of which are sent out in
		/// ViewChangedMessage.
		/// </summary>
		private TrainingViewMode _viewMode;
		private bool _showStats;
		private bool _started;
		private bool _paused;
		private bool _allowAutoStart;
		private bool _allowAutoPause;
		private bool _allowAutoResume;
		private System.Windows.HorizontalAlignment _pedalDataAlignment;

		public CurrentRideTimeViewModel RideTime => _rideTime;
		public CurrentDistanceWorkViewModel DistanceWork => _distanceWork;
		public CurrentPowerViewModel Power => _power;
		public CurrentCadenceViewModel Cadence => _cadence;
		public CurrentHeartRateViewModel HeartRate => _heartRate;
		public CurrentGearsViewModel Gears => _gears;
		public LoadControlViewModel LoadControl => _loadControl;
		public LapFinishedViewModel LapFinished => _lapFinished;
		public StatisticsViewModel Statistics => _statistics;
		public GraphViewModel GraphModel => _graphModel;

		public override bool CanCloseWindow => true;

		public TrainingViewMode ViewMode
		{
			get
			{
				return _viewMode;
			}
			set
			{
				// Work is done only on a real change: notify bindings, publish ViewChangedMessage
				// and switch the hosting window, if one is found.
				if (_viewMode != value)
				{
					_viewMode = value;

					NotifyOfPropertyChange(() => ViewMode);
					NotifyOfViewChange();

					var wnd = FindWindow();
					if (wnd != null)
						wnd.SetMode(value);
				}
			}
		}

		public override bool ShowVideo
		{
			get { return base.ShowVideo; }
			set
			{
				base.ShowVideo = value;

				// Turning video off while the video view is shown falls back to the graph view, so
				// the screen never stays on a mode with no video.
				if (!ShowVideo && ViewMode == TrainingViewMode.Video)
					ViewMode = TrainingViewMode.Graph;
			}
		}

		public bool ShowStats
		{
			get
			{
				return _showStats;
			}
			set
			{
				if (_showStats != value)
				{
					_showStats = value;
					// The statistics panel's own visibility follows this flag; closing that panel
					// sets the flag back to false through _statistics_OnClosed.
					_statistics.IsVisible = value;

					NotifyOfPropertyChange(() => ShowStats);
					NotifyOfViewChange();
				}
			}
		}

		public bool Started
		{
			get
			{
				return _started;
			}
			set
			{
				if (_started != value)
				{
					_started = value;
					NotifyOfPropertyChange(() => Started);
				}
			}
		}

		/// <summary>
		/// Set from training.IsPaused in OnStateChanged; ChangeState and the pedaling handlers read
		/// it to choose between Pause and Resume.
		/// </summary>
		public bool Paused
		{
			get
			{
				return _paused;
			}
			set
			{
				if (_paused != value)
				{
					_paused = value;
					NotifyOfPropertyChange(() => Paused);
				}
			}
		}

		public System.Windows.HorizontalAlignment PedalDataAlignment
		{
			get { return _pedalDataAlignment; }
			set
			{
				_pedalDataAlignment = value;
				NotifyOfPropertyChange(() => PedalDataAlignment);
			}
		}

		public bool AllowAutoStart
		{
			get { return _allowAutoStart; }
			set
			{
				if (_allowAutoStart != value)
				{
					_allowAutoStart = value;
					NotifyOfPropertyChange(() => AllowAutoStart);
				}
			}
		}

		public bool AllowAutoPause
		{
			get { return _allowAutoPause; }
			set
			{
				if (_allowAutoPause != value)
				{
					_allowAutoPause = value;
					NotifyOfPropertyChange(() => AllowAutoPause);
				}
			}
		}

		public bool AllowAutoResume
		{
			get { return _allowAutoResume; }
			set
			{
				if (_allowAutoResume != value)
				{
					_allowAutoResume = value;
					NotifyOfPropertyChange(() => AllowAutoResume);
				}
			}
		}

		/// <summary>
		/// Panel view models are built here; statistics and graph come from virtual factory
		/// methods, and subclass overrides of them run before the subclass constructor body, so
		/// they can rely only on what base(localTraining) set up.
		/// </summary>
		public IntervalTrainingViewModelBase(TLocalTraining localTraining, bool primaryScreen = true, bool supportResistanceOffset = false)
			: base(localTraining)
		{
			activityManager = IoC.Get<dravivioActivityManager>();

			_rideTime = new CurrentRideTimeViewModel();
			_distanceWork = new CurrentDistanceWorkViewModel();
			_power = new CurrentPowerViewModel();
			_cadence = new CurrentCadenceViewModel();
			_heartRate = new CurrentHeartRateViewModel();
			_gears = new CurrentGearsViewModel();
			_loadControl = new LoadControlViewModel(false) { SupportResistanceOffset = supportResistanceOffset };
			_lapFinished = new LapFinishedViewModel();
            _statistics = DoCreateStatistics();
			_statistics.OnClosed += _statistics_OnClosed;
			_graphModel = DoCreateGraphModel();
			_allowAutoStart = true;
			// Auto start is on by default, auto pause follows the saved ride setting, and auto
			// resume stays off until an auto pause turns it on.
			_allowAutoPause = RideSettings.Default.AutoPause;

			// Unsubscribed in DoAfterStop, so no lap rows are added after the training stops.
			_localTraining.Activity.Laps.ItemAdded += Laps_ItemAdded;
		}

		private void _statistics_OnClosed()
		{
			ShowStats = false;
		}

		private void Laps_ItemAdded(object sender, EventArgs e)
		{
			// A new lap has just been added, so PreviousLap is the one that finished; when there
			// is none, for example at the first lap, nothing is shown.
			dravivioActivityLap lastLap = _localTraining.PreviousLap;
			// A workout opens its laps on the timer thread; the statistics' lap list is bound.
			if (lastLap != null)
				Execute.OnUIThread(() => OnLapFinished(lastLap));
		}

		private void Gears_SelectedGearChanged(dravivioGear value)
		{
			OnGearChanged(value);
		}

		/// <summary>
		/// Refreshes max and average readouts from the whole activity; TSS and IF fall back to 0
		/// while the activity has no statistic object yet.
		/// </summary>
		private void SetViewByActivity(dravivioActivity activity)
		{
			if (activity == null)
				throw new ArgumentNullException("activity");

			_power.Max = activity.GetMaxValue(dravivioAttribute.Power);
			_power.Avg = activity.GetAverageValue(dravivioAttribute.Power);
			_cadence.Max = activity.GetMaxValue(dravivioAttribute.Cadence);
			_cadence.Avg = activity.GetAverageValue(dravivioAttribute.Cadence);
			_heartRate.Max = activity.GetMaxValue(dravivioAttribute.HeartRate);
			_heartRate.Avg = activity.GetAverageValue(dravivioAttribute.HeartRate);

			dravivioActivityStatistic stats = activity.Statistic;
			if (stats == null)
			{
				_rideTime.TSS = 0;
				_rideTime.IF = 0;
			}
			else
			{
				_rideTime.TSS = stats.TSS;
				_rideTime.IF = stats.IF;
			}
		}

		/// <summary>
		/// Routes one sensor value to the panel for its attribute; attributes not listed in the
		/// switch are ignored.
		/// </summary>
		private void SetByAttributeValue(dravivioAttributeValue attributeValue)
		{
			if (attributeValue == null)
				throw new ArgumentNullException("attributeValue");

			double value = attributeValue.GetValidValue();
			bool isValidValue = dravivioAttributeValue.IsValidValue(value);
			switch (attributeValue.Attribute)
			{
				case dravivioAttribute.HeartRate:
					_heartRate.SetCurentValue(value);
					_heartRate.Zone = new ZoneInfo(_localTraining.GetCurrentZone(attributeValue));
					break;
				case dravivioAttribute.Cadence:
					_cadence.SetCurentValue(value);
					break;
				case dravivioAttribute.Power:
					_power.SetCurentValue(value);
					_power.Zone = new ZoneInfo(_localTraining.GetCurrentZone(attributeValue));
					break;
				case dravivioAttribute.Work:
					_distanceWork.Work = value;
					break;
				case dravivioAttribute.Dest:
					// The raw value is divided by 1000 for display, so 12500 becomes 12.5.
					_distanceWork.Distance = value / 1000;
					break;
				case dravivioAttribute.TargetPower:
				case dravivioAttribute.TargetFTP:
				case dravivioAttribute.TargetPowerPerKg:
				case dravivioAttribute.TargetSlope:
					// Targets from the sensor stream apply only to a free ride with a valid value;
					// in a workout, OnTimeChanged sets TargetLoad from the current segment
					// instead.
					if (isValidValue && GetWorkoutLocalTraining() == null)
						_loadControl.TargetLoad = value;
					break;
			}
		}

		private dravivioTrainingWorkoutLocalUser GetWorkoutLocalTraining()
		{
			// The type must match exactly, so a subclass of dravivioTrainingWorkoutLocalUser also gets
			// null here and is treated as a free ride.
			return _localTraining.GetType() == typeof(dravivioTrainingWorkoutLocalUser) ? _localTraining as dravivioTrainingWorkoutLocalUser : null;
		}

		/// <summary>
		/// Converts a power reading in watts into the load control's unit. Example: 250 W with FTP
		/// 250 gives 100 (percent of FTP) and with a 70 kg user gives about 3.57 W/kg; Power and
		/// Slope pass the value through unchanged.
		/// </summary>
		private double GetLoad(double value)
		{
			switch (_loadControl.LoadType)
			{
				case dravivioWorkoutType.Power:
					return value;
				case dravivioWorkoutType.PowerWeight:
					return value / _localTraining.User.Weight;
				case dravivioWorkoutType.FTP:
					return value / _localTraining.User.FTP * 100;
				case dravivioWorkoutType.Slope:
					return value;
				default:
					// Any load type not listed here throws, so a new dravivioWorkoutType needs a case.
					throw new NotImplementedException(_loadControl.LoadType.ToString());
			}
		}


		#region Get Data
		private LapViewModel CreateLapData(dravivioActivityLap lap)
		{
			var data = new LapViewModel();
			SetLapData(data, lap);
			return data;
		}
		#endregion

		#region Update Data
		/// <summary>
		/// Recomputes the share of each zone in place; the arrays belong to the statistics view
		/// model and are never replaced.
		/// </summary>
		private void UpdateZoneStats(ZoneData[] data, dravivioActivityZoneStatistic stats)
		{
			foreach (var item in data)
			{
				SetZoneData(item, stats);
			}
		}
		#endregion

		/// <summary>
		/// The step size comes from the load control; Increase passes it positive and Decrease
		/// passes it negated to the subclass.
		/// </summary>
		private void IncreaseLoad()
		{
			DoChangeLoad(_loadControl.GetLoadOffset());
		}
		private void DecreaseLoad()
		{
			DoChangeLoad(-_loadControl.GetLoadOffset());
		}
		/// <summary>
		/// These act on _localTraining.Bike, while the hotkey GearUp and GearDown below act on the
		/// user's selected bike.
		/// </summary>
		private void IncreaseGear()
		{
			_localTraining.Bike.Gears.GearUp();
		}
		private void DecreaseGear()
		{
			_localTraining.Bike.Gears.GearDown();
		}

		/// <summary>
		/// Offset is signed: positive raises the load and negative lowers it.
		/// </summary>
		protected abstract void DoChangeLoad(float offset);

		public abstract void NextInterval();

		/// <summary>
		/// Cycles Graph to Video (only when video exists and is enabled) or Mini, then Video to
		/// Mini, then Mini back to Graph; before the training starts, the same input starts it
		/// instead.
		/// </summary>
		protected virtual void ChangeViewMode()
		{
			if (!_localTraining.Training.IsStarted)
			{
				Start();
				return;
			}

			switch (ViewMode)
			{
				case TrainingViewMode.Graph:
					if (HasVideo && ShowVideo)
						ViewMode = TrainingViewMode.Video;
					else
						ViewMode = TrainingViewMode.Mini;
					break;
				case TrainingViewMode.Video:
					ViewMode = TrainingViewMode.Mini;
					break;
				case TrainingViewMode.Mini:
					ViewMode = TrainingViewMode.Graph;
					break;
				default:
					// Any view mode not handled above throws, so a new TrainingViewMode needs a
					// case.
					throw new NotImplementedException(ViewMode.ToString());
			}
		}

		private void NotifyOfViewChange()
		{
			// Sends the full current view state so listeners can rebuild their display from one
			// message.
			_messenger.PublishOnUIThread(new ViewChangedMessage(_viewMode, _showStats, HasVideo));
		}

		/// <summary>
		/// One toggle for start, pause and resume: not started starts, running pauses, paused
		/// resumes.
		/// </summary>
		private void ChangeState()
		{
			if (Started)
			{
				if (Paused)
					Resume();
				else
					Pause();
			}
			else
				Start();
		}

		/// <summary>
		/// Zone IDs are 1-based and index TimeInZones from 0. Example: zone 2 with 300 s in zone
		/// after 1200 s elapsed gives 25.
		/// </summary>
		protected void SetZoneData(ZoneData data, dravivioActivityZoneStatistic stats)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (stats == null)
				throw new ArgumentNullException("stats");

			int index = data.Info.ID - 1;
			double zoneValue = stats.TimeInZones[index];
			data.Value = Convert.ToSingle(zoneValue / _localTraining.Training.ElapsedTime * 100);
		}

		/// <summary>
		/// Number is the lap's 1-based position in the activity lap list, so the first lap shows as
		/// 1.
		/// </summary>
		protected void SetLapData(LapViewModel data, dravivioActivityLap lap)
		{
			if (data == null)
				throw new ArgumentNullException("data");
			if (lap == null)
				throw new ArgumentNullException("lap");

			dravivioActivityAtributeStatistic stats = lap.Statistic.AttributesStatistics;
			data.Number = _localTraining.Activity.Laps.IndexOf(lap) + 1;
			data.Duration = TimeSpan.FromSeconds(lap.Duration);
			data.AvgPower = stats.GetStatisticForAttribute(dravivioAttribute.Power).Average;
			data.AvgHeartRate = stats.GetStatisticForAttribute(dravivioAttribute.HeartRate).Average;
			data.AvgCadence = stats.GetStatisticForAttribute(dravivioAttribute.Cadence).Average;
		}

		protected virtual StatisticsViewModel DoCreateStatistics()
		{
			// Zone rows are built from the user's zone definitions, and existing laps are loaded
			// so that a screen opened mid-activity lists them.
			ZoneData[] powerZones = _localTraining.User.GetPowerZones().Zones.Select(ZoneData.Create).ToArray();
			ZoneData[] heartRateZones = _localTraining.User.GetHeartRateZones().Zones.Select(ZoneData.Create).ToArray();
			IEnumerable<LapViewModel> lapsData = _localTraining.Activity.Laps.Select(CreateLapData);
			return new StatisticsViewModel(powerZones, heartRateZones, lapsData);
		}

		protected virtual GraphViewModel DoCreateGraphModel()
		{
			return new GraphViewModel(_localTraining.Activity);
		}

		/// <summary>
		/// Replaces the graph and notifies bindings so the view picks up the new instance.
		/// </summary>
		protected void RecreateGraphModel()
		{
			_graphModel = DoCreateGraphModel();
			NotifyOfPropertyChange(() => GraphModel);
		}

		/// <summary>
		/// Each action is bound to two or more keys, so numpad, arrow and letter keys all work.
		/// </summary>
		protected override void DoRegisterHotkeys(WindowHotkeys hotKeys)
		{
			if (hotKeys == null)
				throw new ArgumentNullException("hotKeys");

			hotKeys.Register(Keys.Add, IncreaseLoad);
			hotKeys.Register(Keys.W, IncreaseLoad);
			hotKeys.Register(Keys.Subtract, DecreaseLoad);
			hotKeys.Register(Keys.S, DecreaseLoad);
			hotKeys.Register(Keys.Return, ChangeViewMode);
			hotKeys.Register(Keys.R, ChangeViewMode);
			hotKeys.Register(Keys.Space, ChangeState);
			hotKeys.Register(Keys.P, ChangeState);
			hotKeys.Register(Keys.NumPad6, NextInterval);
			hotKeys.Register(Keys.Right, NextInterval);
			hotKeys.Register(Keys.D, NextInterval);
			hotKeys.Register(Keys.Up, GearUp);
			hotKeys.Register(Keys.Prior, GearUp);
			hotKeys.Register(Keys.Down, GearDown);
			hotKeys.Register(Keys.Next, GearDown);
			hotKeys.Register(Keys.C, StartHotCalibration);
			hotKeys.Register(Keys.Multiply, StartHotCalibration);
		}

		private void GearDown()
		{
			_localTraining.User.Bikes.SelectedBike.Gears.GearDown();
		}

		private void GearUp()
		{
			_localTraining.User.Bikes.SelectedBike.Gears.GearUp();
		}

		protected override void DoLoad()
		{
			base.DoLoad();

			// The setter publishes only on a change, so the explicit NotifyOfViewChange makes sure
			// listeners get the state even if the mode was already equal.
			ViewMode = HasVideo
				 ? TrainingViewMode.Video
				 : TrainingViewMode.Graph;
			NotifyOfViewChange();

			// Detached again in DoUnload.
			GraphModel.PropertyChanged += GraphModel_PropertyChanged;
			PedalDataAlignment = System.Windows.HorizontalAlignment.Right;
		}

		protected override void DoUnload()
		{
			base.DoUnload();

			GraphModel.PropertyChanged -= GraphModel_PropertyChanged;
		}

		/// <summary>
		/// Repositions the pedal data only while it is shown and only when the graph's time axis
		/// range or width changes.
		/// </summary>
		private void GraphModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (PedalData == null || !PedalData.IsVisible)
				return;

			string property = e.PropertyName;
			if (property == "TimeAxisMax" || property == "TimeAxisMin" || property == "TimeAxisWidth")
				CheckPedalDataPosition();
		}

		/// <summary>
		/// Converts elapsed time to a pixel offset on the graph. Example: axis 0 to 600 s drawn
		/// 1200 wide gives 0.5 s per unit; at 500 s the marker sits at 1000, leaving 200, which is
		/// under 330, so the panel moves to the left side.
		/// </summary>
		private void CheckPedalDataPosition()
		{
			double width = GraphModel.TimeAxisMax - GraphModel.TimeAxisMin;
			double actualWidth = GraphModel.TimeAxisWidth;
			double scale = width / actualWidth;

			double distance = (_localTraining.Training.ElapsedTime - GraphModel.TimeAxisMin) / scale;

			if (GraphModel.TimeAxisWidth - distance < 330)
				PedalDataAlignment = System.Windows.HorizontalAlignment.Left;
			else
				PedalDataAlignment = System.Windows.HorizontalAlignment.Right;
		}

		protected override void DoBeforeStart(dravivioTraining training)
		{
			if (training == null)
				throw new ArgumentNullException("training");

			// Gears are offered only when the trainer supports gearing and the load type is slope.
			_gears.Visible = _localTraining.User.DeviceManager.Trainer.SupportGearing && _loadControl.LoadType == dravivioWorkoutType.Slope;
			dravivioGearList gears = _localTraining.Bike.Gears;
			// Unsubscribed in DoAfterStop.
			gears.SelectedGearChanged += Gears_SelectedGearChanged;
			_gears.Update(gears);
		}

		protected override void DoAfterStop(dravivioTraining training)
		{
			base.DoAfterStop(training);

			_localTraining.Bike.Gears.SelectedGearChanged -= Gears_SelectedGearChanged;
			_localTraining.Activity.Laps.ItemAdded -= Laps_ItemAdded;
		}

		protected override void DoAfterUnload()
		{
			base.DoAfterUnload();

			// The activity detail view opens only when the activity manager has the activity.
			if (activityManager.HasActivity(_localTraining.Activity))
				_messenger.PublishOnUIThread(new MainNavigateMessage(new ActivityDetailView(_localTraining.Activity)));
		}

		protected override void OnStateChanged(dravivioTraining training)
		{
			if (training == null)
				throw new ArgumentNullException("training");

			Paused = training.IsPaused;
			// A finished training still counts as started, so ChangeState and pedaling auto start
			// do not start it again.
			Started = training.IsStarted || training.IsFinished;

			// A training that finishes on its own is stopped here; a cancelled one is not.
			if (training.IsFinished && !training.IsCancelled)
				Stop();
		}

		/// <summary>
		/// Runs on each timer tick and refreshes time, averages, zone shares, work and load
		/// readouts.
		/// </summary>
		protected override void OnTimeChanged(dravivioTraining training)
		{
			base.OnTimeChanged(training);
			SetViewByActivity(_localTraining.Activity);
			CheckPedalDataPosition();

			if (training == null)
				throw new ArgumentNullException("training");

			_rideTime.Current = TimeSpan.FromSeconds(training.ElapsedTime);

			UpdateZoneStats(_statistics.PowerZones, _localTraining.Activity.Statistic.PowerZonesStatistic);
			UpdateZoneStats(_statistics.HeartRateZones, _localTraining.Activity.Statistic.HeartRateZonesStatistic);
			_distanceWork.Work = _localTraining.Activity.Statistic.Work;

			dravivioTrainingWorkoutLocalUser workout = GetWorkoutLocalTraining();
			if (workout != null)
				_loadControl.TargetLoad = workout.WorkoutTraining.CurrentSegment.Value;

			dravivioAttributeValue power = _localTraining.GetLastActivityValueByAttribute(dravivioAttribute.Power);
			if (power != null && power.IsValid)
			{
				double value = power.Value;
				// Percent of FTP: 200 W with FTP 250 gives 80.
				_power.FTP = value / _localTraining.User.FTP * 100;

				// Shown in the same unit as the target, see GetLoad.
				_loadControl.YourLoad = GetLoad(value);
			}
		}

		protected override void OnPedalingChanged(dravivioPedalingChange change)
		{
			// AutoResume means pedaling was detected: it resumes only a paused training that auto
			// pause paused, or starts one that has not started if auto start is allowed.
			if (change.ChangeType == dravivioPedalingChangeType.AutoStop)
				AutoStop();
			else if (change.ChangeType == dravivioPedalingChangeType.AutoResume)
			{
				if (Started)
				{
					if (Paused && AllowAutoResume)
						Resume();
				}
				else if (AllowAutoStart)
					Start();
			}
			else if (change.ChangeType == dravivioPedalingChangeType.AutoPause)
			{
				if (Started && !Paused && AllowAutoPause)
				{
					// Arms auto resume only for pauses that auto pause made; Resume disarms it, so
					// a manual pause is not ended by pedaling.
					AllowAutoResume = true;
					Pause();
				}
			}
		}

		/// <summary>
		/// Panels are updated before the base class handles the value.
		/// </summary>
		protected override void OnValueChanged(dravivioAttributeValue attributeValue)
		{
			SetByAttributeValue(attributeValue);
			base.OnValueChanged(attributeValue);
		}

		/// <summary>
		/// Many remote buttons change meaning in gear mode (gears visible and slope load type):
		/// they shift gears instead of changing load, view or interval.
		/// </summary>
		protected override void OnRemoteControlAction(RemoteControlActionType action)
		{
			base.OnRemoteControlAction(action);

			switch (action)
			{
				case RemoteControlActionType.Button_Left_Click:
				case RemoteControlActionType.CyclusGearDown:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						DecreaseGear();
					else
						DecreaseLoad();
					break;
				case RemoteControlActionType.Button_Kettler_Minus:
				case RemoteControlActionType.KETTLER_S_Minus:
					DecreaseLoad();
					break;
				case RemoteControlActionType.Button_Ketller_Plus:
				case RemoteControlActionType.KETTLER_S_Plus:
					IncreaseLoad();
					break;
				case RemoteControlActionType.CyclusESC:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						DecreaseGear();
					else
						ChangeViewMode();
					break;
				case RemoteControlActionType.Button_Right_LongClick:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						IncreaseGear();
					else
						NextInterval();
					break;
				case RemoteControlActionType.RightLeft:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						DecreaseLoad();
					break;
				case RemoteControlActionType.DpadDown:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						DecreaseLoad();
					break;
				case RemoteControlActionType.Button_Middle_Click:
				case RemoteControlActionType.KETTLER_S_OK:
					if (!_localTraining.Training.IsStarted)
						Start();
					else
						ChangeViewMode();
					break;
				case RemoteControlActionType.Button_Middle_LongClick:
					if (!_localTraining.Training.IsStarted)
						Start();
					else
						ChangeState();
					break;
				case RemoteControlActionType.CyclusOK:
				case RemoteControlActionType.MountainModeId:
				case RemoteControlActionType.Button_Left_LongClick:
				case RemoteControlActionType.KETTLER_S_LeftUp:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						DecreaseGear();
					else
						ChangeViewMode();
					break;
				case RemoteControlActionType.KETTLER_S_RightUp:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						IncreaseGear();
					else
						NextInterval();
					break;
				case RemoteControlActionType.KETTLER_S_LeftDown:
					DecreaseLoad();
					break;
				case RemoteControlActionType.KETTLER_S_RightDown:
					IncreaseLoad();
					break;
				case RemoteControlActionType.Button_Right_Click:
				case RemoteControlActionType.CyclusGearUp:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						IncreaseGear();
					else
						IncreaseLoad();
					break;
				case RemoteControlActionType.CyclusRight:
					if (_loadControl.LoadType != dravivioWorkoutType.Slope)
						IncreaseLoad();
					break;
				case RemoteControlActionType.CyclusLeft:
					if (_loadControl.LoadType != dravivioWorkoutType.Slope)
						DecreaseLoad();
					break;
				case RemoteControlActionType.SlideOneUp:
				case RemoteControlActionType.SlideOneDown:
					if (_gears.Visible && _loadControl.LoadType == dravivioWorkoutType.Slope)
						IncreaseLoad();
					else
						NextInterval();
					break;
				// Any action not listed above throws, so a new RemoteControlActionType needs a
				// case here.
				default:
					throw new NotImplementedException(action.ToString());
			}
		}

		/// <summary>
		/// Fills the lap-finished panel and adds a new row to the statistics lap list for the same
		/// lap.
		/// </summary>
		protected virtual void OnLapFinished(dravivioActivityLap lap)
		{
			SetLapData(_lapFinished, lap);
			_statistics.Laps.Add(CreateLapData(lap));

			if (ShowLapAutomatically)
				_lapFinished.ShowTemporarily();
		}

		protected virtual void OnGearChanged(dravivioGear newGear)
		{
			// Redraws from the bike's gear list rather than from the passed gear.
			_gears.Update(_localTraining.Bike.Gears);
		}

		/// <summary>
		/// Routed load-change events from the view use the same signed offset path as hotkeys.
		/// </summary>
		public void ChangeLoadByEvent(ChangeLoadRoutedEventArgs e)
		{
			DoChangeLoad(e.LoadOffset);
		}

		public void Pause()
		{
			_localTraining.Training.Pause();
		}

		/// <summary>
		/// Clears auto resume so that the next pause, unless auto pause makes it, is not ended by
		/// pedaling.
		/// </summary>
		public void Resume()
		{
			_localTraining.Training.Resume();
			AllowAutoResume = false;
		}

		/// <summary>
		/// Another party asks for the view state, so the current state is published again.
		/// </summary>
		public void Handle(GetViewMessage message)
		{
			NotifyOfViewChange();
		}

		public void Handle(SetViewMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");

			ViewMode = message.Mode;
			// Sets the ShowStats flag, which notifies and publishes, and makes the statistics
			// panel's visibility match it.
			_statistics.IsVisible = ShowStats = message.ShowStats;
		}

		public void Handle(PauseTrainingMessage message)
		{
			Pause();
		}
	}
}
