/*
 * Drives one rider's view of a profile-based route ride. Remote-control buttons, hotkeys and
 * pedaling changes become messages on the shared messenger, and the handlers for those messages
 * pause, resume, restart, warm up, cool down and end the training. Each input is read by the phase
 * the training reports: warm-up, cool-down, running, or not yet started. View state (map or video
 * mode, detail panel, mini graph, elevation chart) is kept here and announced after each change so
 * the menu stays in step, and mode changes make a round trip through a message before they are
 * stored. Only the primary window registers hotkeys, reacts to pedaling, counts finishers and
 * restarts the ride.
 */
using alroVel;
using EvriNia.Controls.Video;
using EvriNia.Properties;
using EvriNia.Routes.GoogleMapsComponent;
using EvriNia.Routes.Messages;
using EvriNia.Training;
using EvriNia.Training.CurrentDataPanel;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Route;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.Training.VirtualPartner;
using alroVel.User;
using Caliburn.Micro;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

namespace EvriNia.Routes.Training
{
	public class ProfileTrainingViewModel : TrainingViewModelBase<dravivioTrainingProfileLocalUser>,
		IHandle<TrainingMessage>,
		IHandle<ToggleFullScreenMessage>,
		IHandle<CurrentRouteResponseMessage>,
		IHandle<UpdateResistanceMessage>,
		IHandle<SetViewMessage>,
		IHandle<GetViewMessage>,
		IHandle<ViewModeChangeMessage>,
		IHandle<PauseTrainingMessage>,
		IHandle<WarmUpFinishedMessage>,
		IHandle<CoolDownFinishedMessage>
	{
		#region Private Declarations

		private StatisticsDetailViewModel _statisticsDetail;
		private GraphDetailViewModel _graphDetail;
		public GraphMiniViewModel _graphMini;
		private DetailType _detail;
		private CurrentDataPanelViewModel _currentDataPanel;
		private RouteResultsViewModel _results;
		private RouteResultsViewModel _resultsDetail;
		private dravivioRouteOverview _route;
		private GoogleMaps _map;
		private SettingsViewModel _settings;
		private TrainingVideoElement _videoPlayer;
		private bool _hasGps;
		private bool _hasVideo;
		private bool _showAltChartDetail;
		private bool _maximized;
		private bool _isRace;
		private bool _trainingPaused;
		private bool _partnersPanelVisible;
		private bool _trainingFinished;
		private bool _trainingStarted;
		private bool _showCloseRaceDialog;
		private bool _lapViewVisible;
		private bool _coolDown;
		private bool _warmUp;
		private bool _lapButtonEnabled;
		private bool _showSecondaryView;
		private bool _countDownStarted;
		/// <summary>
		/// Counts finished members that are not virtual partners. It is raised only by the primary
		/// window's finish handler and is reset to zero by RestartTraining.
		/// </summary>
		private int finishedRacers;
		/// <summary>
		/// Gates hotkeys, pedaling reactions, finisher counting, restarts and starting the
		/// training. A secondary window leaves these to the primary one.
		/// </summary>
		private bool primaryWindow;
		/// <summary>
		/// Only Handle(ViewModeChangeMessage) changes this value; SetViewMode publishes the request
		/// that leads there.
		/// </summary>
		private TrainingViewMode _viewMode = TrainingViewMode.Map;

		protected dravivioTrainingProfileLocalUser member;
		protected dravivioTrainingProfile training;
		private readonly dravivioRouteManager routeManager;
		private readonly dravivioActivityManager activityManager;
		private readonly dravivioUser loggedUser;
		private readonly dravivioApplicationBackend backend;

		#endregion Private Declarations

		#region Constructors

		public ProfileTrainingViewModel(dravivioTrainingProfileLocalUser member, GoogleMaps map, bool videoEnabled, bool primaryWindow = true, bool realPartnersRide = false)
			: base(member)
		{
			this.member = member;
			this.primaryWindow = primaryWindow;
			this.training = member.ProfileTraining;
			this.Map = map;
			this.RealPartnerRide = realPartnersRide;

			IsRace = member.ProfileTraining.RaceMode;

			backend = IoC.Get<dravivioApplicationBackend>();
			loggedUser = backend.LoggedUser;
			routeManager = IoC.Get<dravivioRouteManager>();
			activityManager = IoC.Get<dravivioActivityManager>();
			// Video needs the route's video, the caller's switch and GPS together, so a route
			// without GPS never has HasVideo.
			_hasVideo = training.Route.OverView.HasVideo && videoEnabled && training.Route.OverView.HasGps;
			_hasGps = training.Route.OverView.HasGps;
			// The partners panel appears only when someone besides the local rider takes part.
			PartnersPanelVisible = training.Members.Length > 1;
			ShowAltitudeChartDetail = RideSettings.Default.DetailAltitudeChart;
			// The secondary view starts on only when the setting allows it and the ride has video.
			_showSecondaryView = RideSettings.Default.ShowSecondaryView && HasVideo;
			member.onFinish += member_onFinish;
			SetCurrentDataPanelVisibility(RideSettings.Default.ShowCurrentValuesPanel);

			// In a real-partner ride the secondary window clears its results when the training
			// resumes after a finish.
			if (RealPartnerRide && !primaryWindow)
			{
				training.TrainingResume += Training_TrainingResume;
			}

			// The primary window listens to every member's finish, the local rider included, so
			// for the local rider member_onFinish and ProfileTrainingViewModel_onFinish both run.
			if (primaryWindow)
			{
				foreach (var m in training.Members)
					(m as dravivioITrainingProfileMember).onFinish += ProfileTrainingViewModel_onFinish;
			}
		}

		#endregion Constructors

		#region Logic

		private void Training_TrainingResume(dravivioTraining training)
		{
			Results = ResultsDetail = null;
		}

		/// <summary>
		/// Ends a multi-member ride once all humans are done. Example: three members with one
		/// virtual partner; after two human finishes, 2 + 1 equals 3, so FinishTraining runs. A
		/// single-member ride is ended from member_onFinish instead.
		/// </summary>
		private void ProfileTrainingViewModel_onFinish(dravivioTrainingMember member)
		{
			if (member.GetType() != typeof(dravivioTrainingProfileVirtualPartner))
				finishedRacers++;
			if (training.Members.Length > 1)
				if (finishedRacers == training.Members.Length || (finishedRacers + training.Members.Where(m => m.GetType() == typeof(dravivioTrainingProfileVirtualPartner)).Count()) == training.Members.Length)
					if (primaryWindow)
						FinishTraining();
		}

		/// <summary>
		/// Runs when the local rider finishes. In a real-partner ride the lap button stays on and
		/// the results show. A race shows results but ends here only when riding alone. Outside a
		/// race, the loop setting restarts the ride from zero, and otherwise the ride finishes.
		/// </summary>
		protected virtual void member_onFinish(dravivioTrainingMember member)
		{
			LapButtonEnabled = RealPartnerRide;
			if (RealPartnerRide)
			{
				Results = new RouteResultsViewModel((dravivioTrainingProfileLocalUser)member, true, this);
			}
			else if (IsRace)
			{
				Results = new RouteResultsViewModel((dravivioTrainingProfileLocalUser)member, this);
				if (training.Members.Length == 1)
					FinishTraining();
			}
			else if (RideSettings.Default.EnableTrainingLoop)
			{
				RestartTraining();
			}
			else
			{
				FinishTraining();
			}
		}

		/// <summary>
		/// Pausing keeps the finished ride on screen. TrainingFinished also makes TrainingPaused
		/// read false.
		/// </summary>
		private void FinishTraining()
		{
			training.Pause();
			TrainingFinished = true;
		}

		/// <summary>
		/// Hotkeys are bound only for the primary window and only once its window exists. The
		/// map/video toggle keys need both video and GPS.
		/// </summary>
		protected override void DoRegisterHotkeys(WindowHotkeys hotKeys)
		{
			if (!primaryWindow)
				return;

			if (FindWindow() != null)
			{
				if (HasVideo && training.Route.OverView.HasGps)
				{
					hotKeys.Register(Keys.R, ChangeViewMode);
					hotKeys.Register(Keys.Return, ChangeViewMode);
				}

				hotKeys.Register(Keys.P, PauseOrResume);
				hotKeys.Register(Keys.Space, PauseOrResume);

				hotKeys.Register(Keys.Q, ZoomIn);
				hotKeys.Register(Keys.NumPad1, ZoomIn);

				hotKeys.Register(Keys.E, ZoomOut);
				hotKeys.Register(Keys.NumPad3, ZoomOut);

				hotKeys.Register(Keys.A, UpdateMiniWindowLeft);
				hotKeys.Register(Keys.NumPad4, UpdateMiniWindowLeft);

				hotKeys.Register(Keys.D, UpdateMiniWindowRight);
				hotKeys.Register(Keys.NumPad6, UpdateMiniWindowRight);

				// Several keys share one action, so arrows, page keys, W/S and the numeric pad
				// signs all shift gears.
				hotKeys.Register(Keys.Up, GearUp);
				hotKeys.Register(Keys.PageUp, GearUp);

				hotKeys.Register(Keys.Down, GearDown);
				hotKeys.Register(Keys.PageDown, GearDown);

				hotKeys.Register(Keys.W, GearUp);
				hotKeys.Register(Keys.Add, GearUp);

				hotKeys.Register(Keys.S, GearDown);
				hotKeys.Register(Keys.Subtract, GearDown);

				hotKeys.Register(Keys.C, StartHotCalibration);
				hotKeys.Register(Keys.Multiply, StartHotCalibration);
			}
		}

		/// <summary>
		/// Reads a button by the phase the training reports. In warm-up and cool-down, left-side
		/// buttons lower the resistance, middle buttons end the phase and right-side buttons raise
		/// it. During the ride, buttons shift gears, change views, pause or make laps. Before the
		/// start, buttons either skip or begin the warm-up.
		/// </summary>
		protected override void OnRemoteControlAction(RemoteControlActionType action)
		{
			if (training.WarmUpActive)
			{
				switch (action)
				{
					case RemoteControlActionType.Button_Left_Click:
					case RemoteControlActionType.Button_Left_LongClick:
					case RemoteControlActionType.KETTLER_S_Minus:
					case RemoteControlActionType.KETTLER_S_LeftUp:
					case RemoteControlActionType.RightLeft:
					case RemoteControlActionType.Button_Kettler_Minus:
					case RemoteControlActionType.CyclusGearDown:
					case RemoteControlActionType.CyclusLeft:
					case RemoteControlActionType.KETTLER_S_LeftDown:
						WarmUpOrCoolDownResistanceDown();
						return;

					case RemoteControlActionType.Button_Middle_Click:
					case RemoteControlActionType.KETTLER_S_OK:
					case RemoteControlActionType.Button_Middle_LongClick:
					case RemoteControlActionType.MountainModeId:
					case RemoteControlActionType.CyclusOK:
					case RemoteControlActionType.CyclusESC:
						_messenger.PublishOnUIThread(new WarmUpFinishedMessage(training.RaceMode));
						return;

					case RemoteControlActionType.KETTLER_S_RightDown:
					case RemoteControlActionType.Button_Right_LongClick:
					case RemoteControlActionType.Button_Ketller_Plus:
					case RemoteControlActionType.KETTLER_S_Plus:
					case RemoteControlActionType.KETTLER_S_RightUp:
					case RemoteControlActionType.CyclusRight:
					case RemoteControlActionType.Button_Right_Click:
					case RemoteControlActionType.DpadDown:
					case RemoteControlActionType.CyclusGearUp:
						WarmUpOrCoolDownResistanceUp();
						break;
				}
			}
			else if (training.CoolDownActive)
			{
				switch (action)
				{
					case RemoteControlActionType.Button_Left_Click:
					case RemoteControlActionType.Button_Left_LongClick:
					case RemoteControlActionType.KETTLER_S_Minus:
					case RemoteControlActionType.KETTLER_S_LeftUp:
					case RemoteControlActionType.RightLeft:
					case RemoteControlActionType.Button_Kettler_Minus:
					case RemoteControlActionType.CyclusGearDown:
					case RemoteControlActionType.CyclusLeft:
					case RemoteControlActionType.KETTLER_S_LeftDown:
						WarmUpOrCoolDownResistanceDown();
						return;

					case RemoteControlActionType.Button_Middle_Click:
					case RemoteControlActionType.KETTLER_S_OK:
					case RemoteControlActionType.Button_Middle_LongClick:
					case RemoteControlActionType.MountainModeId:
					case RemoteControlActionType.CyclusOK:
					case RemoteControlActionType.CyclusESC:
						_messenger.PublishOnUIThread(new CoolDownFinishedMessage(training.RaceMode));
						return;

					case RemoteControlActionType.KETTLER_S_RightDown:
					case RemoteControlActionType.Button_Right_LongClick:
					case RemoteControlActionType.Button_Ketller_Plus:
					case RemoteControlActionType.KETTLER_S_Plus:
					case RemoteControlActionType.KETTLER_S_RightUp:
					case RemoteControlActionType.CyclusRight:
					case RemoteControlActionType.Button_Right_Click:
					case RemoteControlActionType.DpadDown:
					case RemoteControlActionType.CyclusGearUp:
						WarmUpOrCoolDownResistanceUp();
						break;
				}
			}
			else if (training.IsStarted)
			{
				switch (action)
				{
					case RemoteControlActionType.Button_Left_Click:
					case RemoteControlActionType.KETTLER_S_Minus:
					case RemoteControlActionType.Button_Kettler_Minus:
					case RemoteControlActionType.CyclusGearUp:
					case RemoteControlActionType.CyclusLeft:
					case RemoteControlActionType.KETTLER_S_LeftDown:
						// In the finish the left buttons restart the ride, but not in a race.
						// Before the finish, a trainer with gearing shifts; CyclusGearUp shifts up
						// and the other left buttons shift down. Without gearing, the left buttons
						// step the detail panel backwards.
						if (member.InFinish)
						{
							if (!training.RaceMode)
								_messenger.PublishOnUIThread(TrainingMessage.RestartTraining);
						}
						else if (member.User.DeviceManager.Trainer.SupportGearing)
						{
							if (action == RemoteControlActionType.CyclusGearUp)
								GearUp();
							else
								GearDown();
						}
						else
						{
							UpdateMiniWindowLeft();
						}
						break;

					case RemoteControlActionType.Button_Middle_LongClick:
					case RemoteControlActionType.MountainModeId:
						ChangeViewMode();
						break;

					case RemoteControlActionType.KETTLER_S_OK:
					case RemoteControlActionType.Button_Middle_Click:
					case RemoteControlActionType.CyclusOK:
						PauseOrResume();
						break;

					case RemoteControlActionType.DpadDown:
					case RemoteControlActionType.CyclusGearDown:
					case RemoteControlActionType.SlideOneDown:
						GearDown();
						break;

					// The right-hand buttons shift up, as they raise the resistance in warm-up.
					case RemoteControlActionType.KETTLER_S_RightDown:
					case RemoteControlActionType.KETTLER_S_RightUp:
					case RemoteControlActionType.CyclusRight:
					case RemoteControlActionType.SlideOneUp:
						GearUp();
						break;

					case RemoteControlActionType.CyclusESC:
						// Before the finish this button toggles the view; in the finish it ends
						// the ride at once without a cool-down.
						if (!member.InFinish)
							ChangeViewMode();
						else
							_messenger.PublishOnUIThread(new CoolDownFinishedMessage(true));
						break;

					case RemoteControlActionType.Button_Right_Click:
						// In the finish the right button begins the cool-down if the setting asks
						// for one, and otherwise ends the ride. Before it, the button shifts up on
						// a gearing trainer or steps the detail panel forward.
						if (member.InFinish)
						{
							if (EvriNia.Properties.RideSettings.Default.CoolDown)
								_messenger.PublishOnUIThread(TrainingMessage.ShowCoolDown);
							else
								_messenger.PublishOnUIThread(new CoolDownFinishedMessage(true));
						}
						else
						{
							if (member.User.DeviceManager.Trainer.SupportGearing)
								GearUp();
							else
								UpdateMiniWindowRight();
						}
						break;

					case RemoteControlActionType.Button_Right_LongClick:
						CreateLap();
						break;
				}
			}
			else
			{
				// Not started and not in a phase: left buttons and the middle click skip the
				// warm-up, and right-side buttons request a warm-up start.
				switch (action)
				{
					case RemoteControlActionType.Button_Left_Click:
					case RemoteControlActionType.Button_Left_LongClick:
					case RemoteControlActionType.KETTLER_S_Minus:
					case RemoteControlActionType.Button_Middle_Click:
					case RemoteControlActionType.KETTLER_S_LeftUp:
					case RemoteControlActionType.Button_Kettler_Minus:
					case RemoteControlActionType.CyclusGearUp:
					case RemoteControlActionType.CyclusLeft:
					case RemoteControlActionType.KETTLER_S_LeftDown:
						_messenger.PublishOnUIThread(new WarmUpFinishedMessage(training.RaceMode));
						break;

					case RemoteControlActionType.KETTLER_S_RightDown:
					case RemoteControlActionType.Button_Right_LongClick:
					case RemoteControlActionType.DpadDown:
					case RemoteControlActionType.MountainModeId:
					case RemoteControlActionType.Button_Ketller_Plus:
					case RemoteControlActionType.CyclusOK:
					case RemoteControlActionType.CyclusGearDown:
					case RemoteControlActionType.KETTLER_S_RightUp:
					case RemoteControlActionType.CyclusRight:
					case RemoteControlActionType.Button_Right_Click:
						// _countDownStarted is set once a warm-up is finished, so these buttons
						// cannot start a second warm-up after the countdown began.
						if (!_countDownStarted)
							_messenger.PublishOnUIThread(new StartTrainingMessage(true));
						break;
				}
			}
		}

		public void CreateLap()
		{
			// No lap while paused or after the finish.
			if (TrainingPaused || TrainingFinished)
				return;
			// A lap under a second is refused and none is appended (in the ride's first second the
			// index below would be negative).
			if (member.CreateLap() == null)
				return;
			// Creating a lap appends one, so Count - 1 is the new lap's index and Count - 2 is the
			// lap just closed.
			_messenger.PublishOnUIThread(new SetLapViewMessage(member.Activity.Laps.Count - 1, member.Activity.Laps[member.Activity.Laps.Count - 2]));
			LapViewVisible = true;
		}

		/// <summary>
		/// A resistance step is always published, even mid-ride; the bike's gear shifts only once
		/// the training has started.
		/// </summary>
		private void GearDown()
		{
			WarmUpOrCoolDownResistanceDown();
			if (training.IsStarted)
				member.User.Bikes.SelectedBike.Gears.GearDown();
		}

		/// <summary>
		/// Lowers the active phase's resistance by 5 with a floor of 25, so 100 becomes 95 and 28
		/// becomes 25. The cool-down value is used only while cool-down runs, otherwise the warm-up
		/// value. Handle(UpdateResistanceMessage) applies the result.
		/// </summary>
		private void WarmUpOrCoolDownResistanceDown()
		{
			if (training.CoolDownActive)
				_messenger.PublishOnUIThread(new UpdateResistanceMessage(Math.Max(25, training.CoolDownResistance - 5)));
			else
				_messenger.PublishOnUIThread(new UpdateResistanceMessage(Math.Max(25, training.WarmpUpResistance - 5)));
		}

		private void GearUp()
		{
			WarmUpOrCoolDownResistanceUp();
			if (training.IsStarted)
				member.User.Bikes.SelectedBike.Gears.GearUp();
		}

		/// <summary>
		/// Raises by 5 up to 400, so 398 becomes 400. The choice between cool-down and warm-up is
		/// the same as when lowering.
		/// </summary>
		private void WarmUpOrCoolDownResistanceUp()
		{
			if (training.CoolDownActive)
				_messenger.PublishOnUIThread(new UpdateResistanceMessage(Math.Min(400, training.CoolDownResistance + 5)));
			else
				_messenger.PublishOnUIThread(new UpdateResistanceMessage(Math.Min(400, training.WarmpUpResistance + 5)));
		}

		private void UpdateMiniWindowRight()
		{
			UpdateMiniWindow(false);
		}

		private void UpdateMiniWindowLeft()
		{
			UpdateMiniWindow(true);
		}

		/// <summary>
		/// Steps Detail round four values, wrapping both ways. Example left from 0: (0 - 1) % 4 is
		/// -1 in C#, and adding 4 gives 3. Right from 3: (3 + 1) % 4 gives 0.
		/// </summary>
		private void UpdateMiniWindow(bool left)
		{
			int i = (int)Detail;
			if (left)
			{
				i = (i - 1) % 4;
			}
			else
			{
				i = (i + 1) % 4;
			}
			if (i < 0)
				i = i + 4;

			this.Detail = (DetailType)i;
		}

		/// <summary>
		/// Returns false while no activity runs, leaving the detail models and Detail untouched.
		/// Otherwise it clears all three detail models before building the one asked for, so at
		/// most one is shown. A value outside the four cases throws.
		/// </summary>
		private bool TryChangeDetail(DetailType detail)
		{
			var running = member.RunningActivity;
			if (running != null)
			{
				GraphDetail = null;
				StatisticsDetail = null;
				ResultsDetail = null;

				switch (detail)
				{
					case DetailType.None:
						return true;

					case DetailType.Statistics:
						StatisticsDetail = new StatisticsDetailViewModel(member, this);
						return true;

					case DetailType.Graph:
						GraphDetail = new GraphDetailViewModel(running, this);
						return true;

					case DetailType.Results:
						ResultsDetail = new RouteResultsViewModel(member, true, this);
						return true;
				}

				throw new NotImplementedException(detail.ToString());
			}

			return false;
		}

		private void ZoomOut()
		{
			_messenger.PublishOnUIThread(new MapZoomMessage(ZoomType.zoomout));
		}

		private void ZoomIn()
		{
			_messenger.PublishOnUIThread(new MapZoomMessage(ZoomType.zoomin));
		}

		/// <summary>
		/// Resuming goes through a message so every handler sees it. Pausing goes through Pause,
		/// which refuses in races.
		/// </summary>
		private void PauseOrResume()
		{
			if (training.IsPaused)
				_messenger.PublishOnUIThread(TrainingMessage.ResumeTraining);
			else
				Pause();
		}

		/// <summary>
		/// Acts as the "next" action: it ends warm-up or cool-down, skips the warm-up before the
		/// start, leads into cool-down or the end in the finish, and only mid-ride toggles map and
		/// video. The toggle needs video and the ShowVideo switch.
		/// </summary>
		private void ChangeViewMode()
		{
			//Warmup is displayed
			if (training.WarmUpActive)
			{
				_messenger.PublishOnUIThread(new WarmUpFinishedMessage(training.RaceMode));
				return;
			}

			//Cooldown displayed
			if (training.CoolDownActive)
			{
				_messenger.PublishOnUIThread(new CoolDownFinishedMessage(training.RaceMode));
				return;
			}

			if (!training.IsStarted)
			{
				_messenger.PublishOnUIThread(new WarmUpFinishedMessage(training.RaceMode));
				return;
			}

			if (member.InFinish)
			{
				if (EvriNia.Properties.RideSettings.Default.CoolDown)
					_messenger.PublishOnUIThread(TrainingMessage.ShowCoolDown);
				else
					_messenger.PublishOnUIThread(new CoolDownFinishedMessage(true));
				return;
			}

			if (HasVideo && ShowVideo)
			{
				SetViewMode(_viewMode == TrainingViewMode.Map ? TrainingViewMode.Video : TrainingViewMode.Map);
			}
		}

		/// <summary>
		/// Hiding always clears the mini graph. Showing keeps an existing one and builds a new one
		/// only when an activity runs, so before the ride it stays null.
		/// </summary>
		public void SetGraphMiniVisibility(bool visible)
		{
			if (!visible)
			{
				GraphMini = null;
				return;
			}

			if (GraphMini != null)
				return;

			if (member.RunningActivity != null)
				GraphMini = new GraphMiniViewModel(member.RunningActivity);
		}

		public void SetCurrentDataPanelVisibility(bool visible)
		{
			// Showing builds a fresh panel each time, replacing any panel already shown.
			if (visible)
				CurrentDataPanel = new CurrentDataPanelViewModel(member, training);
			else
				CurrentDataPanel = null;
		}

		/// <summary>
		/// With the setting at Map, a route without GPS starts in Video mode. With any other
		/// setting, Video is used only when HasVideo holds, and otherwise Map.
		/// </summary>
		private void SetInitialViewMode()
		{
			TrainingViewMode mode;
			if (EvriNia.Properties.RideSettings.Default.ProfileTrainingViewMode == TrainingViewMode.Map)
			{
				if (member.ProfileTraining.Route.OverView.HasGps)
				{
					mode = TrainingViewMode.Map;
				}
				else
				{
					mode = TrainingViewMode.Video;
				}
			}
			else if (HasVideo)
			{
				mode = TrainingViewMode.Video;
			}
			else
			{
				mode = TrainingViewMode.Map;
			}
			this.SetViewMode(mode);
		}

		protected override void DoLoad()
		{
			base.DoLoad();
			SetInitialViewMode();
			// The menu may have asked before this model was subscribed.
			NotifyOfViewChange();
		}

		protected override void DoBeforeStart(dravivioTraining training)
		{
			// The view mode is chosen again before the start, as well as at load.
			SetInitialViewMode();
		}

		#endregion Logic

		#region Properties

		public override bool HasVideo { get { return _hasVideo; } }

		public bool HasGps { get { return _hasGps; } }

		public override string PromoPictureURL
		{
			get { return training.Route.OverView.PromoPictureUrl; }
		}

		public bool IsRace
		{
			get { return _isRace; }
			set
			{
				_isRace = value;
				NotifyOfPropertyChange(() => IsRace);
			}
		}

		public bool ShowAltitudeChartDetail
		{
			get { return _showAltChartDetail; }
			set
			{
				if (_showAltChartDetail == value)
					return;
				_showAltChartDetail = value;
				NotifyOfPropertyChange(() => ShowAltitudeChartDetail);
				NotifyOfViewChange();
			}
		}

		public bool Maximized
		{
			get { return _maximized; }
			set
			{
				_maximized = value;
				NotifyOfPropertyChange(() => Maximized);
			}
		}

		/// <summary>
		/// A finished ride never reads as paused, whatever the stored flag holds.
		/// </summary>
		public bool TrainingPaused
		{
			get
			{
				return _trainingPaused && !_trainingFinished;
			}
			set
			{
				_trainingPaused = value;
				NotifyOfPropertyChange(() => TrainingPaused);
				NotifyOfViewChange();
			}
		}

		public bool TrainingFinished
		{
			get
			{
				return _trainingFinished;
			}
			set
			{
				_trainingFinished = value;
				NotifyOfPropertyChange(() => TrainingFinished);
				// TrainingPaused reads this flag too.
				NotifyOfPropertyChange(() => TrainingPaused);
				NotifyOfViewChange();
			}
		}

		public bool TrainingStarted
		{
			get
			{
				return _trainingStarted;
			}
			set
			{
				_trainingStarted = value;
				NotifyOfPropertyChange(() => TrainingStarted);
				NotifyOfViewChange();
			}
		}

		public bool WarmUp
		{
			get { return _warmUp; }
			set
			{
				_warmUp = value;
				NotifyOfPropertyChange(() => WarmUp);
			}
		}

		public bool LapButtonEnabled
		{
			get { return _lapButtonEnabled; }
			set
			{
				_lapButtonEnabled = value;
				NotifyOfPropertyChange(() => LapButtonEnabled);
			}
		}

		public bool CoolDown
		{
			get { return _coolDown; }
			set
			{
				_coolDown = value;
				NotifyOfPropertyChange(() => CoolDown);
				NotifyOfViewChange();
			}
		}

		public bool LapViewVisible
		{
			get { return _lapViewVisible; }
			set
			{
				_lapViewVisible = value;
				NotifyOfPropertyChange(() => LapViewVisible);
			}
		}

		public bool ShowCloseRaceDialog
		{
			get { return _showCloseRaceDialog; }
			set
			{
				_showCloseRaceDialog = value;
				NotifyOfPropertyChange(() => ShowCloseRaceDialog);
			}
		}

		public bool PartnersPanelVisible
		{
			get { return _partnersPanelVisible; }
			set
			{
				_partnersPanelVisible = value;
				NotifyOfPropertyChange(() => PartnersPanelVisible);
			}
		}

		public bool ShowSecondaryView
		{
			get { return _showSecondaryView; }
			set
			{
				if (_showSecondaryView == value)
					return;

				_showSecondaryView = value;
				NotifyOfPropertyChange(() => ShowSecondaryView);
			}
		}

		public dravivioRouteOverview Route
		{
			get { return _route; }
			set
			{
				_route = value;
				NotifyOfPropertyChange(() => Route);
			}
		}

		public StatisticsDetailViewModel StatisticsDetail
		{
			get { return _statisticsDetail; }
			set
			{
				_statisticsDetail = value;
				NotifyOfPropertyChange(() => StatisticsDetail);
			}
		}

		/// <summary>
		/// Set only inside this class. The view is notified only when the reference changes.
		/// </summary>
		public RouteResultsViewModel Results
		{
			get
			{
				return _results;
			}
			private set
			{
				if (_results != value)
				{
					_results = value;
					NotifyOfPropertyChange(() => Results);
				}
			}
		}

		public GoogleMaps Map
		{
			get { return _map; }
			set
			{
				_map = value;
				NotifyOfPropertyChange(() => Map);
			}
		}

		public GraphMiniViewModel GraphMini
		{
			get { return _graphMini; }
			set
			{
				if (_graphMini != value)
				{
					_graphMini = value;
					NotifyOfPropertyChange(() => GraphMini);
					NotifyOfViewChange();
				}
			}
		}

		public CurrentDataPanelViewModel CurrentDataPanel
		{
			get { return _currentDataPanel; }
			set
			{
				_currentDataPanel = value;
				NotifyOfPropertyChange(() => CurrentDataPanel);
			}
		}

		public GraphDetailViewModel GraphDetail
		{
			get { return _graphDetail; }
			private set
			{
				if (_graphDetail != value)
				{
					_graphDetail = value;
					NotifyOfPropertyChange(() => GraphDetail);
				}
			}
		}

		public RouteResultsViewModel ResultsDetail
		{
			get { return _resultsDetail; }
			set
			{
				_resultsDetail = value;
				NotifyOfPropertyChange(() => ResultsDetail);
			}
		}

		public dravivioTrainingProfileLocalUser LocalRider
		{
			get { return member; }
		}

		/// <summary>
		/// Keeps ShowVideo in step with the settings dialog. Replacing a dialog copies the old
		/// dialog's ShowVideo back here and unsubscribes from it. A new dialog receives the current
		/// value and is watched for changes.
		/// </summary>
		public SettingsViewModel Settings
		{
			get { return _settings; }
			set
			{
				if (_settings != value)
				{
					if (_settings != null)
					{
						this.ShowVideo = _settings.ShowVideo;
						_settings.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(_settings_PropertyChanged);
					}
					_settings = value;
					if (_settings != null)
					{
						_settings.ShowVideo = ShowVideo;
						_settings.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(_settings_PropertyChanged);
					}
					NotifyOfPropertyChange(() => Settings);
				}
			}
		}

		/// <summary>
		/// Each assignment applies the saved mute setting to the new player.
		/// </summary>
		public TrainingVideoElement VideoPlayer
		{
			get
			{
				return _videoPlayer;
			}
			set
			{
				_videoPlayer = value;
				this.MuteVideo(RideSettings.Default.MuteVideo);
			}
		}

		private void _settings_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// When the dialog turns video off, the view falls back to the map.
			if (e.PropertyName == "ShowVideo")
			{
				this.ShowVideo = this.Settings.ShowVideo;
				if (!this.ShowVideo)
				{
					this.SetViewMode(TrainingViewMode.Map);
				}
			}
		}

