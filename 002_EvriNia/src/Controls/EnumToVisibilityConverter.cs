/*
 * Chooses a Visibility from whether a bound enum matches the converter parameter, reusing
 * EnumToBooleanConverter's comparison. Convert returns VisibilityForEqual on a match and
 * VisibilityForNotEqual otherwise. ConvertBack counts only VisibilityForEqual as a match and lets
 * the shared ConvertBack return the parameter or Binding.DoNothing.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Data;

namespace EvriNia.Controls
{
    [ValueConversion(typeof(Enum), typeof(Visibility), ParameterType = typeof(Enum))]
    public class EnumToVisibilityConverter : IValueConverter
    {
        public Visibility VisibilityForEqual { get => _visibilityForEqual; set { _visibilityForEqual = value; } }
        public Visibility VisibilityForNotEqual { get => _visibilityForNotEqual; set { _visibilityForNotEqual = value; } }
        public bool Inverted { get => _inverted; set { _inverted = value; } }

        /// <summary>
        /// The initializer applies only to _visibilityForNotEqual; _visibilityForEqual keeps the
        /// default value 0, Visibility.Visible.
        /// </summary>
        Visibility _visibilityForEqual, _visibilityForNotEqual = Visibility.Collapsed;
        bool _inverted;
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (targetType != typeof(Visibility))
                throw new ArgumentException("Target type is not visibility.", "targetType");

            // With Inverted set, a match selects VisibilityForNotEqual instead.
            bool check = (bool)EnumToBooleanConverter.Convert(value, typeof(bool), parameter, _inverted);

            if (check)
                return _visibilityForEqual;
            return _visibilityForNotEqual;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(value is Visibility))
                throw new ArgumentException("Value is not visibility.", "value");

            var visibility = (Visibility)value;
            bool result = (visibility == _visibilityForEqual);
            // setDefault is false, so a non-matching visibility never writes to the source.
            return EnumToBooleanConverter.ConvertBack(result, targetType, parameter, _inverted, false);
        }
    }
}
