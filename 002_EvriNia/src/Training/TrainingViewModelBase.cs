/*
 * Base view model for a training screen that wraps one local user's training. It routes that
 * training's and member's events into virtual hooks, moving state changes and remote-control
 * actions onto the UI thread. Start, StopOnly and CancelOnly check _isStarted, so each start or
 * stop path runs once per start. Stopping detaches every handler, ends and disposes the training,
 * and resumes video downloads that were paused at start. Loading sets up pedal data and hotkeys
 * and turns the screen saver off; unloading turns it back on and stops the training. Hot
 * calibration pauses the training while a modal dialog runs.
 */
using System;
using System.Linq;
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using alroVel.Route.RouteVideo;
using alroVel.Training;
using alroVel.Training.Member;
using log4net;
using EvriNia.Helper;
using EvriNia.Controls;
using EvriNia.Settings.Bike;

namespace EvriNia.Training
{
	public abstract class TrainingViewModelBase<TLocalTraining> : SubscribedViewModelBase,
		IHandle<StartTrainingMessage>, IHandle<StopTrainingMessage>
		where TLocalTraining : dravivioTrainingLocalUser
	{
		/// <summary>
		/// The promo picture shows for the first 30 of every 300 units of ElapsedTime.
		/// </summary>
		private const int PROMO_PICTRURE_REPEATING_INTERVAL_SEC = 300;
		private const int PROMO_PICTRURE_VISIBILITY_DURATION = 30;

		private static readonly ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());

		protected TLocalTraining _localTraining;
		protected dravivioTraining _training;
		/// <summary>
		/// The videos paused by PauseDownloading, kept so that exactly those are resumed; null when
		/// none were paused.
		/// </summary>
		private dravivioRouteVideo[] _downloading;
		/// <summary>
		/// Set only by Start and cleared by StopOnly or CancelOnly, which keeps repeated start or
		/// stop requests from reaching the training twice.
		/// </summary>
		private bool _isStarted = false;
		private bool _promoPictureEnabled;

		public abstract bool HasVideo { get; }

		#region Binding properties

		public alroVel.User.dravivioUser User
		{
			get
			{
				return _localTraining.User;
			}
		}

		public bool ShowCurrentValuesPanel
		{
			get { return Properties.RideSettings.Default.ShowCurrentValuesPanel; }
		}

		/// <summary>
		/// While false, TryCloseWindow never closes the window, so Stop falls through to StopOnly.
		/// </summary>
		public virtual bool CanCloseWindow
		{
			get { return false; }
		}

		public bool PromoPictureEnabled
		{
			get { return _promoPictureEnabled; }
			private set
			{
				if (_promoPictureEnabled == value)
					return;

				_promoPictureEnabled = value;
				NotifyOfPropertyChange(() => PromoPictureEnabled);
			}
		}

		public virtual string PromoPictureURL
		{
			get { return null; }
		}


		private bool _realPartnerRide;
		public bool RealPartnerRide
		{
			get { return _realPartnerRide; }
			set
			{
				_realPartnerRide = value;
				NotifyOfPropertyChange("RealPartnerRide");
			}
		}

		private bool _showVideo = true;
		public virtual bool ShowVideo
		{
			get { return _showVideo; }
			set
			{
				if (value == _showVideo)
					return;
				_showVideo = value;
				NotifyOfPropertyChange("ShowVideo");
			}
		}

		public bool ShowPedalData
		{
			get
			{
				return Properties.RideSettings.Default.ShowPedalData;
			}
			set
			{
				// Stored in the ride settings and pushed to the current pedal panel, if there is
				// one.
				if (Properties.RideSettings.Default.ShowPedalData == value)
					return;

				Properties.RideSettings.Default.ShowPedalData = value;
				if (PedalData != null)
					PedalData.ShowPedalData = value;

				NotifyOfPropertyChange("ShowPedalData");
			}
		}


		private AutoStopDialogViewModel _autoStopDialog;
		public AutoStopDialogViewModel AutoStopDialog
		{
			get { return _autoStopDialog; }
			set
			{
				if (_autoStopDialog == value)
					return;

				_autoStopDialog = value;
				NotifyOfPropertyChange("AutoStopDialog");
			}
		}

		private PedalData.PedalDataViewModel _pedalData;
		public PedalData.PedalDataViewModel PedalData
		{
			get { return _pedalData; }
			set
			{
				if (_pedalData == value)
					return;

				_pedalData = value;
				NotifyOfPropertyChange("PedalData");
			}
		}

		private bool _hotCalibrationEnabled;
		public bool HotCalibrationEnabled
		{
			get { return _hotCalibrationEnabled; }
			set
			{
				if (_hotCalibrationEnabled == value)
					return;

				_hotCalibrationEnabled = value;
				NotifyOfPropertyChange("HotCalibrationEnabled");
			}
		}

