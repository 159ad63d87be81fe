/*
 * Represents the rider on this machine during a training. It follows the training's warm-up,
 * start, time, pause, cool-down and finish events. Each phase start calls StartTraining to reset
 * the shared recording state (the attribute-to-stream map, valuesCount and distance), then works
 * with its own activity. RunningActivity selects which activity receives the data. On every time
 * tick the phase resistance and distance are applied, pedaling is checked, and for each new whole
 * second the reader's values go into that activity's per-attribute timeseries. When a phase
 * finishes, the activity is deleted, saved locally or marked for import. Remote-control, pedal and
 * resistance-controller events from the devices are forwarded as this member's own events.
 */
using System;
using System.Collections.Generic;
using alroVel.Activity;
using alroVel.Device;
using alroVel.Device.Command;
using alroVel.Device.Contoller;
using alroVel.Device.PedalData;
using alroVel.Device.ValueReader;
using alroVel.Route;
using alroVel.User;
using alroVel.User.Bike;
using alroVel.Properties;
using alroVel.Activity.Statistic;
using alroVel.Device.ANT;
using System.Linq;
using System.Reflection;
using log4net;
using System.Threading;

namespace alroVel.Training.Member
{
    public class dravivioTrainingLocalUser : dravivioTrainingMember, dravivioITrainingLocalUser
    {
        private static readonly log4net.ILog log = dravivioLogger.GetLogger(System.Reflection.MethodBase.GetCurrentMethod());
        /// <summary>
        /// WriteValuesToActivity saves the main activity without synchronising at most this often.
        /// </summary>
        private const int BACKUP_INTERVAL_IN_SEC = 30;
        /// <summary>
        /// Upper limit applied by GetSpeedFromWat.
        /// </summary>
        protected const double MAX_SPEED = 20.0; //20 metrov na sekundu je 72km/h
        protected const double MAX_SPEED_STEP = 1; // 1 m/s


        protected dravivioBike bike;
        protected dravivioUser user;

        /// <summary>
        /// One activity per phase; RunningActivity decides which of them receives values, laps and
        /// pedal data.
        /// </summary>
        protected dravivioActivity warmUpActivity;
        protected dravivioActivity mainActivity;
        protected dravivioActivity coolDownActivity;
        private dravivioActivityManager activityManager;
        protected dravivioDeviceTrainer trainer;
        protected dravivioDeviceIndoorValuesReader reader;

        /// <summary>
        /// Activity duration in seconds at the last distance update, so each tick adds only the
        /// time passed since then.
        /// </summary>
        protected double _lastElapsedTime = 0;
        protected double _elapsedDistance = 0;
        protected double _speed = 0;

        protected dravivioActivityLap currentLap;
        protected dravivioActivityLap previousLap;

        #region properties

        /// <summary>
        /// Order of preference is cool-down, then main, then warm-up. Fields are not cleared when a
        /// phase ends, so the newest phase wins. When a main activity was passed to the
        /// constructor, it is returned even during warm-up.
        /// </summary>
        public dravivioActivity RunningActivity
        {
            get
            {
                if (coolDownActivity != null) return coolDownActivity;
                if (mainActivity != null) return mainActivity;
                if (warmUpActivity != null) return warmUpActivity;
                return null;
            }
        }


        private bool _resistanceControlDisconnected = false;

        /// <summary>
        /// PropertyChanged is raised only on a real change of value.
        /// </summary>
        public bool ResistanceControlDisconnected
        {
            get { return _resistanceControlDisconnected; }
            private set
            {
                if (_resistanceControlDisconnected == value) return;

                _resistanceControlDisconnected = value;
                OnPropertyChanged("ResistanceControlDisconnected");
            }
        }

        public dravivioActivityLap CurrentLap
        {
            get { return currentLap; }
        }

        public dravivioActivityLap PreviousLap
        {
            get { return previousLap; }
        }

        public dravivioBike Bike
        {
            get { return bike; }
        }

        #endregion

        #region events

        protected dravivioWeakEvent<GenericValueAction<dravivioPedalingChange>> _PedalingChanged;
        public event GenericValueAction<dravivioPedalingChange> PedalingChanged
        {
            add { _PedalingChanged += value; }
            remove { _PedalingChanged -= value; }
        }

        protected dravivioWeakEvent<MemberRemoteControlAction> _RemoteControlAction;
        public event MemberRemoteControlAction RemoteControlAction
        {
            add { _RemoteControlAction += value; }
            remove { _RemoteControlAction -= value; }
        }

        protected dravivioWeakEvent<dravivioDevicePedalCheck.PedalAdvanceDataAction> _OnAdvanceDataRecieved;
        public event dravivioDevicePedalCheck.PedalAdvanceDataAction OnAdvanceDataRecieved
        {
            add { _OnAdvanceDataRecieved += value; }
            remove { _OnAdvanceDataRecieved -= value; }
        }

