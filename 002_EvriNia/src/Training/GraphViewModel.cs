using System;
using alroVel.Activity;
using alroVel.Workout;

namespace EvriNia.Training
{
    /// <summary>
    /// The graph of a workout or free ride: the time axis spans the whole workout, or (free ride)
    /// the last ten minutes and at least the first ten.
    /// </summary>
    public class GraphViewModel : GraphViewModelBase
    {
        private const double FreeRideWindow = 600;

        private readonly dravivioWorkout _workout;
        private double _timeAxisMin;
        private double _timeAxisMax;
        private double _timeAxisWidth;

        public GraphViewModel(dravivioActivity activity, dravivioWorkout workout = null)
            : base(activity)
        {
            _workout = workout;
            _time.PropertyChanged += (s, e) => UpdateTimeAxis();
            UpdateTimeAxis();
        }

        public double TimeAxisMin
        {
            get { return _timeAxisMin; }
            private set
            {
                if (_timeAxisMin == value) return;
                _timeAxisMin = value;
                NotifyOfPropertyChange(() => TimeAxisMin);
            }
        }

        public double TimeAxisMax
        {
            get { return _timeAxisMax; }
            private set
            {
                if (_timeAxisMax == value) return;
                _timeAxisMax = value;
                NotifyOfPropertyChange(() => TimeAxisMax);
            }
        }

        /// <summary>Width of the drawn time axis in pixels, set by the view.</summary>
        public double TimeAxisWidth
        {
            get { return _timeAxisWidth; }
            set
            {
                if (_timeAxisWidth == value) return;
                _timeAxisWidth = value;
                NotifyOfPropertyChange(() => TimeAxisWidth);
            }
        }

        private void UpdateTimeAxis()
        {
            double elapsed = Time.Elapsed.TotalSeconds;
            if (_workout != null)
            {
                TimeAxisMin = 0;
                TimeAxisMax = Math.Max(_workout.Duration, elapsed);
            }
            else
            {
                TimeAxisMax = Math.Max(FreeRideWindow, elapsed);
                TimeAxisMin = TimeAxisMax - FreeRideWindow;
            }
        }
    }
}