		/// <summary>
		/// Setting a detail is dropped when TryChangeDetail refuses it, that is before an activity
		/// runs. An accepted set always raises the property change, but the menu is told only when
		/// the value differs.
		/// </summary>
		public DetailType Detail
		{
			get { return _detail; }
			set
			{
				if (TryChangeDetail(value))
				{
					bool changed = _detail != value;
					_detail = value;
					NotifyOfPropertyChange(() => Detail);
					if (changed)
						NotifyOfViewChange();
				}
			}
		}

		/// <summary>
		/// These overridable flags read false here, and their setters ignore the value.
		/// </summary>
		public virtual bool HideStartRacePanel
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual bool NetRaceWarmUp
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public virtual bool NetRaceCoolDown
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public bool ClosedFromDialog { get; private set; }

        public override bool CanCloseWindow
        {
            get
            {
                return true;
            }
        }

        public virtual bool ShowConfirmEndDialog
		{
			get
			{
				return false;
			}
			set
			{
			}
		}

		public bool PrimaryWindow
		{
			get { return primaryWindow; }
		}
		#endregion Properties

		#region Actions

		/// <summary>
		/// Races cannot be paused; elsewhere the pause is requested by message.
		/// </summary>
		public void Pause()
		{
			if (IsRace) return;

			_messenger.PublishOnUIThread(TrainingMessage.PauseTraining);
		}

