/*
 * Shows live statistics for one local rider during a training: the share of time spent in each
 * heart-rate and power zone, and a list of laps. The constructor subscribes to the event
 * aggregator and to the training's time-changed event. Each tick recomputes both zone lists from
 * the activity's statistic, and rebuilds the laps only when their count changes. Unsubscribe
 * detaches both. dravivioZoneValue and dravivioLapValue are the display rows built from that data.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Activity;
using alroVel.Training;
using alroVel.Training.Member;
using alroVel.Training.Profile;
using alroVel.User;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EvriNia.Routes.Messages;

namespace EvriNia.Routes.Training
{
    public class StatisticsDetailViewModel : ViewAware
    {
        private readonly ProfileTrainingViewModel owner;
        private readonly IEventAggregator messenger;

        private readonly dravivioUserZonesList hrZones;
        private readonly dravivioUserZonesList pwrZones;

        private readonly dravivioTrainingProfileLocalUser localUser;

        public bool ShowNoLaps
        {
            // True while _laps is empty; its change is announced only after the laps are rebuilt.
            get { return _laps.Count() == 0; }
        }

        private List<dravivioZoneValue> _hrZones = new List<dravivioZoneValue>();
        /// <summary>
        /// Each read returns a new collection copied from _hrZones, and a set copies the incoming
        /// items back into a list, so bound views see a snapshot that changes only through the
        /// setter; PowerZones works the same way.
        /// </summary>
        public ObservableCollection<dravivioZoneValue> HeartRateZones
        {
            get { return new ObservableCollection<dravivioZoneValue>(_hrZones); }
            set
            {
                _hrZones = value.ToList();
                NotifyOfPropertyChange(() => HeartRateZones);
            }
        }

        private List<dravivioZoneValue> _pwrZones = new List<dravivioZoneValue>();
        public ObservableCollection<dravivioZoneValue> PowerZones
        {
            get { return new ObservableCollection<dravivioZoneValue>(_pwrZones); }
            set
            {
                _pwrZones = value.ToList();
                NotifyOfPropertyChange(() => PowerZones);
            }
        }

        private List<dravivioLapValue> _laps = new List<dravivioLapValue>();
        public ObservableCollection<dravivioLapValue> Laps
        {
            get { return new ObservableCollection<dravivioLapValue>(_laps); }
        }

        public dravivioUser User { get; private set; }

        public StatisticsDetailViewModel(dravivioTrainingProfileLocalUser localUser, ProfileTrainingViewModel owner)
        {
            this.owner = owner;

            this.localUser = localUser;

            messenger = IoC.Get<IEventAggregator>();
            messenger.Subscribe(this);

            localUser.Training.TrainingTimeChanged += Training_TrainingTimeChanged;

            User = localUser.User;

            // Zone definitions are read once here; the time handler indexes them by position to
            // get each zone's id and colour.
            hrZones = User.GetHeartRateZones().Zones;
            pwrZones = User.GetPowerZones().Zones;
        }

        private void Training_TrainingTimeChanged(dravivioTraining training)
        {
            // The time runs in the warm-up too, before the ride's activity exists.
            if (localUser.Activity == null)
                return;
            var hrZoneValues = new List<dravivioZoneValue>();
            var pwrZoneValues = new List<dravivioZoneValue>();

            // Denominator for every zone share: a zone time of 120 with 600 elapsed gives 0.2.
            // With zero elapsed time the float division yields Infinity or NaN instead of
            // throwing.
            var trainingLen = (float)training.ElapsedTime;

            // Each loop length comes from its own statistic, so each zone list must have at least
            // that many entries or indexing throws.
            for (var i = 0; i < localUser.Activity.Statistic.HeartRateZonesStatistic.TimeInZones.Length; i++)
            {
                hrZoneValues.Add(new dravivioZoneValue(hrZones[i].Id, localUser.Activity.Statistic.HeartRateZonesStatistic.TimeInZones[i] / trainingLen, new SolidColorBrush(hrZones[i].Color)));
            }
            for (var i = 0; i < localUser.Activity.Statistic.PowerZonesStatistic.TimeInZones.Length; i++)
            {
                pwrZoneValues.Add(new dravivioZoneValue(pwrZones[i].Id, localUser.Activity.Statistic.PowerZonesStatistic.TimeInZones[i] / trainingLen, new SolidColorBrush(pwrZones[i].Color)));
            }

            HeartRateZones = new ObservableCollection<dravivioZoneValue>(hrZoneValues);
            PowerZones = new ObservableCollection<dravivioZoneValue>(pwrZoneValues);

            // The activity's last lap entry is never listed, so the stored list is current when it
            // holds exactly one fewer: with 3 activity laps and 2 stored, nothing is rebuilt. With
            // no activity laps the test fails every tick, and the list is just cleared again.
            if (_laps.Count() + 1 == localUser.Activity.Laps.ToArray().Length)
                return;
            _laps.Clear();
            for (var i = 0; i < localUser.Activity.Laps.ToArray().Length - 1; i++)
            {
                _laps.Add(new dravivioLapValue(i + 1, localUser.Activity.Laps[i]));
            }

            NotifyOfPropertyChange(() => Laps);
            NotifyOfPropertyChange(() => ShowNoLaps);
        }

        public void Unsubscribe()
        {
            messenger.Unsubscribe(this);

            // Without this line the training keeps a reference to this instance and calls its
            // handler on every tick.
            localUser.Training.TrainingTimeChanged -= Training_TrainingTimeChanged;
        }

        public void Hide()
        {
            var message = TrainingMessage.CloseTrainingDetail;
            // The message carries the owning profile view model as its Sender and is published on
            // the UI thread.
            message.Sender = owner;
            messenger.PublishOnUIThread(message);
        }
    }

    public class dravivioZoneValue
    {
        public string Name { get; private set; }

        public float Value { get; private set; }

        public SolidColorBrush Background { get; private set; }

        public dravivioZoneValue(int id, float value, SolidColorBrush background)
        {
            // For example, id 3 gives the name "Z3".
            Name = String.Format("Z{0}", id);
            Value = value;
            // Made on the timer thread: frozen, so the UI thread may draw it.
            background.Freeze();
            // White zone colours are replaced by the VTGrayBrush application resource;
            // FindResource throws if that key is missing.
            Background = (background.Color == Colors.White) ? (SolidColorBrush)Application.Current.FindResource("VTGrayBrush") : background;
        }
    }

    public class dravivioLapValue
    {
        public string Index { get; private set; }

        public TimeSpan Duration { get; private set; }

        public float AverageSpeed { get; private set; }

        public float Distance { get; private set; }

        public dravivioLapValue(int index, dravivioActivityLap lap)
        {
            // For the second lap Index reads "#2 - " followed by the lap name. Duration is taken
            // as seconds, so 90 gives 1:30. Distance is divided by 1000, so 2500 becomes 2.5. An
            // average speed of 5 becomes 18 after the 3.6 factor.
            Index = String.Format("#{0} - {1}", index, lap.Name);
            Duration = TimeSpan.FromSeconds(lap.Duration);
            Distance = (float)lap.Distance / 1000.0f;
            AverageSpeed = lap.Statistic.AttributesStatistics.GetStatisticForAttribute(dravivioAttribute.Speed).Average * 3.6f; //from m/s to km/h
        }
    }
}