        /// <summary>
        /// One-shot timer that delays setting the disconnected flag after the resistance controller
        /// drops; null when no delay is pending.
        /// </summary>
        public System.Threading.Timer resistanceDisconnectTimer;

        public delegate void MemberRemoteControlAction(dravivioTrainingLocalUser member, RemoteControlActionType action);
        #endregion

        #region Pedaling check

        /// <summary>
        /// Takes timestamped pedaling / not-pedaling samples and returns a change object, or null
        /// when nothing changed.
        /// </summary>
        protected dravivioPedalingChangeChecker pedalingChecker = new dravivioPedalingChangeChecker();

        public bool IsPedaling
        {
            get { return pedalingChecker.IsPedaling; }
        }

        /// <summary>
        /// Any positive power counts as pedaling; subclasses can override the rule.
        /// </summary>
        protected virtual bool CheckIsPedaling(double powerValue)
        {
            return powerValue > 0;
        }

        /// <summary>
        /// Called both for each power reading and on every time tick. On ticks with no valid power
        /// it receives 0, so stopping is detected even when no power arrives.
        /// </summary>
        private void PedalingCheck(double powerValue)
        {
            bool isPedaling = false;
            // double.MinValue counts as not pedaling without asking CheckIsPedaling.
            if (powerValue > double.MinValue)
            {
                isPedaling = CheckIsPedaling(powerValue);
            }

            dravivioPedalingChange pedaling;
            if (isPedaling)
            {
                pedaling = pedalingChecker.CheckPedaling(DateTime.Now);
            }
            else
            {
                // Wall-clock time as for pedalling: the training time stands still while paused.
                pedaling = pedalingChecker.CheckNotPedaling(DateTime.Now);
            }

            // A null result means the state did not change, so no event is raised.
            if (pedaling == null) return;

            CallEvent(_PedalingChanged, pedaling);
        }

        #endregion


        /// <summary>
        /// The supplied manager is used only if it belongs to the same user; otherwise a file-based
        /// manager is created for the user. warmUpActivity is still null here, so mainActivity
        /// starts empty.
        /// </summary>
        public dravivioTrainingLocalUser(dravivioTraining training, dravivioUser user, dravivioBike bike, dravivioActivityManager activityManager)
            : base(training)
        {
            //init activity
            if (activityManager == null || activityManager.User != user)
            {
                this.activityManager = new dravivioActivityFileBasedManager(user);
            }
            else
            {
                this.activityManager = activityManager;
            }

            Init(training, user, bike, warmUpActivity);
        }

        /// <summary>
        /// Continues an existing activity as the main activity; Init pads its streams to a common
        /// length.
        /// </summary>
        public dravivioTrainingLocalUser(dravivioTraining training, dravivioUser user, dravivioBike bike, dravivioActivity activity)
            : base(training)
        {
            Init(training, user, bike, activity);
        }

        /// <summary>
        /// Maps each attribute to the stream currently written for the running activity.
        /// StartTraining clears it at every phase start.
        /// </summary>
        private Dictionary<dravivioAttribute, dravivioActivityTimeseries> atributeValues = new Dictionary<dravivioAttribute, dravivioActivityTimeseries>();
        /// <summary>
        /// MinValue makes the first eligible write save immediately, because the span since then is
        /// far above 30 s.
        /// </summary>
        private DateTime _lastSaveTime = DateTime.MinValue;

        public dravivioActivity Activity
        {
            get { return this.mainActivity; }
        }

        public dravivioUser User
        {
            get { return this.user; }
        }

        public double ElapsedDistance
        {
            get { return _elapsedDistance; }
        }

        public double Speed
        {
            get { return _speed; }
        }

        protected double GetSpeedFromWat(double wat)
        {
            // Power is turned into speed for rider plus bike mass and capped at MAX_SPEED, so very
            // high power still gives at most 20 m/s.
            return Math.Min(MAX_SPEED, dravivioRouteMath.GetSpeedFromWat(wat, user.Weight + bike.Weight, 0));
        }

        protected virtual void training_WarmUpStarted(dravivioTraining training)
        {
            // Resets the shared recording state before the warm-up activity is created, so its
            // streams start at index 0.
            StartTraining();
            warmUpActivity = CreateNewActivityWithStatistic();
            warmUpActivity.ActivityName = "warm-up";
            warmUpActivity.ActivityType = dravivioActivity.dravivioActivityType.warmUp;
            warmUpActivity.SportId = (int)dravivioSport.IndoorBike;
            warmUpActivity.DeviceType = trainer.TrainerType.GetFullName();
            // The start time is set 2 seconds before now.
            warmUpActivity.StartTime = DateTime.Now.Subtract(TimeSpan.FromSeconds(2));
            warmUpActivity.TrainingType = dravivioTrainingType.FreeRide;
        }

        private void training_TrainingPaused(dravivioTraining training)
        {
            DeviceContoroller?.PauseTraining();
        }

