/*
 * Converts a TimeSpan to seconds as a double, or a double back to a TimeSpan, for double, double?,
 * TimeSpan and TimeSpan? targets. TimeSpan.MaxValue and double.MaxValue are mapped onto each other
 * so the largest value survives a round trip. The nullable overloads pass null through and hand
 * non-null values to the plain ones. Any other target type throws ArgumentException.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace EvriNia.Controls.Graph
{
    public class TimeSpanToSecondsConverter : IValueConverter
    {
        // == METHODS ==
        private static double TimeSpanToSeconds(TimeSpan value) => value != TimeSpan.MaxValue ? value.TotalSeconds : double.MaxValue;
        private static double? TimeSpanToSeconds(TimeSpan? value) => value == null ? (double?)null : TimeSpanToSeconds(value.Value);
        /// <summary>
        /// TimeSpan.FromSeconds throws OverflowException outside the TimeSpan range, so
        /// double.MaxValue is mapped to TimeSpan.MaxValue here; other out-of-range values still
        /// throw.
        /// </summary>
        private static TimeSpan SecondsToTimeSpan(double value) => value != double.MaxValue ? TimeSpan.FromSeconds(value) : TimeSpan.MaxValue;
        private static TimeSpan? SecondsToTimeSpan(double? value) => value == null ? (TimeSpan?)null : SecondsToTimeSpan(value.Value);

        // == IValueConverter ==
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (targetType == typeof(double))
            {
                // A null value is not a TimeSpan, so a non-nullable double target throws for it.
                if (value is TimeSpan == false) throw new ArgumentException("Value is not TimeSpan.", "value");
                return TimeSpanToSeconds((TimeSpan)value);
            }
            else if (targetType == typeof(double?))
            {
                // A boxed TimeSpan? is either null or a plain boxed TimeSpan, so null returns
                // null; e.g. 90 seconds gives 90.0.
                if (value == null) return null;
                if (value is TimeSpan) return TimeSpanToSeconds((TimeSpan)value);
                else if (value is TimeSpan?) return TimeSpanToSeconds((TimeSpan?)value);
                else throw new ArgumentException("Value is not null, TimeSpan or nullable TimeSpan.", "value");
            }
            else throw new ArgumentException("Target type is not double or nullable double.", "targetType");
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Reverse direction: 1.5 gives a TimeSpan of 1.5 seconds, and double.MaxValue gives
            // TimeSpan.MaxValue.
            if (targetType == typeof(TimeSpan))
            {
                if (value is double == false) throw new ArgumentException("Value is not double.", "value");
                return SecondsToTimeSpan((double)value);
            }
            else if (targetType == typeof(TimeSpan?))
            {
                if (value == null) return null;
                if (value is double) return SecondsToTimeSpan((double)value);
                else if (value is double?) return SecondsToTimeSpan((double?)value);
                else throw new ArgumentException("Value is not null, double or nullable double.", "value");
            }
            else throw new ArgumentException("Target type is not TimeSpan or nullable TimeSpan.", "targetType");
        }
    }
}
