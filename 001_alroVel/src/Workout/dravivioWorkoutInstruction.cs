/*
 * A timed text instruction inside a workout, with an id, an offset from the start and a display
 * duration. Each setter stores its value first and then raises a property-change notification with
 * the property's name.
 */
using System.Net.Json;
using alroVel.Api;

namespace alroVel.Workout
{
    public class dravivioWorkoutInstruction : dravivioPropertyChangeNotificator
    {
        private int _id;
        private float _timeFromStart;
        private float _showTime;
        private string _text;

        /// <summary>
        /// The string passed to OnPropertyChanged must match the property name for listeners to
        /// react.
        /// </summary>
        public string Text { get { return _text; } set { _text = value; OnPropertyChanged("Text"); } }
        public float ShowTimeDuration { get { return _showTime; } set { _showTime = value; OnPropertyChanged("ShowTimeDuration"); } }
        public float TimeFromStart { get { return _timeFromStart; } set { _timeFromStart = value; OnPropertyChanged("TimeFromStart"); } }
        public int ID { get { return _id; } set { _id = value; OnPropertyChanged("ID"); } }
    }
}
