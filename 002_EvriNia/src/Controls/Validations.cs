using System;

namespace EvriNia.Controls
{
    /// <summary>
    /// Checks of values typed into forms, called from property setters: a failing check throws,
    /// and the binding (ValidatesOnExceptions, see CaliburnConfig) shows the message at the field.
    /// </summary>
    public static class Validations
    {
        public static string Trim(string value)
        {
            return value == null ? null : value.Trim();
        }

        public static void CheckMandatory(string value)
        {
            if (string.IsNullOrEmpty(value))
                throw new ArgumentException("This field is required.");
        }

        public static void CheckMaxLength(string value, int maxLength)
        {
            if (value != null && value.Length > maxLength)
                throw new ArgumentException("Enter at most " + maxLength + " characters.");
        }

        public static void CheckMinMax(double value, double min, double max)
        {
            if (value < min || value > max)
                throw new ArgumentException("Enter a value from " + min + " to " + max + ".");
        }

        public static void ThrowNotNumber()
        {
            throw new ArgumentException("Enter a number.");
        }
    }
}