		/// <summary>
		/// The close dialog is offered only in a race that has started.
		/// </summary>
		public void StopRace()
		{
			if (!IsRace)
				return;
			if (!training.IsStarted)
				return;

			ShowCloseRaceDialog = true;
		}

		public void ToggleFullScreen()
		{
			_messenger.PublishOnUIThread(new ToggleFullScreenMessage(this));
		}

		public void ShowSettings()
		{
			Settings = new SettingsViewModel(this);
		}

		/// <summary>
		/// TrainingStarted turns false even in a race, but only outside a race is the training
		/// itself paused.
		/// </summary>
		private void PauseTraining()
		{
			TrainingStarted = false;
			if (!_isRace)
				training.Pause();
		}

		/// <summary>
		/// In a race nothing was paused, so resuming only hides the close dialog.
		/// </summary>
		private void ResumeTraining()
		{
			TrainingStarted = true;
			if (!IsRace)
				training.Resume();
			else
			{
				ShowCloseRaceDialog = false;
			}
		}

		/// <summary>
		/// Only the primary window rewinds the ride. It zeroes the finish count, moves every member
		/// back to distance 0, clears results and the finished flag, resumes the training and turns
		/// the lap button back on.
		/// </summary>
		private void RestartTraining()
		{
			if (primaryWindow)
			{
				finishedRacers = 0;
				foreach (var m in training.Members)
					(m as dravivioITrainingProfileMember).SkipToDistance(0);
				Results = ResultsDetail = null;
				TrainingFinished = false;
				training.Resume();
				LapButtonEnabled = true;
			}
		}

