using System;
using System.Windows.Threading;
using Caliburn.Micro;
using alroVel.Activity;

namespace EvriNia.Training
{
    /// <summary>
    /// The elapsed time of a ride graph; the graph's time axis follows it.
    /// </summary>
    public class TimeShifter : PropertyChangedBase
    {
        private TimeSpan _elapsed;
        private TimeSpan _visible;
        private double _ratio = 1;

        public TimeSpan Elapsed
        {
            get { return _elapsed; }
            set
            {
                if (_elapsed == value)
                    return;
                _elapsed = value;
                NotifyOfPropertyChange(() => Elapsed);
            }
        }

        /// <summary>Length of the time window shown; zero shows the whole ride.</summary>
        public TimeSpan Visible
        {
            get { return _visible; }
            set
            {
                _visible = value;
                NotifyOfPropertyChange(() => Visible);
            }
        }

        /// <summary>Where "now" sits in the visible window, 0 (left) to 1 (right edge).</summary>
        public double Ratio
        {
            get { return _ratio; }
            set
            {
                _ratio = value;
                NotifyOfPropertyChange(() => Ratio);
            }
        }
    }

    public static class GraphTimerExtensions
    {
        /// <summary>
        /// A graph redraws every second for the first ten minutes of a ride, then once per ten
        /// minutes of ride time a second more, at most every ten seconds.
        /// </summary>
        public static void SetInterval(this DispatcherTimer timer, dravivioActivity activity)
        {
            double minutes = activity == null ? 0 : Math.Max(0, activity.Duration.TotalMinutes);
            timer.Interval = TimeSpan.FromSeconds(Math.Min(10, Math.Max(1, Math.Floor(minutes / 10))));
        }
    }
}
