/*
 * Wraps one attribute together with a value of type T and raises Caliburn.Micro change
 * notification for Value, so a bound view refreshes when the value is replaced.
 */
using Caliburn.Micro;
using alroVel;
using alroVel.Device;
using System;

namespace EvriNia.Settings.Bike
{
    public class AttributeValueNotify<T> : PropertyChangedBase
    {
        private T _value;

        public AttributeValueNotify(dravivioAttribute attr)
        {
            Attribute = attr;
        }

        public AttributeValueNotify(dravivioAttribute attr, T val)
        {
            Attribute = attr;
            Value = val;
        }

        public dravivioAttribute Attribute { get; private set; }

        public T Value
        {
            get { return _value; }
            set
            {
                // Object.Equals handles null on either side, so assigning an equal value raises no
                // event.
                if (Object.Equals(_value, value)) return;
                _value = value;
                NotifyOfPropertyChange("Value");
            }
        }
    }
}