		private HotCalibrationViewModel _hotCalibration;
		public HotCalibrationViewModel HotCalibration
		{
			get { return _hotCalibration; }
			set
			{
				// Moves the PropertyChanged handler from the old model to the new one, so only the
				// current model drives HotCalibrationEnabled.
				if (_hotCalibration != null)
					_hotCalibration.PropertyChanged -= HotCalibration_PropertyChanged;

				_hotCalibration = value;

				if (_hotCalibration != null)
					_hotCalibration.PropertyChanged += HotCalibration_PropertyChanged;

				NotifyOfPropertyChange("HotCalibration");
			}
		}

		private ResistanceControlDisconnectControlViewModel _resistanceControlDisconnectPanel;
		public ResistanceControlDisconnectControlViewModel ResistanceControlDisconnectPanel
		{
			get { return _resistanceControlDisconnectPanel; }
			set
			{
				if (_resistanceControlDisconnectPanel != value)
				{
					_resistanceControlDisconnectPanel = value;
					_resistanceControlDisconnectPanel.SetMember(_localTraining);
					NotifyOfPropertyChange("ResistanceControlDisconnectPanel");
				}
			}
		}

		#endregion

		/// <summary>
		/// IsHotCalibrationSupported reads _localTraining and _training, so both must be assigned
		/// before it is checked.
		/// </summary>
		public TrainingViewModelBase(TLocalTraining localTraining)
		{
			if (localTraining == null)
				throw new ArgumentNullException("localTraining");

			_localTraining = localTraining;
			_training = _localTraining.Training;
			if (IsHotCalibrationSupported)
				HotCalibration = new HotCalibrationViewModel(_training, new Action(StartHotCalibration));
			_training.TrainingTimeChanged += training_TrainingTimeChanged;

			SubscribeMemberEvents();
			SubscribeTrainingEvents(_training);
		}

		private void training_TrainingStateChanged(dravivioTraining training)
		{
			// The training's timer (a workout's end) and the devices' pedalling raise these: the
			// window and the views are the UI thread's.
			Execute.OnUIThread(() => OnStateChanged(training));
		}

		private void training_TrainingTimeChanged(dravivioTraining training)
		{
			OnTimeChanged(training);
		}

		private void localTraining_PedalingChanged(dravivioPedalingChange change)
		{
			// Pedalling changes are dropped while a hot calibration dialog is open.
			if (_training.HotCalibrationInProgress)
				return;
			OnPedalingChanged(change);
		}

		private void localTraining_ValueChanged(dravivioITrainingMember member, dravivioAttributeValue val)
		{
			OnValueChanged(val);
		}

		void localTraining_RemoteControlAction(dravivioITrainingMember member, RemoteControlActionType action)
		{
			// Raised on the device's thread; the actions change the view mode and find the window.
			Execute.OnUIThread(() => OnRemoteControlAction(action));
			// Only local users refresh their resistance text; other members skip this step.
			var local = member as dravivioTrainingLocalUser;
			if (local != null)
				local.SetUpDeviceResistanceText();
		}


		#region Private methods
		/// <summary>
		/// Runs only for trainings with video; it snapshots the downloads in progress and pauses
		/// them.
		/// </summary>
		private void PauseDownloading()
		{
			if (!HasVideo) return;

			var videoManager = IoC.Get<dravivioRouteVideoManager>();
			_downloading = videoManager.Videos.Where(a => a.DownloadInProgress).ToArray();

			if (_downloading.Length == 0)
			{
				_downloading = null;
				return;
			}

			_downloading.Apply(a => a.PauseDownload());
		}

		private void ResumeDownloading()
		{
			if (_downloading != null)
			{
				_downloading.Apply(a => a.ResumeDownload());
				_downloading = null;
			}
		}

		/// <summary>
		/// Returns null when the view is not attached or its window is not a TrainingWindow.
		/// </summary>
		protected TrainingWindow FindWindow()
		{
			var view = GetView(null) as System.Windows.DependencyObject;
			if (view != null)
				return System.Windows.Window.GetWindow(view) as TrainingWindow;
			return null;
		}

