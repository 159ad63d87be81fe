/*
 * Formats a metric quantity as text in the logged-in user's unit system, capped at a maximum
 * passed as the converter parameter. Subclasses only choose the Quantity. GetString caps the
 * value, converts it and appends the unit symbol.
 */
using System;
using System.Windows.Data;

using Caliburn.Micro;

using alroVel;
using alroVel.User;

using EvriNia.Helper;
using static EvriNia.Helper.UnitHelper;

namespace EvriNia.Routes
{
    public abstract class QuantityToStringConverterBase : IValueConverter
    {
        public abstract Quantity Quantity { get; }

        // == METHODS ==
        private static string GetString(float value, float maxValue, Quantity quantity)
        {
            // The unit system is read from the IoC container on every call, so a user must be
            // logged in.
            var userUnits = IoC.Get<dravivioApplicationBackend>().LoggedUser.UnitSystem;
            // E.g. value 120 with maxValue 100 converts 100 and appends "+" before the symbol;
            // {0:0} rounds to a whole number.
            bool maximum = value > maxValue;
            var convert = UnitHelper.ConvertUnitFromMetric( quantity, maximum ? maxValue : value, userUnits);
            var symbol = UnitHelper.GetUnitSymbol( quantity, userUnits);
            return string.Format("{0:0}{1} {2}", convert, maximum ? "+" : string.Empty, symbol);
        }

        // == IValueConverter ==
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Both value and parameter must be boxed floats; a double, int or string parameter
            // throws InvalidCastException.
            return GetString((float)value, (float)parameter, Quantity);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }

    }
    public class LengthKmToStringConverter : QuantityToStringConverterBase
    {
        public override Quantity Quantity { get => Quantity.LengthKm; }
    }
    public class LengthMToStringConverter : QuantityToStringConverterBase
    {
        public override Quantity Quantity { get => Quantity.LengthM; }
    }
}