		/// <summary>
		/// Builds a local rider for the given training from this rider's user and selected bike and
		/// adds it to that training.
		/// </summary>
		private dravivioTrainingProfileLocalUser CreateLocalUser(dravivioTrainingProfile training)
		{
			var member = new dravivioTrainingProfileLocalUser(training, this.member.User,
				this.member.User.Bikes.SelectedBike, activityManager);
			training.AddMember(member);
			return member;
		}

		/// <summary>
		/// Ends the training and clears results and flags before the cool-down starts. Its
		/// resistance starts at 100, and the message says whether the trainer is controllable.
		/// </summary>
		protected virtual void ShowCoolDown()
		{
			LapButtonEnabled = false;

			training.End();

            Results = ResultsDetail = null;
            
			TrainingFinished = TrainingPaused = ShowCloseRaceDialog = false;
			_messenger.PublishOnUIThread(new StartCoolDownMessage(100, _isRace, member.User.DeviceManager.Trainer.ControlType == dravivioDeviceTrainerMode.Controllable));
			training.StartCoolDown();
			training.CoolDownResistance = 100;
		}

		public void MuteVideo(bool mute)
		{
			VideoHelper.Mute(this.VideoPlayer, mute);
		}
		#endregion Actions

		#region Messages

		public void Handle(CurrentRouteResponseMessage message)
		{
			Route = message.Route;
		}

