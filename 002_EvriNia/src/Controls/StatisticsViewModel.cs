/*
 * Holds the Caliburn.Micro view models behind a statistics view. Zone entries pair a zone
 * description with a live value, and lap entries carry a lap's number, duration and averages. A
 * finished-lap variant adds a visibility flag with a ten-second auto-hide. StatisticsViewModel
 * gathers the power and heart-rate zone arrays and an observable lap list, keeps NoLaps in step as
 * laps change, and on Close hides itself and raises OnClosed. Setters notify only when the value
 * differs, except StatisticsViewModel.IsVisible, which notifies on every set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using alroVel.User;

namespace EvriNia.Controls
{
    public class ZoneData : PropertyChangedBase
    {
        private readonly ZoneInfo _info;
        private float _value;

        public ZoneInfo Info
        {
            get { return _info; }
        }

        public float Value
        {
            get { return _value; }
            set
            {
                // Exact float comparison: any differing value, however small, raises a
                // notification.
                if (_value != value)
                {
                    _value = value;
                    NotifyOfPropertyChange(() => Value);
                }
            }
        }

        public ZoneData(ZoneInfo info)
        {
            _info = info;
        }

        public static ZoneData Create(dravivioUserZone zone)
        {
            // Factory that wraps a user zone in a ZoneInfo; Value starts at 0.
            return new ZoneData(new ZoneInfo(zone));
        }
    }

    public class LapViewModel : PropertyChangedBase
    {
        private int _number;
        private TimeSpan _duration;
        private double _avgPower;
        private double _avgHeartRate;
        private double _avgCadence;

        public int Number
        {
            get { return _number; }
            set
            {
                if (_number != value)
                {
                    _number = value;
                    NotifyOfPropertyChange(() => Number);
                }
            }
        }

        public TimeSpan Duration
        {
            get { return _duration; }
            set
            {
                if (_duration != value)
                {
                    _duration = value;
                    NotifyOfPropertyChange(() => Duration);
                }
            }
        }

        public double AvgPower
        {
            get { return _avgPower; }
            set
            {
                if (_avgPower != value)
                {
                    _avgPower = value;
                    NotifyOfPropertyChange(() => AvgPower);
                }
            }
        }

        public double AvgHeartRate
        {
            get { return _avgHeartRate; }
            set
            {
                if (_avgHeartRate != value)
                {
                    _avgHeartRate = value;
                    NotifyOfPropertyChange(() => AvgHeartRate);
                }
            }
        }

        public double AvgCadence
        {
            get { return _avgCadence; }
            set
            {
                if (_avgCadence != value)
                {
                    _avgCadence = value;
                    NotifyOfPropertyChange(() => AvgCadence);
                }
            }
        }
    }

    public class LapFinishedViewModel : LapViewModel
    {
        /// <summary>
        /// DispatcherTimer ticks on the dispatcher of the thread that built this object, so the
        /// auto-hide runs there.
        /// </summary>
        private readonly DispatcherTimer _timer;
        private bool _isVisible;

        public bool IsVisible
        {
            get { return _isVisible; }
            private set
            {
                if (_isVisible != value)
                {
                    _isVisible = value;
                    NotifyOfPropertyChange(() => IsVisible);
                }
            }
        }

        public LapFinishedViewModel()
        {
            _timer = new DispatcherTimer();
            _timer.Interval = TimeSpan.FromSeconds(10);
            _timer.Tick += timer_Tick;
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            Hide();
        }

        public void Show()
        {
            // Stopping the timer first makes Show lasting, cancelling any pending auto-hide from
            // ShowTemporarily.
            _timer.Stop();
            IsVisible = true;
        }

        public void ShowTemporarily()
        {
            Show();
            // Because Show has just stopped the timer, each call counts ten seconds afresh before
            // Hide.
            _timer.Start();
        }

        public void Hide()
        {
            _timer.Stop();
            IsVisible = false;
        }

        /// <summary>
        /// Stops only the timer; visibility stays as it was.
        /// </summary>
        public void Unloaded()
        {
            _timer.Stop();
        }
    }

    public class StatisticsViewModel : PropertyChangedBase
    {
        public delegate void Closed();

        private bool _isVisible;
        private ZoneData[] _powerZones;
        private ZoneData[] _heartRateZones;
        private ObservableCollection<LapViewModel> _laps;

        public ZoneData[] PowerZones
        {
            get { return _powerZones; }
        }

        public ZoneData[] HeartRateZones
        {
            get { return _heartRateZones; }
        }

        public ObservableCollection<LapViewModel> Laps
        {
            get { return _laps; }
        }

        public bool NoLaps
        {
            get { return _laps.Count == 0; }
        }

        public bool IsVisible
        {
            get { return _isVisible; }

            set
            {
                _isVisible = value;
                NotifyOfPropertyChange(() => IsVisible);
            }
        }

        public event Closed OnClosed;

        public StatisticsViewModel(ZoneData[] powerZones, ZoneData[] heartRateZones, IEnumerable<LapViewModel> laps = null)
        {
            if (powerZones == null)
                throw new ArgumentNullException("powerZones");

            if (heartRateZones == null)
                throw new ArgumentNullException("heartRateZones");

            _powerZones = powerZones;
            _heartRateZones = heartRateZones;
            // Laps are copied into a new collection owned by this object; a null sequence yields
            // an empty list, so NoLaps starts true.
            _laps = new ObservableCollection<LapViewModel>(laps ?? Enumerable.Empty<LapViewModel>());
            _laps.CollectionChanged += laps_CollectionChanged;

            IsVisible = false;
        }

        void laps_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                // Only these actions can change Count, so only they re-raise NoLaps; Move and
                // Replace leave the count unchanged.
                case NotifyCollectionChangedAction.Reset:
                    NotifyOfPropertyChange<bool>(() => NoLaps);
                    break;
                case NotifyCollectionChangedAction.Move:
                case NotifyCollectionChangedAction.Replace:
                    break;
                default:
                    // Reached only for an action value outside the five defined ones.
                    throw new NotImplementedException(e.Action.ToString());
            }
        }

        public void Close()
        {
            IsVisible = false;
            // OnClosed is invoked without a null check, so a handler must be attached before Close
            // is called.
            OnClosed();
        }        
    }   
}