        private void training_TrainingResume(dravivioTraining training)
        {
            DeviceContoroller?.ResumeTraining();
        }


        protected virtual void training_WarmUpFinished(dravivioTraining training)
        {
            // The device is told training ended, then the warm-up activity is either kept or
            // deleted according to FinishOrDeleteActivity's power and duration checks.
            DeviceContoroller?.EndTraining();
            this.FinishOrDeleteActivity(warmUpActivity);
        }


        protected dravivioActivity CreateNewActivityWithStatistic()
        {
            // Every phase activity carries a snapshot of the registered devices taken at the
            // moment it is created.
            dravivioActivity activity = this.activityManager.CreateNewActivity();
            activity.ActivityStatistic = this.CreateActivityStatistics();

            return activity;
        }

        /// <summary>
        /// Metoda typy senzorov, ktore boli zaregistrovane. Je dolezite, aby sa nemenili pocas treningu. Tieto data sa uploaduju na server ako statistika aktinvity
        /// </summary>
        /// <returns></returns>
        private dravivioActivity.dravivioStatistic CreateActivityStatistics()
        {
            dravivioActivity.dravivioStatistic stat = new dravivioActivity.dravivioStatistic();
            // Stays null when there is no trainer or no trainer type.
            stat.TrainerType = this.User.DeviceManager.Trainer?.TrainerType?.Id;
            stat.Sensors = new List<dravivioActivity.dravivioActivityStatisticDevice>();

            //pridam vsetky senzory
            foreach (dravivioDevice dev in this.User.DeviceManager.Devices)
            {
                dravivioActivity.dravivioActivityStatisticDevice statDev = new dravivioActivity.dravivioActivityStatisticDevice();
                statDev.Id = dev.DeviceInfo.GetActivityStatisticID();
                statDev.DeviceName = dev.DeviceInfo.Name;
                statDev.IsTrainer = dev.DeviceInfo.IsTrainer;
                statDev.Protocol = dev.DeviceInfo.GetActivityStatisticProtocol();
                // Supported attributes are stored by their integer enum values.
                statDev.Attributes = dev.DeviceInfo.SupportedAttributes.Select(x => (int)x).ToArray();
                stat.Sensors.Add(statDev);
            }

            return stat;
        }

        /// <summary>
        /// Stretches the lap's end to the current elapsed time and distance, then refreshes its
        /// statistic from mainActivity. final is true only when the lap is being closed.
        /// </summary>
        protected virtual void UpdateCurrentLap(bool final)
        {
            this.currentLap.EndTime = training.ElapsedTime;
            this.currentLap.EndDistance = ElapsedDistance;

            this.currentLap.Statistic.Refresh(this.mainActivity, this.currentLap, final);
        }

        /// <summary>
        /// Returns null when the training has not started or the current lap is shorter than 1.
        /// Otherwise it closes the current lap, opens a new one at the current time and distance,
        /// and returns the closed lap, which is null for the first lap.
        /// </summary>
        public virtual dravivioActivityLap CreateLap()
        {
            if (!training.IsStarted)
                return null;

            if (this.currentLap != null)
            {
                if (this.currentLap.Duration < 1)
                    return null;
            }

            var newLap = new dravivioActivityLap();

            if (this.currentLap != null)
            {
                UpdateCurrentLap(true);
            }

            newLap.StartTime = newLap.EndTime = training.ElapsedTime;
            newLap.StartDistance = newLap.EndDistance = this.ElapsedDistance;
            newLap.Statistic = new dravivioActivityStatistic(user);

            // The name counts existing laps: with two laps already present, the new one is "Lap
            // 3".
            newLap.Name = String.Format("Lap {0}", RunningActivity.Laps.Count + 1);

            // previousLap is set first: the lap list's ItemAdded readers take it as the lap just closed.
            this.previousLap = this.currentLap;
            RunningActivity.Laps.Add(newLap);

            var oldLap = this.currentLap;
            this.currentLap = newLap;

            return oldLap;
        }