		public void Handle(UpdateResistanceMessage message)
		{
			// One value is written to both resistances, so the same message serves warm-up and
			// cool-down.
			training.WarmpUpResistance = training.CoolDownResistance = message.Resistance;
		}

		public void Handle(SetViewMessage message)
		{
			// A route ride shows the map, or the video where ChangeViewMode would show it (the view
			// has no control for the other modes).
			if (message.Mode == TrainingViewMode.Map || message.Mode == TrainingViewMode.Video && HasVideo && ShowVideo)
				SetViewMode(message.Mode);
			// Detail is refused by TryChangeDetail before the ride, and then it keeps its old
			// value.
			Detail = message.Detail;
			SetGraphMiniVisibility(message.ShowMiniGraph);
			ShowAltitudeChartDetail = message.ShowElevation;
			// A detail or mini graph that can't be built before the ride keeps the old value: the menu learns it.
			NotifyOfViewChange();
		}

		public void Handle(GetViewMessage message)
		{
			NotifyOfViewChange();
		}

		/// <summary>
		/// The mode is kept from the message, so a change through the map/video switch reaches the menu too.
		/// </summary>
		public void Handle(ViewModeChangeMessage message)
		{
			if (_viewMode == message.Mode)
				return;
			_viewMode = message.Mode;
			NotifyOfViewChange();
		}

