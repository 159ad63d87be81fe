/*
 * Holds two lap times for the panel, the running lap and the previous lap, as TimeSpans that
 * notify bindings only when they change.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using System;
    using Caliburn.Micro;

    public class CurrentPreviousLapViewModel : PropertyChangedBase
    {
        private TimeSpan _current;
        private TimeSpan _previous;

        public TimeSpan Current
        {
            get { return _current; }
            set
            {
                if (_current != value)
                {
                    _current = value;
                    NotifyOfPropertyChange("Current");
                }
            }
        }

        /// <summary>
        /// Not copied from Current here; callers must set it themselves when a lap ends.
        /// </summary>
        public TimeSpan Previous
        {
            get { return _previous; }
            set
            {
                if (_previous != value)
                {
                    _previous = value;
                    NotifyOfPropertyChange("Previous");
                }
            }
        }
    }
}