        /// <summary>
        /// Stores the rider, bike and optional activity. It then subscribes to the training's phase
        /// and pause events, the resistance controller's status, the value reader and the
        /// remote-control devices. The log line needs user.DeviceManager.Trainer to be present.
        /// </summary>
        private void Init(dravivioTraining training, dravivioUser user, dravivioBike bike, dravivioActivity activity)
        {
            this.user = user;
            this.bike = bike;
            this.mainActivity = activity;
            log.Info(String.Format("Local training rider init. User: {0} TrainingType: {1}, TrainerType: {2}", 
                user.UserName, this.Training.TrainingType, user.DeviceManager.Trainer.TrainerType));
            foreach (var aux in user.DeviceManager.Devices)
                log.Info(String.Format("Device included Name: {0}, MainType: {1}, Type: {2}", 
                    aux.Name, aux.MainType, aux.GetType()));

            training.WarmUpStarted += new dravivioTrainingAction(training_WarmUpStarted);
            training.WarmUpFinished += new dravivioTrainingAction(training_WarmUpFinished);
            training.CoolDownStarted += new dravivioTrainingAction(training_CoolDownStarted);
            training.CoolDownFinished += new dravivioTrainingAction(training_CoolDownFinished);
            training.TrainingResume += training_TrainingResume;
            training.TrainingPaused += training_TrainingPaused;

            trainer = user.DeviceManager.Trainer;

            if (trainer.ResistanceContorollerDevice != null)
            {
                // The initial state is set directly, without the 5-second delay used for later
                // changes.
                this.ResistanceControlDisconnected = trainer.ResistanceContorollerDevice.ConnectionStatus
                    != dravivioDeviceConnectionStatus.Connected;
                trainer.ResistanceContorollerDevice.ConnectionStatusChanged += ResistanceContorollerDevice_ConnectionStatusChanged;
            }

            //bude sa to posielat na server
            reader = new dravivioDeviceIndoorValuesReader(user.DeviceManager, trainer);
            // Reader values feed the pedaling check and this member's ValueChanged event.
            reader.ValueChanged += new dravivioAttributeValue.dravivioAttributeValueAction(this.Reader_ValueChanged);

            reader.PedalController.OnAdvanceDataRecieved += PedalController_OnAdvanceDataRecieved;

            // A resumed activity's streams are registered and the shorter ones are padded with NaN
            // up to the longest. All streams then share one per-second index, valuesCount. For
            // example, power with 120 values and heart rate with 100 gives heart rate 20 NaN and
            // sets valuesCount to 120. Dictionary.Add throws if two streams share an attribute.
            if (activity != null)
            {
                foreach (dravivioActivityTimeseries stream in activity.Timeseries)
                {
                    atributeValues.Add(stream.Attribute, stream);
                    valuesCount = Math.Max(valuesCount, stream.Values.Count);
                }
                foreach (dravivioActivityTimeseries stream in activity.Timeseries)
                {
                    while (stream.Values.Count != valuesCount)
                    {
                        stream.AddValue(float.NaN);
                    }
                }
                activity.SportId = (int)dravivioSport.IndoorBike;
                activity.DeviceType = trainer.TrainerType.GetFullName();

            }

            //naregistrujem sa na vsetky davice, ktore mozu odoslat rmeote control
            foreach (dravivioDevice dev in user.DeviceManager.Devices)
            {
                dravivioIDeviceRemoteControl dev_with_rem_control = dev as dravivioIDeviceRemoteControl;
                if (dev_with_rem_control != null)
                {
                    // Init registers the handler once; training_CoolDownStarted registers it again
                    // after removing it first.
                    dev_with_rem_control.onRemoteControlAction += new RemoteControlAction(remControl_onRemoteControlAction);
                }
            }
        }

        /// <summary>
        /// Handles the controller going offline or coming back. A drop that lasts less than 5
        /// seconds never shows in ResistanceControlDisconnected, while a reconnection clears the
        /// flag at once.
        /// </summary>
        private void ResistanceContorollerDevice_ConnectionStatusChanged(dravivioDevice dev)
        {
            // Despite its name, this local is true when the device is not Connected.
            var connected = trainer.ResistanceContorollerDevice.ConnectionStatus
                != dravivioDeviceConnectionStatus.Connected;
            if (connected && !ResistanceControlDisconnected)
            {
                // doing the timer so it does not dissapear instantly and looks like bug.
                if (resistanceDisconnectTimer == null)
                {
                    // With due time 5000 ms and period -1 the timer fires once. The callback
                    // re-reads the status on a thread-pool thread. A drop at 0 s followed by a
                    // return at 3 s never sets the flag; a drop lasting past 5 s sets it at 5 s.
                    resistanceDisconnectTimer = new System.Threading.Timer(x =>
                    {
                        this.ResistanceControlDisconnected = trainer.ResistanceContorollerDevice.ConnectionStatus
                            != dravivioDeviceConnectionStatus.Connected;
                        resistanceDisconnectTimer = null;
                    }, null, 5000, -1);
                }
            }
            // A reconnection cancels any pending timer and updates the flag immediately.
            if (!connected)
            {
                if (resistanceDisconnectTimer != null)
                {
                    resistanceDisconnectTimer.Dispose();
                    resistanceDisconnectTimer = null;
                }
                this.ResistanceControlDisconnected = trainer.ResistanceContorollerDevice.ConnectionStatus
                    != dravivioDeviceConnectionStatus.Connected;
            }
        }

        #region hot calibration
        /// <summary>
        /// Also used by Dispose as the power left on the trainer.
        /// </summary>
        private const int HOTCALIBRATION_DEFAULT_RESUME_POWER = 100;
        
        /// <summary>
        /// Virtual, so subclasses can return a different resume power.
        /// </summary>
        public virtual float GetHotCalibrationResumePower()
        {
            return HOTCALIBRATION_DEFAULT_RESUME_POWER;
        }