		/// <summary>
		/// Announces the view state to the menu; each side sends only real changes, so the two settle.
		/// Pausing is offered while a ride other than a race runs.
		/// </summary>
		private void NotifyOfViewChange()
		{
			bool canPause = TrainingStarted && !TrainingPaused && !TrainingFinished && !CoolDown && !IsRace;
			_messenger.PublishOnUIThread(new ViewChangedMessage(_viewMode, _detail, GraphMini != null, ShowAltitudeChartDetail, canPause));
		}

		public void Handle(PauseTrainingMessage message)
		{
			PauseTraining();
		}

		public void Handle(WarmUpFinishedMessage message)
		{
			// Marks the countdown as begun, which stops right-side buttons from starting another
			// warm-up.
			_countDownStarted = true;
			WarmUp = false;
		}

		/// <summary>
		/// Stores the map zoom on a scale where 10 is 0. Example: zoom 15 gives (15 - 10) / 10 =
		/// 0.5, and zoom 5 gives -0.5.
		/// </summary>
		public async Task SaveZoomLevel()
		{
			int zoom = await this.Map.GetZoom();
			var number = (double)zoom;
			number = (number - 10.0) / 10.0;
			RideSettings.Default.MapDefaultZoom = number;
		}

		/// <summary>
		/// Ends the ride for good. The training is ended and the end is announced with this model.
		/// The app then opens the activity's detail page if the manager holds the rider's activity,
		/// and otherwise closes the window.
		/// </summary>
		public virtual void Handle(CoolDownFinishedMessage message)
		{
			ClosedFromDialog = true;
			training.End();

			_messenger.PublishOnUIThread(new EndTrainingMessage(this));
			if (member.Activity != null && activityManager.HasActivity(member.Activity))
			{
				this._messenger.PublishOnUIThread(new Main.MainNavigateMessage(new Activities.ActivityDetailView(member.Activity, true)));
			}
			else
			{
				TryCloseWindow();
			}
		}

