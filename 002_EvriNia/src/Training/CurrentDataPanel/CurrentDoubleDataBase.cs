/*
 * Shared base for numeric readouts that hold a current value with its average and maximum. Setting
 * Current also recomputes CurrentValueValid through the attribute value check, so a view can react
 * to invalid readings. Callers set Avg and Max on their own. Every setter skips notification when
 * the value is unchanged.
 */
namespace EvriNia.Training.CurrentDataPanel
{
    using alroVel;
    using Caliburn.Micro;

    public abstract class CurrentDoubleDataBase : PropertyChangedBase
    {
        private double _current;
        private bool _currentValid;
        private double _avg;
        private double _max;

        /// <summary>
        /// Same as assigning Current, including the validity update.
        /// </summary>
        public void SetCurentValue(double current)
        {
            Current = current;
        }

        public bool CurrentValueValid
        {
            get { return _currentValid; }
            set
            {
                if (_currentValid != value)
                {
                    _currentValid = value;
                    NotifyOfPropertyChange("CurrentValueValid");
                }
            }
        }

        public double Current
        {
            get { return _current; }
            set
            {
                // Uses exact double comparison; NaN never equals itself, so assigning NaN notifies
                // every time.
                if (_current != value)
                {
                    _current = value;
                    NotifyOfPropertyChange("Current");

                    // Validity is re-evaluated only when Current changes. Both fields start at
                    // false and 0, so a first value of 0 is not a change, and CurrentValueValid
                    // stays false until a different value arrives.
                    CurrentValueValid = dravivioAttributeValue.IsValidValue(_current);
                }
            }
        }

        public double Avg
        {
            get { return _avg; }
            set
            {
                if (_avg != value)
                {
                    _avg = value;
                    NotifyOfPropertyChange("Avg");
                }
            }
        }

        public double Max
        {
            get { return _max; }
            set
            {
                if (_max != value)
                {
                    _max = value;
                    NotifyOfPropertyChange("Max");
                }
            }
        }
    }
}