        #endregion


        private void Reader_ValueChanged(dravivioAttributeValue val)
        {
            //na zaciatku treningu pocujem spravu, pocket bicka a rychlopi
            if (val.Attribute == dravivioAttribute.Power)
            {
                PedalingCheck(val.Value);
            }

            // Speed coming from the reader is dropped here and in RecordValues; the member
            // publishes its own _speed instead.
            if (val.Attribute != dravivioAttribute.Speed)
            {
                CallEvent(this._ValueChanged, this, val);
            }
        }


        /// <summary>
        /// Ignored once the training is finished. Otherwise it resets the recording state, then
        /// either creates the main activity or re-registers a resumed one's streams. It stamps the
        /// start time and opens the first lap, which CreateLap allows only while training.IsStarted
        /// is true.
        /// </summary>
        protected override void training_TrainingStarted(dravivioTraining training)
        {
            if (training.IsFinished)
                return;

            StartTraining();

            if (this.mainActivity == null)
            {
                this.mainActivity = CreateNewActivityWithStatistic();
            }
            else
            {
                // A resumed activity keeps writing into its own streams from its resume point,
                // which StartTraining has just cleared.
                foreach (dravivioActivityTimeseries stream in this.mainActivity.Timeseries)
                {
                    atributeValues.Add(stream.Attribute, stream);
                    valuesCount = Math.Max(valuesCount, stream.Values.Count);
                }
            }

            this.mainActivity.SportId = (int)dravivioSport.IndoorBike;
            this.mainActivity.DeviceType = trainer.TrainerType.GetFullName();
            this.mainActivity.StartTime = DateTime.Now;
            this.CreateLap();
        }

        private void StartTraining()
        {
            // This reset is shared by every phase start, so each new phase activity starts at
            // sample 0 with zero distance.
            atributeValues.Clear();
            _lastElapsedTime = 0;
            _elapsedDistance = 0;
            this.valuesCount = 0;

            DeviceContoroller?.StartTraining();
        }
        
        protected virtual void training_CoolDownFinished(dravivioTraining training)
        {
            // The device is told training ended, then the cool-down activity goes through the same
            // keep-or-delete checks as the warm-up.
            DeviceContoroller?.EndTraining();
            this.FinishOrDeleteActivity(this.coolDownActivity);
        }

        protected virtual void training_CoolDownStarted(dravivioTraining training)
        {
            StartTraining();
            this.coolDownActivity = CreateNewActivityWithStatistic();
            this.coolDownActivity.ActivityName = "cool-down";
            this.coolDownActivity.ActivityType = dravivioActivity.dravivioActivityType.coolDown;
            this.coolDownActivity.TrainingType = dravivioTrainingType.FreeRide;
            this.coolDownActivity.SportId = (int)dravivioSport.IndoorBike;
            this.coolDownActivity.DeviceType = trainer.TrainerType.GetFullName();
            // Unlike the warm-up, the start time is set 2 seconds after now.
            this.coolDownActivity.StartTime = DateTime.Now.Add(TimeSpan.FromSeconds(2));

            //naregistrujem sa na vsetky davice, ktore mozu odoslat rmeote control
            foreach (dravivioDevice dev in user.DeviceManager.Devices)
            {
                dravivioIDeviceRemoteControl dev_with_rem_control = dev as dravivioIDeviceRemoteControl;
                if (dev_with_rem_control != null)
                {
                    // A device that Init already registered is not registered twice.
                    dev_with_rem_control.onRemoteControlAction -= remControl_onRemoteControlAction;
                    dev_with_rem_control.onRemoteControlAction += new RemoteControlAction(remControl_onRemoteControlAction);
                }
            }
        }

        private void remControl_onRemoteControlAction(dravivioIDeviceRemoteControl remControl, RemoteControlActionType action)
        {
            // Forwards a device's remote-control action with this member as sender.
            CallEvent(_RemoteControlAction, this, action);
        }

        /// <summary>
        /// If both warm-up and cool-down are active, the cool-down text wins because it is written
        /// last.
        /// </summary>
        public virtual void SetUpDeviceResistanceText()
        {
            if (DeviceContoroller == null)
                return;

            if (training.WarmUpActive)
                DeviceContoroller.ResistanceText = training.WarmpUpResistance.ToString();

            if (training.CoolDownActive)
                DeviceContoroller.ResistanceText = training.CoolDownResistance.ToString();
        }

        /// <summary>
        /// Null when there is no trainer, no resistance controller, or the controller does not
        /// implement the training-controller interface.
        /// </summary>
        protected dravivioIDeviceTrainingController DeviceContoroller
        {
            get
            {
                if (trainer == null || trainer.ResistanceContorollerDevice == null) return null;

                return trainer.ResistanceContorollerDevice as dravivioIDeviceTrainingController;
            }
        }