		public void Handle(ToggleFullScreenMessage message)
		{
			// Only the request this model published in ToggleFullScreen flips its own maximized
			// state.
			if (message.Sender == this)
			{
				Maximized = !this.Maximized;
			}
		}

		#endregion Messages

		#region Event handlers

		/// <summary>
		/// Only the primary window reacts to pedaling, and it reads the change by whether the
		/// training has started.
		/// </summary>
		protected override void OnPedalingChanged(dravivioPedalingChange change)
		{
			if (!this.PrimaryWindow)
				return;

			if (!training.IsStarted)
				PedalingChangedNotTraining(change.IsPedaling);
			else if (training.IsStarted)
				PedalingChangedTraining(change);
		}

		/// <summary>
		/// Stopping pedaling ends a warm-up or cool-down. Starting to pedal before a ride that has
		/// not finished skips straight past the warm-up.
		/// </summary>
		private void PedalingChangedNotTraining(bool isPedaling)
		{
			if (training.WarmUpActive)
			{
				if (!isPedaling)
					_messenger.PublishOnUIThread(new WarmUpFinishedMessage(training.RaceMode));
			}
			else if (training.CoolDownActive)
			{
				if (!isPedaling)
					_messenger.PublishOnUIThread(new CoolDownFinishedMessage(training.RaceMode));
			}
			else if (!training.IsFinished && isPedaling)
			{
				_messenger.PublishOnUIThread(new WarmUpFinishedMessage(training.RaceMode));
			}
		}

