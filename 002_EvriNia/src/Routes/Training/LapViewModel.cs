/*
 * Shows a short summary of the lap just recorded: number, duration, average power, heart rate and
 * speed. Filling the summary starts a 10-second timer, and its tick publishes HideLapView once.
 * Messages arrive only between Subscribe and Unsubscribe, and Unsubscribe also stops a pending
 * timer. Unlike GraphDetailViewModel, every setter notifies even when the value is unchanged.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.User;
using System;
using System.Windows.Threading;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.Training
{
    public class LapViewModel : ViewAware, IHandle<SetLapViewMessage>
    {
        #region Properties

        private TimeSpan _lapTime;

        public TimeSpan LapTime
        {
            get { return _lapTime; }
            set
            {
                _lapTime = value;
                NotifyOfPropertyChange("LapTime");
            }
        }

        private float _avgPower;

        public float AveragePower
        {
            get { return _avgPower; }
            set
            {
                _avgPower = value;
                NotifyOfPropertyChange("AveragePower");
            }
        }

        private float _avgHeartRate;

        public float AverageHeartRate
        {
            get { return _avgHeartRate; }
            set
            {
                _avgHeartRate = value;
                NotifyOfPropertyChange("AverageHeartRate");
            }
        }

        private float _avgSpeed;

        public float AverageSpeed
        {
            get { return _avgSpeed; }
            set
            {
                _avgSpeed = value;
                NotifyOfPropertyChange("AverageSpeed");
            }
        }

        private int _lapCount;
        public int LapCount
        {
            get { return _lapCount; }
            set
            {
                _lapCount = value;
                // LapCreated is derived from LapCount, so it must be notified too or its bound
                // text would stay stale.
                NotifyOfPropertyChange(() => LapCount);
                NotifyOfPropertyChange(() => LapCreated);
            }
        }

        /// <summary>
        /// Inserts the lap number into the localized resource text.
        /// </summary>
        public string LapCreated { get { return string.Format(Resources.txtLapCreated, LapCount); } }

        public dravivioUser User { get; private set; }

        #endregion

        #region Membres

        private readonly DispatcherTimer timer;
        private readonly IEventAggregator messenger;

        #endregion

        public LapViewModel()
        {
            messenger = IoC.Get<IEventAggregator>();
            // The logged-in user is captured once at construction and not refreshed later.
            User = IoC.Get<dravivioApplicationBackend>().LoggedUser;

            timer = new DispatcherTimer();
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = new TimeSpan(0, 0, 10);
        }

        #region Methodes

        public void Subscribe()
        {
            messenger.Subscribe(this);
        }

        public void Unsubscribe()
        {
            timer.Stop();
            messenger.Unsubscribe(this);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            // Stopped before publishing, so each lap shows the summary once and the hide message
            // isn't repeated every 10 seconds.
            timer.Stop();
            messenger.PublishOnUIThread(TrainingMessage.HideLapView);
        }

        #endregion

        #region IHandle

        public void Handle(SetLapViewMessage message)
        {
            LapCount = message.LapNumber;
            // Lap duration is in seconds.
            LapTime = TimeSpan.FromSeconds(message.Lap.Duration);
            AveragePower = message.Lap.Statistic.AttributesStatistics.GetStatisticForAttribute(dravivioAttribute.Power).Average;
            AverageHeartRate = message.Lap.Statistic.AttributesStatistics.GetStatisticForAttribute(dravivioAttribute.HeartRate).Average;
            // Scaled by 3.6, the factor that turns metres per second into kilometres per hour.
            AverageSpeed = message.Lap.Statistic.AttributesStatistics.GetStatisticForAttribute(dravivioAttribute.Speed).Average * 3.6f;
            // Started only after all values are set, so the view is hidden 10 seconds after a
            // complete update.
            timer.Start();
        }
        #endregion
    }
}
