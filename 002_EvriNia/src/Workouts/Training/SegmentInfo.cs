/*
 * Holds the values shown for the current segment. Every setter only stores its value and raises a
 * change notification, even when the value is unchanged, so the caller must compute the elapsed
 * time and the averages.
 */
using System;
using Caliburn.Micro;

namespace EvriNia.Workouts.Training
{
    /// <summary>
    /// The current segment of a workout ride: its number and name, time in it and the lap averages.
    /// </summary>
    public class SegmentInfo : PropertyChangedBase
    {
        private int _number;
        private string _name;
        private TimeSpan _elapsedTime;
        private float _avgPower, _avgCadence, _avgHeartRate;

        /// <summary>
        /// Number and Name are set separately, so a binding can briefly see the new number with the
        /// old name.
        /// </summary>
        public int Number { get { return _number; } set { _number = value; NotifyOfPropertyChange(() => Number); } }
        public string Name { get { return _name; } set { _name = value; NotifyOfPropertyChange(() => Name); } }
        public TimeSpan ElapsedTime { get { return _elapsedTime; } set { _elapsedTime = value; NotifyOfPropertyChange(() => ElapsedTime); } }
        public float AvgPower { get { return _avgPower; } set { _avgPower = value; NotifyOfPropertyChange(() => AvgPower); } }
        public float AvgCadence { get { return _avgCadence; } set { _avgCadence = value; NotifyOfPropertyChange(() => AvgCadence); } }
        public float AvgHeartRate { get { return _avgHeartRate; } set { _avgHeartRate = value; NotifyOfPropertyChange(() => AvgHeartRate); } }
    }
}