        protected override void training_TrainingFinished(dravivioTraining training)
        {
            DeviceContoroller?.EndTraining();
            
            // Runs only while the main activity is still Recording. After ImportRunningActivity or
            // DeleteRunningActivity its state has changed, so it is not finalised twice.
            if (this.mainActivity.State == dravivioActivityState.Recording)
            {
                this.mainActivity.Distance = (float)ElapsedDistance;
                if (this.currentLap != null)
                {
                    this.UpdateCurrentLap(true);
                }
                this.FinishOrDeleteActivity(this.mainActivity);
            }
        }

        /// <summary>
        /// After a final statistic refresh, the activity is deleted if any of these hold: it is
        /// below the minimum duration, the trainer is a mock, it has no power statistic, or its
        /// maximum power is under 10. A 30-minute ride peaking at 8 W is therefore deleted. A kept
        /// activity is only saved locally when the training was cancelled, and marked for import
        /// otherwise. Returns true when kept.
        /// </summary>
        private bool FinishOrDeleteActivity(dravivioActivity activity)
        {
            activity.DurationPrecise = activity.Duration;

            activity.Statistic.Refresh(activity, true);
            dravivioAttributeStatistic powerS;
            if (activity.IsDurationBellowMin() || trainer.IsMock || !activity.Statistic.AttributesStatistics.TryGetStatisticForAttribute(dravivioAttribute.Power, out powerS) || powerS.Max < 10)
            {
                this.DeleteActivity(activity);
                return false;
            }
            else
            {
                if (training.IsCancelled)
                {
                    activity.Save();
                }
                else
                {
                    this.ImportActivity(activity);
                }
                return true;
            }
        }

        /// <summary>
        /// Vymazanie aktivity, musime tam nastavit stav finished, aby sa to nauploadovalo na server!
        /// </summary>
        /// <param name="activity"></param>
        private void DeleteActivity(dravivioActivity activity)
        {
            activity.State = dravivioActivityState.Finished;
            if (this.activityManager != null) this.activityManager.DeleteActivityLocal(activity);
        }

        /// <summary>
        /// Oznacenie aktivity na import do servera.
        /// </summary>
        /// <param name="activity"></param>
        private void ImportActivity(dravivioActivity activity)
        {
            // The Import state is set before Save and ForceSynchronize.
            activity.State = dravivioActivityState.Import;
            activity.Save();
            activity.ForceSynchronize();
        }

        /// <summary>
        /// Acts only on a running activity still in Recording, then marks it for import.
        /// </summary>
        public void ImportRunningActivity()
        {
            var activity = RunningActivity;
            if (activity != null && activity.State == dravivioActivityState.Recording)
                this.ImportActivity(activity);
        }
        /// <summary>
        /// Acts only on a running activity still in Recording, then deletes it.
        /// </summary>
        public void DeleteRunningActivity()
        {
            var activity = RunningActivity;
            if (activity != null && activity.State == dravivioActivityState.Recording)
                this.DeleteActivity(activity);
        }

        /// <summary>
        /// Stops following the controller's status and leaves the trainer in power control at 100
        /// W. It then cancels a pending disconnect timer and detaches from the reader and the
        /// remote-control devices.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            if (trainer.ResistanceContorollerDevice != null)
            {
                trainer.ResistanceContorollerDevice.ConnectionStatusChanged -= ResistanceContorollerDevice_ConnectionStatusChanged;
                trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.PowerControl);
                trainer.SetPower(HOTCALIBRATION_DEFAULT_RESUME_POWER);
            }

            if (resistanceDisconnectTimer != null)
            {
                resistanceDisconnectTimer.Dispose();
                resistanceDisconnectTimer = null;
            }

