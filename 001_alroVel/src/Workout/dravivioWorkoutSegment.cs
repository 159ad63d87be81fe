/*
 * One segment of a workout's timeline: its duration, primary and secondary values, text, media
 * time and id. Each setter stores its value and then raises a property-change notification with
 * the property's name.
 */
using alroVel.Api;

using System;
using System.Net.Json;

namespace alroVel.Workout
{
    public class dravivioWorkoutSegment : dravivioPropertyChangeNotificator
    {

        private int _id;
        private float _value;
        private string _test;
        private float _value2;
        private float _mediaTime;
        private float _duration;
        public float Duration { get { return _duration; } set { _duration = value; OnPropertyChanged("Duration"); } }
        /// <summary>
        /// Converts Duration, in seconds, to a TimeSpan; for example, 90 becomes 00:01:30. It has
        /// no setter and raises no notification of its own when Duration changes.
        /// </summary>
        public TimeSpan DurationTS { get { return TimeSpan.FromSeconds(_duration); } }
        public float MediaTime { get { return _mediaTime; } set { _mediaTime = value; OnPropertyChanged("MediaTime"); } }
        public float SecondaryValue { get { return _value2; } set { _value2 = value; OnPropertyChanged("SecondaryValue"); } }
        /// <summary>
        /// Text is backed by the field _test.
        /// </summary>
        public string Text { get { return _test; } set { _test = value; OnPropertyChanged("Text"); } }
        public float Value { get { return _value; } set { _value = value; OnPropertyChanged("Value"); } }
        public int ID { get { return _id; } set { _id = value; OnPropertyChanged("ID"); } }
    }
}
