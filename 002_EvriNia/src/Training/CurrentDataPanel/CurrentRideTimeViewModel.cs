/*
 * Ride-time readout that pairs the elapsed TimeSpan with TSS and IF values supplied by the caller.
 * None of the three is derived from another inside this class, and each setter notifies only on
 * change.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using System;
    using Caliburn.Micro;

    public class CurrentRideTimeViewModel : PropertyChangedBase
    {
        private TimeSpan _current;
        private double _tss;
        private double _if;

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
        /// Exact double comparison, so assigning NaN always notifies, since NaN never equals
        /// itself.
        /// </summary>
        public double TSS
        {
            get { return _tss; }
            set
            {
                if (_tss != value)
                {
                    _tss = value;
                    NotifyOfPropertyChange("TSS");
                }
            }
        }

        public double IF
        {
            get { return _if; }
            set
            {
                if (_if != value)
                {
                    _if = value;
                    NotifyOfPropertyChange("IF");
                }
            }
        }
    }
}