            this.UnregisterReader();
        }

        private void UnregisterReader()
        {
            // A new delegate for the same target and method compares equal, so this removes the
            // handler added in Init.
            reader.ValueChanged -= new dravivioAttributeValue.dravivioAttributeValueAction(Reader_ValueChanged);
            reader.PedalController.OnAdvanceDataRecieved -= PedalController_OnAdvanceDataRecieved;

            reader.Dispose();

            var deviceMgr = this.user.DeviceManager;

            if (deviceMgr != null)
            {
                // Removes the remote-control handler from every device that supports it, including
                // those registered at cool-down start.
                foreach (dravivioDevice dev in deviceMgr.Devices)
                {
                    var dev_with_rem_control = dev as dravivioIDeviceRemoteControl;
                    if (dev_with_rem_control != null)
                    {
                        dev_with_rem_control.onRemoteControlAction -= remControl_onRemoteControlAction;
                    }
                }
            }
        }

        /// <summary>
        /// Builds one sample set for the current second. Reader values come first, without speed,
        /// followed by distance (Dest) and this member's speed. Both of those are also raised as
        /// ValueChanged, and the set is kept in lastActivityValues.
        /// </summary>
        protected virtual dravivioAttributeValue[] RecordValues()
        {
            List<dravivioAttributeValue> values = new List<dravivioAttributeValue>();

            //skipnem vsetky speed atributy
            foreach (var val in this.reader.CurrentValues)
            {
                if (val.Attribute == dravivioAttribute.Speed)
                    continue;

                values.Add(val);
            }

            AddAttributeValueNotifyValueChanged(values, dravivioAttribute.Dest, _elapsedDistance);
            AddAttributeValueNotifyValueChanged(values, dravivioAttribute.Speed, _speed);

            lastActivityValues = values.ToArray();
            
            return lastActivityValues;
        }

        private void AddAttributeValueNotifyValueChanged(List<dravivioAttributeValue> values, dravivioAttribute attribute, double value)
        {
            var speedVal = new dravivioAttributeValue(attribute, value);
            values.Add(speedVal);
            CallEvent(this._ValueChanged, this, speedVal);
        }

        /// <summary>
        /// Number of per-second samples written to every stream of the running activity; all
        /// streams are kept at this length.
        /// </summary>
        protected int valuesCount = 0;

        /// <summary>
        /// Catches up to the whole seconds of ElapsedAnyTime by writing the same sample set once
        /// for each missing second. With valuesCount 10 and elapsed 12.7, two identical rows are
        /// written and valuesCount becomes 12.
        /// </summary>
        protected virtual void WriteValuesToActivity(dravivioAttributeValue[] values)
        {
            if (RunningActivity == null)
                return;

            int intValue = (int)this.training.ElapsedAnyTime;
            while (valuesCount < intValue)
            {
                //vsetko co citam, idem ukladat rovno do aktivity
                foreach (var val in values)
                {
                    dravivioActivityTimeseries stream = null;

                    //ak stream neexistuje vytvorim :)
                    if (!atributeValues.ContainsKey(val.Attribute))
                    {
                        stream = new dravivioActivityTimeseries(val.Attribute);
                        // A stream created late is filled with NaN for the seconds before it
                        // existed, so its indexes line up with the others.
                        for (int i = 0; i < valuesCount; i++)
                        {
                            stream.AddValue(float.NaN);
                        }
                        atributeValues.Add(val.Attribute, stream);
                        this.RunningActivity.Timeseries.Add(stream);
                    }
                    else
                    {
                        stream = atributeValues[val.Attribute];
                    }

                    if (val as dravivioDeviceAttributeValue == null)
                        stream.AddValue((float)val.Value);
                    else
                    {
                        if (((dravivioDeviceAttributeValue)val).IsValid) //ak je valid pridame hodnotu, inak sme dali float.nan
                            stream.AddValue((float)val.Value);
                        else
                            stream.AddValue(float.NaN);
                    }
                }

                valuesCount++;
            }

            // Statistics and the current lap are refreshed even when no new row was written.
            this.RunningActivity.Statistic.Refresh(this.RunningActivity, false);

            if (this.currentLap != null)
            {
                this.UpdateCurrentLap(false);
            }

            //refreshneme statistiku, inak po skonceni releru sa nestihne spocitat statistika

            if (this.mainActivity != null && this.training.IsStarted && !this.mainActivity.IsDurationBellowMin())
            {
                var lastTimeSpan = DateTime.Now.Subtract(_lastSaveTime);
                // A negative span, such as after the clock moves back, also triggers a save.
                if (lastTimeSpan.TotalSeconds < 0 || lastTimeSpan.TotalSeconds > BACKUP_INTERVAL_IN_SEC)
                {
                    this.mainActivity.Distance = (float)this.ElapsedDistance;
                    mainActivity.SaveWithoutSynchronization();
                    _lastSaveTime = DateTime.Now;
                }
            }
        }

        /// <summary>
        /// Pedal packets are kept only during warm-up, cool-down or the started training.
        /// </summary>
        private void WriteAdvancedPedalDataToActivity(bool isLeft, dravivioPedalDataPacket packet)
        {
            if (RunningActivity == null)
                return;

            if (!training.WarmUpActive && !training.CoolDownActive && !this.training.IsStarted)
                return;

            double elapsedTime = training.ElapsedAnyTime;
            var blePacket = packet.BlePacket;
            // Elapsed seconds become milliseconds; 12.345 s is stamped as 12345.
            blePacket.SetElapsedTime((uint)(elapsedTime * 1000));
            if (blePacket.ElapsedTimeValid) //klasicky sa stava ze sem dojde packet skor ako prida spravna hodnota do pedalsensor obj
                this.RunningActivity.PedalData.Add(isLeft, blePacket);

        }

        /// <summary>
        /// The packet is stored first, then forwarded to this member's subscribers.
        /// </summary>
        private void PedalController_OnAdvanceDataRecieved(dravivioDevice device, bool isLeft, dravivioPedalDataPacket packet)
        {
            WriteAdvancedPedalDataToActivity(isLeft, packet);

            CallEvent(this._OnAdvanceDataRecieved, device, isLeft, packet);
        }

        /// <summary>
        /// During warm-up (unless hot calibration is running) and during cool-down, the trainer is
        /// set to power control at the phase resistance. The cast truncates, so 120.9 becomes 120.
        /// In those phases distance is integrated from power, and the display speed is sent when
        /// the controller supports it.
        /// </summary>
        protected virtual void TrainingChanged()
        {
            if (training.WarmUpActive && !training.HotCalibrationInProgress)
            {
                trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.PowerControl);
                trainer.SetPower((int)training.WarmpUpResistance);
            }

            if (training.CoolDownActive)
            {
                trainer.SetSelectedResistanceMode(dravivioDeviceTrainerControlMode.PowerControl);
                trainer.SetPower((int)training.CoolDownResistance);
            }

            if (training.CoolDownActive || training.WarmUpActive)
            {

                //warm-up sa meria v cas. Cize predpoklada, ze warm-up ma nejaky default power. Pri zapiati?

                if (!training.HotCalibrationInProgress)
                {
                    dravivioDeviceAttributeValue powerValue = this.reader.GetCurrectValueByAttribute(dravivioAttribute.Power);
                    if (powerValue != null && powerValue.IsValid)
                    {
                        double speed = GetSpeedFromWat(powerValue.Value);
                        // Distance grows by the elapsed interval times the speed derived from
                        // power. At 8 m/s over 1 s that adds 8 m.
                        _elapsedDistance += (this.RunningActivity.Duration.TotalSeconds - _lastElapsedTime) * speed;
                    }

                    this.RunningActivity.Distance = (float)_elapsedDistance;
                    // The time mark moves on even without valid power, so time with no power adds
                    // no distance.
                    _lastElapsedTime = this.RunningActivity.Duration.TotalSeconds;
                }

            }

            if (user.DeviceManager.Trainer.ResistanceContorollerDevice != null && user.DeviceManager.Trainer.ResistanceContorollerDevice.SupportCommandType(dravivioDeviceCommandType.SetDislaySpeed))
            {
                dravivioDeviceCommand<float> comm_set_display_speed = new dravivioDeviceCommand<float>(dravivioDeviceCommandType.SetDislaySpeed, (float)this._speed);
                comm_set_display_speed.StartOnDevice(user.DeviceManager.Trainer.ResistanceContorollerDevice);
            }
        }

        /// <summary>
        /// On every tick it applies phase resistance and distance, updates the resistance text and
        /// checks pedaling. It records values only when a new whole second has passed.
        /// </summary>
        protected override void training_TrainingTimeChanged(dravivioTraining training)
        {
            //treba zapisat vsetky hodnoty z readera do hodnot a kazdych X sekund zapisat do tabulky activityData
            int intValue = (int)training.ElapsedAnyTime;

            TrainingChanged();
            SetUpDeviceResistanceText();

            double powerValue = 0;
            var power = this.reader.GetCurrectValueByAttribute(dravivioAttribute.Power);
            if (power != null && power.IsValid)
            {
                powerValue = power.Value;

            }
            PedalingCheck(powerValue);

            // With valuesCount 12, an elapsed time of 12.4 returns here; 13.0 records.
            if (valuesCount >= intValue)
                return;

            var values = RecordValues();
            WriteValuesToActivity(values);
        }

        /// <summary>
        /// Ziskanie aktualnej zony z daneho attribute value
        /// </summary>
        /// <param name="attrValue"></param>
        /// <returns></returns>
        public dravivioUserZone GetCurrentZone(dravivioAttributeValue attrValue)
        {
            // Heart rate and power use the user's zone settings; any other attribute finds no
            // zones and yields null.
            dravivioUserZonesSettings zoneSet = null;
            switch (attrValue.Attribute)
            {
                case dravivioAttribute.HeartRate:
                    zoneSet = user.GetHeartRateZones();
                    break;
                case dravivioAttribute.Power:
                    zoneSet = user.GetPowerZones();
                    break;
            }

            return GetCurrentZone(attrValue.GetValidValue(), zoneSet);
        }

        /// <summary>
        /// Returns null for missing or empty zones or an invalid value.
        /// </summary>
        private dravivioUserZone GetCurrentZone(double value, dravivioUserZonesSettings zoneSet)
        {
            if (zoneSet == null || zoneSet.Zones.Count <= 0)
                return null;

            if (!dravivioAttributeValue.IsValidValue(value))
                return null;

            // Returns the first zone whose threshold is above the value, so thresholds act as
            // exclusive upper bounds. With thresholds 100, 150 and 200, a value of 120 gives the
            // 150 zone, 150 gives the 200 zone, and 250 falls through to the last zone.
            for (int z = 0; z < zoneSet.Zones.Count; z++)
            {
                if (zoneSet.Zones[z].ThresholdValue > value)
                {
                    return zoneSet.Zones[z];
                }
            }

            return zoneSet.Zones[zoneSet.Zones.Count - 1];
        }
    }
}
