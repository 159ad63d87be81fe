/*
 * Drives a warm-up and cool-down dialog from messenger traffic. Subscribe must run first: it
 * registers the handlers and reads the view's mode, which decides which start and update messages
 * are taken. Start and update messages fill in power, heart rate, elapsed time and race mode, and
 * the user's Start or Finish publishes a finished message carrying that race mode. In net-race
 * warm-up, Subscribe requests a race start, and the response starts a one-second timer that tracks
 * the time to the start and raises StartCountDown near it.
 */
using System;
using System.Windows.Threading;
using Caliburn.Micro;
using EvriNia.OnlineRaces;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.Training
{
    public class WarmUpViewModel : BaseDialogViewModel, 
                                   IHandle<UpdateWarmUpTimeMessage>, 
                                   IHandle<StartWarmUpMessage>, 
                                   IHandle<UpdateCoolDownTimeMessage>,
                                   IHandle<UpdateResistanceMessage>, 
                                   IHandle<StartCoolDownMessage>,
                                   IHandle<OnlineRaceStartResponseMessage> 
    {
        private bool _raceMode;
        private bool _inProgress;
        private bool _finished;
        private bool _startCountDown;
        private int _targetPower;
        private TimeSpan _elapsedTime;
        /// <summary>
        /// Start time taken from the online race response, used by each timer tick.
        /// </summary>
        private DateTime _netRaceLocalStartTime;
        private TimeSpan _timeToStart;
        private WarmUpViewMode _viewMode;
        private bool _powerControl;
        private int _realPower;
        private int _heartRate;
        /// <summary>
        /// Created on each race start response and stopped in Unsubscribe.
        /// </summary>
        private DispatcherTimer startTimer;

        public int RealPower
        {
            get { return _realPower; }
            set
            {
                _realPower = value;
                NotifyOfPropertyChange("RealPower");
            }
        }

        public int HeartRate
        {
            get { return _heartRate; }
            set
            {
                _heartRate = value;
                NotifyOfPropertyChange("HeartRate");
            }
        }

        public bool PowerControl
        {
            get { return _powerControl; }
            set
            {
                _powerControl = value;
                NotifyOfPropertyChange("PowerControl");
            }
        }

        public bool InProgress
        {
            get { return _inProgress; }
            set
            {
                _inProgress = value;
                NotifyOfPropertyChange("InProgress");
            }
        }

        public bool Finished
        {
            get { return _finished; }
            set
            {
                _finished = value;
                NotifyOfPropertyChange("Finished");
            }
        }

        public bool StartCountDown
        {
            get { return _startCountDown; }
            set
            {
                _startCountDown = value;
                NotifyOfPropertyChange("StartCountDown");
            }
        }

        public int TargetPower
        {
            get { return _targetPower; }
            set
            {
                _targetPower = value;
                NotifyOfPropertyChange("TargetPower");
            }
        }

        /// <summary>
        /// ElapsedSeconds and ElapsedTime share _elapsedTime, so each setter raises change for
        /// both.
        /// </summary>
        public double ElapsedSeconds
        {
            get { return _elapsedTime.TotalSeconds; }
            set
            {
                _elapsedTime = TimeSpan.FromSeconds(value);
                NotifyOfPropertyChange("ElapsedTime");
                NotifyOfPropertyChange("ElapsedSeconds");
            }
        }

        public TimeSpan ElapsedTime
        {
            get { return _elapsedTime; }
            set
            {
                _elapsedTime = value;
                NotifyOfPropertyChange("ElapsedTime");
                NotifyOfPropertyChange("ElapsedSeconds");
            }
        }

        public TimeSpan TimeToStart
        {
            get { return _timeToStart; }
            set
            {
                _timeToStart = value;
                NotifyOfPropertyChange("TimeToStart");
            }
        }

        /// <summary>
        /// Only one of these three flags is true at a time, since each compares the same _viewMode.
        /// </summary>
        public bool WarmUp { get { return _viewMode == WarmUpViewMode.WarmUp; } }
        public bool NetRaceWarmUp { get { return _viewMode == WarmUpViewMode.NetRaceWarmUp; } }
        public bool CoolDown { get { return _viewMode == WarmUpViewMode.CoolDown; } }

        /// <summary>
        /// Defaults that hold until a start message supplies resistance and power control.
        /// </summary>
        public WarmUpViewModel()
        {
            TargetPower = 100;
            PowerControl = true;
        }

        public void IncreaseTargetPower()
        {
            // Adjustments are ignored until a start or update message has set InProgress.
            if (InProgress)
            {
                // TargetPower itself changes only when the published UpdateResistanceMessage
                // reaches Handle below.
                messenger.PublishOnUIThread(new UpdateResistanceMessage(TargetPower + 5f));
            }
        }

        public void DecreaseTargetPower()
        {
            if (InProgress)
            {
                // Clamped at zero: with TargetPower 3 the message carries 0; with 100 the compound
                // assignment lowers TargetPower to 95 here and 95 is published.
                messenger.PublishOnUIThread(new UpdateResistanceMessage(TargetPower - 5 <= 0 ? 0 : TargetPower -= 5));
            }
        }

        /// <summary>
        /// Ends the warm-up; the race mode passed on is the one last stored from a start message,
        /// false if none came.
        /// </summary>
        public void Start()
        {
            InProgress = false;
            Finished = true;
            messenger.PublishOnUIThread(new WarmUpFinishedMessage(_raceMode));
        }

        public void Finish()
        {
            InProgress = false;
            Finished = true;
            messenger.PublishOnUIThread(new CoolDownFinishedMessage(_raceMode));
        }

        public void Subscribe( WarmUpView view)
        {
            messenger.Subscribe(this);
            // The view mode must be set before the flags are raised and before any handler runs,
            // since the handlers filter on it.
            _viewMode = view.ViewMode;
            NotifyOfPropertyChange("WarmUp");
            NotifyOfPropertyChange("NetRaceWarmUp");
            NotifyOfPropertyChange("CoolDown");

            // Only a net-race warm-up asks for a race start; its response arrives in the
            // OnlineRaceStartResponseMessage handler.
            if (NetRaceWarmUp)
            {
                messenger.PublishOnUIThread(new OnlineRaceStartRequestMessage());
            }
        }

        public void Unsubscribe()
        {
            // The timer exists only after a race start response, so it may still be null here.
            if (startTimer != null)
            {
                startTimer.Stop();
            }

            messenger.Unsubscribe(this);
        }

        public void Handle(UpdateWarmUpTimeMessage message)
        {
            // Warm-up messages are dropped only in cool-down mode, so net-race warm-up takes them
            // as well as plain warm-up.
            if( _viewMode == WarmUpViewMode.CoolDown)
            {
                return;
            }

            ElapsedTime = TimeSpan.FromSeconds(message.ElapsedTime);
            // Casting truncates the reading, e.g. 152.9 becomes 152.
            RealPower = (int)message.RealPower;
            HeartRate = (int)message.HeartRate;
            InProgress = true;
        }

        public void Handle(StartWarmUpMessage message)
        {
            if( _viewMode == WarmUpViewMode.CoolDown)
            {
                return;
            }

            _raceMode = message.RaceMode;
            TargetPower = (int)message.Resistance;
            PowerControl = message.PowerControl;
            InProgress = true;
        }

        #region Cool Down
        public void Handle(UpdateCoolDownTimeMessage message)
        {
            // Cool-down messages are dropped only in plain warm-up mode, so net-race warm-up also
            // takes them.
            if( _viewMode == WarmUpViewMode.WarmUp )
            {
                return;
            }

            ElapsedTime = TimeSpan.FromSeconds(message.ElapsedTime);
            RealPower = (int)message.RealPower;
            HeartRate = (int)message.HeartRate;
            InProgress = true;
        }

        public void Handle(StartCoolDownMessage message)
        {
            if (_viewMode == WarmUpViewMode.WarmUp)
            {
                return;
            }

            _raceMode = message.RaceMode;
            PowerControl = message.PowerControl;
            TargetPower = (int)message.Resistance;
            InProgress = true;
        }

        /// <summary>
        /// Applies in every view mode; the cast truncates, so a resistance of 102.7 shows as 102.
        /// </summary>
        public void Handle(UpdateResistanceMessage message)
        {
            TargetPower = (int)message.Resistance;
        }
        #endregion

        #region Online Race
        public void Handle(OnlineRaceStartResponseMessage message)
        {
            _netRaceLocalStartTime = message.StartTime;
            startTimer = new DispatcherTimer();
            startTimer.Tick += startTimer_Tick;
            // One-second interval, so the countdown updates once a second on the dispatcher
            // thread.
            startTimer.Interval = new TimeSpan(0, 0, 1);
            startTimer.Start();
        }

        private void startTimer_Tick(object sender, EventArgs e)
        {
            // Now minus the start time is negative before the race starts, e.g. ten seconds before
            // the start it is -10 seconds.
            TimeToStart = DateTime.Now.Subtract(_netRaceLocalStartTime);

            // Both sides of the start count: -10 and +10 seconds give 10, below 11, so the
            // countdown flag is set; -11 seconds does not set it.
            if (Math.Abs(TimeToStart.TotalSeconds) < 11)
            {
                StartCountDown = true;
            }
        }
        #endregion
    }
}
