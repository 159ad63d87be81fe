/*
 * Holds one pedal's share of power balance and gives it as whole-number text, or "N/A" when the
 * value is not valid.
 */
using Caliburn.Micro;
using alroVel;

namespace EvriNia.Training.PedalData
{
    public class PedalBalanceViewModel : PropertyChangedBase
    {
        private double _value;
        public double Value
        {
            get { return _value; }
            set
            {
                // A NaN never equals itself, so setting NaN always passes this check and raises a
                // notification. Only StrValue is announced, not Value.
                if (_value == value) return;
                _value = value;
                NotifyOfPropertyChange(() => StrValue);
            }
        }

        public string StrValue
        {
            get
            {
                return dravivioAttributeValue.IsValidValue(_value) ? string.Format("{0:0}", _value) : "N/A";
            }
        }
    }
}