		private void PedalingChangedTraining(dravivioPedalingChange change)
		{
			// Auto-stop is handled even in races and whatever the auto-pause setting says.
			// Auto-pause and auto-resume need that setting and a ride that is not a race.
			if (change.ChangeType == dravivioPedalingChangeType.AutoStop)
			{
				AutoStop();
				return;
			}

			if (!RideSettings.Default.AutoPause)
				return;

			if (training.RaceMode)
				return;

			if (change.ChangeType == dravivioPedalingChangeType.AutoResume)
			{
				if (training.IsPaused)
					_messenger.PublishOnUIThread(TrainingMessage.ResumeTraining);
			}
			else if (change.ChangeType == dravivioPedalingChangeType.AutoPause)
			{
				if (!training.IsPaused)
					Pause();
			}
		}

		/// <summary>
		/// Copies pause and start state for the view. A finish that was not a cancel ends a
		/// real-partner ride at once. Any other ride stops, unless CoolDown is set; the
		/// ShowCoolDown message sets it before training.End() is called.
		/// </summary>
		protected override void OnStateChanged(dravivioTraining training)
		{
			if (training == null)
				throw new ArgumentNullException("training");

			TrainingPaused = training.IsPaused;
			TrainingStarted = training.IsStarted;
			if (training.IsFinished && !training.IsCancelled)
			{
				if (RealPartnerRide)
				{
					_messenger.PublishOnUIThread(new CoolDownFinishedMessage(false));
				}
				else
				{
					if (!CoolDown)
						Stop();
				}
			}
		}

		protected override void OnTimeChanged(dravivioTraining training)
		{
			base.OnTimeChanged(training);
			// Power and heart rate are only read and sent during warm-up or cool-down, for the
			// warm-up panel's RealPower and HeartRate.
			if (!training.WarmUpActive && !training.CoolDownActive)
				return;
			double power = GetAttributeValue(dravivioAttribute.Power);
			double heartRate = GetAttributeValue(dravivioAttribute.HeartRate);
			// The time message matches the active phase, warm-up first.
			if (training.WarmUpActive)
				_messenger.PublishOnUIThread(new UpdateWarmUpTimeMessage(training.ElapsedWarmUpTime, power, heartRate));
			else if (training.CoolDownActive)
				_messenger.PublishOnUIThread(new UpdateCoolDownTimeMessage(training.ElapsedCoolDown, power, heartRate));
		}

		/// <summary>
		/// Returns 0 when there is no last value or when it is not valid. The explicit cast throws
		/// if the value has another type.
		/// </summary>
		private double GetAttributeValue(dravivioAttribute attribute)
		{
			double value = 0;
			var statistic = (dravivioDeviceAttributeValue)member.GetLastActivityValueByAttribute(attribute);
			if (statistic != null && statistic.IsValid)
				value = statistic.Value;
			return value;
		}

		/// <summary>
		/// The mode is taken into _viewMode by Handle(ViewModeChangeMessage).
		/// </summary>
		public void SetViewMode(TrainingViewMode mode)
		{
			_messenger.PublishOnUIThread(new ViewModeChangeMessage(mode));
		}

		#endregion Event handlers

		#region IHandle Events

		public override void Handle(StartTrainingMessage message)
		{
			// A warm-up request sets the resistance to 100 before the warm-up starts, and then
			// announces both. Any other request starts the ride proper.
			if (message.WarmUp)
			{
				WarmUp = true;

				training.WarmpUpResistance = 100;
				training.StartWarmpUp();

				_messenger.PublishOnUIThread(new StartWarmUpMessage(training.WarmpUpResistance, training.RaceMode, member.User.DeviceManager.Trainer.ControlType == dravivioDeviceTrainerMode.Controllable));
			}
			else
			{
				LapButtonEnabled = true;
				// Only the primary window starts a training not yet running. Otherwise the view
				// just marks itself started.
				if (PrimaryWindow && !training.IsStarted)
					Start();
				else
					TrainingStarted = true;

				// The mini graph follows the setting once the ride begins, when an activity exists
				// to draw.
				SetGraphMiniVisibility(EvriNia.Properties.RideSettings.Default.GraphPanel);
			}
		}

		public virtual void Handle(TrainingMessage message)
		{
			switch (message.MessageType)
			{
				case MessageType.CloseRouteResults:
					// Results and detail close only for requests sent by this model.
					if (message.Sender == this)
					{
						Detail = DetailType.None;
						Results = null;
						ResultsDetail = null;
					}
					break;

				case MessageType.CloseTrainingDetail:
					if (message.Sender == this)
						Detail = DetailType.None;
					break;

				case MessageType.HideLapView:
					LapViewVisible = false;
					break;

				case MessageType.PauseTraining:
					PauseTraining();
					break;

				case MessageType.RestartTraining:
					RestartTraining();
					break;

				case MessageType.ResumeTraining:
					ResumeTraining();
					break;

				// CoolDown is set before ShowCoolDown ends the training, so OnStateChanged sees it
				// and does not call Stop.
				case MessageType.ShowCoolDown:
					CoolDown = true;
					ShowCoolDown();
					break;

				case MessageType.StopTraining:
					{
						this._messenger.PublishOnUIThread(new EndTrainingMessage());
						break;
					}
			}
		}
		#endregion IHandle Events
	}
}
