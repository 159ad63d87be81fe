/*
 * Holds the segment time and the whole-workout time shown together in the panel. Each is an
 * independent TimeSpan setter that skips notification when the new value equals the stored one.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using System;
    using Caliburn.Micro;

    public class CurrentSegmentWorkoutViewModel : PropertyChangedBase
    {
        private TimeSpan _segment;
        private TimeSpan _workout;

        public TimeSpan Segment
        {
            get { return _segment; }
            set
            {
                if (_segment != value)
                {
                    _segment = value;
                    NotifyOfPropertyChange("Segment");
                }
            }
        }

        /// <summary>
        /// Not computed from Segment; the caller supplies both values.
        /// </summary>
        public TimeSpan Workout
        {
            get { return _workout; }
            set
            {
                if (_workout != value)
                {
                    _workout = value;
                    NotifyOfPropertyChange("Workout");
                }
            }
        }
    }
}