		/// <summary>
		/// Returns true only when a loaded window was actually closed. An InvalidOperationException
		/// from Close is treated as a failed close.
		/// </summary>
		protected bool TryCloseWindow()
		{
			if (CanCloseWindow)
			{
				var wnd = FindWindow();

				if (wnd != null && wnd.IsLoaded)
				{
					try
					{
						wnd.Close();
						return true;
					}
					catch (System.InvalidOperationException)
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			else
			{
				return false;
			}
		}

		protected virtual void DoRegisterHotkeys(WindowHotkeys hotKeys)
		{}

		protected virtual void DoBeforeStart(dravivioTraining training)
		{}

		/// <summary>
		/// Downloads are paused before the DoBeforeStart hook and the start itself.
		/// </summary>
		protected virtual void DoStart(dravivioTraining training)
		{
			if (training == null)
				throw new ArgumentNullException("training");

			if (training.IsStarted)
				throw new InvalidOperationException("Training is already started.");

			PauseDownloading();

			DoBeforeStart(training);
			training.Start();
		}

		/// <summary>
		/// Ends the training and then tears down handlers and resumes downloads; DoCancel does the
		/// same with Cancel instead of End.
		/// </summary>
		protected virtual void DoStop(dravivioTraining training)
		{
			Preconditions.CheckNotNull(training, "training");

			training.End();
			DoAfterStop(training);
		}

		protected virtual void DoAfterStop(dravivioTraining training)
		{
			UnsubscribeTrainingEvents(training);
			UnsubscribeMemberEvents();
			ResumeDownloading();
		}

		protected virtual void DoAfterUnload()
		{}

		protected virtual void DoCancel(dravivioTraining training)
		{
			Preconditions.CheckNotNull(training, "training");

			training.Cancel();
			DoAfterStop(training);
		}

		protected void UnsubscribeTrainingEvents(dravivioTraining training)
		{
			training.TrainingPaused -= training_TrainingStateChanged;
			training.TrainingResume -= training_TrainingStateChanged;
			training.TrainingStarted -= training_TrainingStateChanged;
			training.TrainingFinished -= training_TrainingStateChanged;
			training.TrainingTimeChanged -= training_TrainingTimeChanged;

			// Ended before it is disposed (a disposed training has no timer left to end, so its ride
			// would never be finished and saved; the handlers above are off, so the end does not
			// stop the view again), and disposed so the view model cannot restart it.
			training.End();
			training.Dispose();
		}

		protected void UnsubscribeMemberEvents()
		{
			_localTraining.PedalingChanged -= localTraining_PedalingChanged;
			_localTraining.ValueChanged -= localTraining_ValueChanged;
			_localTraining.RemoteControlAction -= localTraining_RemoteControlAction;
		}

		protected void SubscribeTrainingEvents(dravivioTraining training)
		{
			training.TrainingTimeChanged += training_TrainingTimeChanged;
			training.TrainingPaused += training_TrainingStateChanged;
			training.TrainingResume += training_TrainingStateChanged;
			training.TrainingStarted += training_TrainingStateChanged;
			training.TrainingFinished += training_TrainingStateChanged;
		}

		protected void SubscribeMemberEvents()
		{
			_localTraining.PedalingChanged += localTraining_PedalingChanged;
			_localTraining.ValueChanged += localTraining_ValueChanged;
			_localTraining.RemoteControlAction += localTraining_RemoteControlAction;
		}

		/* Change events */
		protected virtual void OnStateChanged(dravivioTraining training)
		{}

		/// <summary>
		/// With ElapsedTime 610, 610 % 300 = 10 &lt; 30 and the picture shows; at 640 the remainder
		/// is 40 and it hides.
		/// </summary>
		protected virtual void OnTimeChanged(dravivioTraining training)
		{
			// Promo pictures
			if (!string.IsNullOrEmpty(PromoPictureURL))
			{
				PromoPictureEnabled = (training.ElapsedTime % PROMO_PICTRURE_REPEATING_INTERVAL_SEC) < PROMO_PICTRURE_VISIBILITY_DURATION;
			}
		}

		protected virtual void OnPedalingChanged(dravivioPedalingChange change)
		{}

		protected virtual void OnValueChanged(dravivioAttributeValue attributeValue)
		{}

		protected virtual void OnRemoteControlAction(RemoteControlActionType action)
		{}
		#endregion
		
		#region Events
		/// <summary>
		/// A failure to bind the dialog to the user is logged, but the dialog is still shown. The
		/// training is paused for the dialog unless warm-up is active, and resumed afterwards under
		/// the same check.
		/// </summary>
		public void StartHotCalibration()
		{
			if (!HotCalibrationEnabled)
				return;

			var dlg = new CalibrationDialogView(FindWindow());

			try
			{
				((CalibrationDialogViewModel)dlg.GetBindModel()).WithTrainingUser(_localTraining);
			}
			catch (ArgumentException ex)
			{
				log.Warn("Not valid/prepared device for hot calibration used", ex);
			}
			catch (Exception ex)
			{
				log.Error("Hot calibration start error", ex);
			}

			_training.HotCalibrationInProgress = true;
			if (!_training.WarmUpActive)
				_training.Pause();
			
			var result = dlg.ShowDialog();
			// ShowDialog returns a nullable bool; only true removes the calibration model, which
			// also detaches its handler, and disables the feature.
			if (result != null && (bool)result)
			{
				HotCalibration = null;
				HotCalibrationEnabled = false;
			}

			// The flag is cleared and the training resumed whatever the dialog's result.
			_training.HotCalibrationInProgress = false;
			if (!_training.WarmUpActive)
				_training.Resume();
		}

		#endregion
		#region ViewModelBase overridding
		/// <summary>
		/// The pedal panel is created only outside a real partner ride. Hotkeys are registered only
		/// when the hosting window can be found.
		/// </summary>
		protected override void DoLoad()
		{
			base.DoLoad();
			SetPedalData(!RealPartnerRide);
			if (_resistanceControlDisconnectPanel != null)
				_resistanceControlDisconnectPanel.SetMember(_localTraining);
			
			var wnd = FindWindow();
			if (wnd != null)
			{
				_hotkeys = new WindowHotkeys(wnd);
				DoRegisterHotkeys(_hotkeys);
			}

			DisplayHelper.ScreenSaverEnable(false);
		}

		/// <summary>
		/// Stops the training before the DoAfterUnload hook and before the hotkeys are released.
		/// </summary>
		protected override void DoUnload()
		{
			DisplayHelper.ScreenSaverEnable(true);
			StopOnly();
			DoAfterUnload();
			if (_hotkeys != null)
			{
				_hotkeys.Dispose();
				_hotkeys = null;
			}

			base.DoUnload();
		}
		#endregion

		private WindowHotkeys _hotkeys;

		protected void StopOnly()
		{
			if (_isStarted)
			{
				DoStop(_training);
				_isStarted = false;
			}
		}

		protected void CancelOnly()
		{
			if (_isStarted)
			{
				DoCancel(_training);
				_isStarted = false;
			}
		}

		public void Start()
		{
			if (!_isStarted)
			{
				DoStart(_training);
				_isStarted = true;
			}
		}

		/// <summary>
		/// When the window cannot be closed, the training is stopped directly instead.
		/// </summary>
		public void Stop()
		{
			if (!TryCloseWindow())
				StopOnly();
		}

		/// <summary>
		/// The training is cancelled first and the user then picks save or delete in the dialog.
		/// Either choice clears the dialog and tries to close the window.
		/// </summary>
		public void AutoStop()
		{
			CancelOnly();

			// Show auto stop message
			AutoStopDialog = new AutoStopDialogViewModel();
			AutoStopDialog.SaveRideAction = () =>
			{
				_training.ImportRunningActivity();

				// Dispose of automatic dialog and close training form
				AutoStopDialog = null;
				TryCloseWindow();
			};
			AutoStopDialog.DeleteRideAction = () =>
			{
				_training.DeleteRunningActivity();

				// Dispose of automatic dialog and close training form
				AutoStopDialog = null;
				TryCloseWindow();
			};
		}

		/// <summary>
		/// Repeated start messages have no effect once the training has started.
		/// </summary>
		public virtual void Handle(StartTrainingMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");

			Start();
		}

		public void Handle(StopTrainingMessage message)
		{
			if (message == null)
				throw new ArgumentNullException("message");

			Stop();
		}

		/// <summary>
		/// Passing false removes the pedal panel; passing true resolves a new one and binds it to
		/// the local user with the saved visibility.
		/// </summary>
		private void SetPedalData(bool set)
		{
			if (set)
			{
				PedalData = IoC.Get<PedalData.PedalDataViewModel>();
				PedalData.SetData(_localTraining, ShowPedalData);	
			} else
			{
				PedalData = null;
			}
		}

		/// <summary>
		/// False when the trainer lacks support, when the debug setting is "off", for net races and
		/// FTP tests, and for profiles in race mode. Otherwise true.
		/// </summary>
		public bool IsHotCalibrationSupported
		{
			get
			{
				if (!_localTraining.User.DeviceManager.Trainer.TrainerType.IsHotCalibrationSupported)
					return false;
				if (Properties.EvriNiaIni.DebugHotCalibration == "off")
					return false;
				if (_training is alroVel.Training.NetRace.dravivioTrainingNetRace || _training is alroVel.Training.FTPTest.dravivioTrainingFTPTest)
					return false;
				var profile = _training as alroVel.Training.Profile.dravivioTrainingProfile;
				if (profile != null && profile.RaceMode)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Keeps HotCalibrationEnabled in step with the model's IsAfterInit.
		/// </summary>
		private void HotCalibration_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "IsAfterInit")
				HotCalibrationEnabled = HotCalibration.IsAfterInit;
		}
	}
}
