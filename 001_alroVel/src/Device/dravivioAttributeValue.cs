using System;

namespace alroVel
{
    /// <summary>
    /// One reading of an attribute. It turns invalid when a newer reading replaces it or when the
    /// value is not a finite number.
    /// </summary>
    public class dravivioAttributeValue : IValidatable
    {
        public delegate void dravivioAttributeValueAction(dravivioAttributeValue val);

        private readonly DateTime created = DateTime.Now;
        private volatile bool invalidated;

        public dravivioAttributeValue(dravivioAttribute attribute, double value)
        {
            Attribute = attribute;
            Value = value;
        }

        public dravivioAttribute Attribute { get; private set; }

        public double Value { get; private set; }

        public virtual bool IsValid => !invalidated && IsValidValue(Value);

        /// <summary>
        /// Seconds since the reading was made.
        /// </summary>
        public double Age => DateTime.Now.Subtract(created).TotalSeconds;

        public void Invalidate(dravivioAttributeValue newer)
        {
            if (newer != this)
                invalidated = true;
        }

        /// <summary>
        /// NaN for an invalid reading, so callers can test it with IsValidValue.
        /// </summary>
        public double GetValidValue()
        {
            return IsValid ? Value : double.NaN;
        }

        public static bool IsValidValue(double value)
        {
            return !double.IsNaN(value) && !double.IsInfinity(value);
        }

        public override string ToString()
        {
            return Attribute + "=" + Value;
        }
    }
}
