/*
 * Maps an enum value to a boolean for WPF bindings by comparing it with the enum given as the
 * converter parameter, and maps a boolean back to that parameter. The instance Convert and
 * ConvertBack only forward to the static overloads, passing the Inverted and SetDefault settings,
 * so code can also call the static methods directly. The two-argument Convert holds the
 * comparison, and the object overload checks types, then applies inversion.
 */
using System;
using System.Collections.Generic;
using System.Windows.Data;

namespace EvriNia.Controls
{
    [ValueConversion(typeof(Enum), typeof(bool), ParameterType = typeof(Enum))]
    public class EnumToBooleanConverter : IValueConverter
    {
        bool _inverted, _setDefault;

        public bool Inverted { get => _inverted; set => _inverted = value; }
        public bool SetDefault { get => _setDefault; set => _setDefault = value; }

        public static bool Convert(Enum value, Enum expected)
        {
            if (value == null)
                throw new ArgumentNullException(nameof(value));
            
            // When HasFlags reports a flags enum, Enum.HasFlag is true only if every bit of
            // expected is also set in value, e.g. value 0b0110 with expected 0b0100 gives true,
            // and an expected of zero always gives true; otherwise only an exact match counts.
            if (EnumExtensions.HasFlags(value))
                return value.HasFlag(expected);
            else
                return value.Equals(expected);
        }
        public static bool Convert(object value, Type targetType, object parameter, bool invert = false)
        {
            var valueEnum = value as Enum;
            var paramEnum = parameter as Enum;

            if (valueEnum == null)
                throw new ArgumentException("Value is not enumeration.", nameof( value));
            if (targetType != typeof( bool) && targetType != typeof(bool?))
                throw new ArgumentException("Target type is not boolean.", nameof( targetType));
            if (paramEnum == null)
                throw new ArgumentException("Parameter is not enumeration.", nameof( parameter));

            // XOR with invert flips the result: a match gives true ^ true = false when inverted.
            return Convert( valueEnum, paramEnum) ^ invert;
        }
        public static object ConvertBack(object value, Type targetType, object parameter, bool invert = false, bool setDefault = false)
        {
            // The target must be an enum type itself; a nullable enum type is not assignable to
            // Enum and is rejected here.
            if (targetType == null || !typeof( Enum).IsAssignableFrom( targetType))
                throw new ArgumentException("Target type is not enumeration.", nameof( targetType));
            if (!(parameter is Enum))
                throw new ArgumentException("Parameter is not enumeration.", nameof( parameter));

            bool check;
            // A null value matches neither type test and ends in the exception below.
            if (value is bool)
                check = (bool)value;
            else if (value is bool?)
                check = ( (bool?)value).GetValueOrDefault();
            else throw new ArgumentException("Value is not boolean.", nameof( value));

            // Binding.DoNothing leaves the source untouched, so an unchecked control does not
            // overwrite it; with setDefault the enum member whose value is 0 is written instead.
            var defaultValue = setDefault ? Enum.ToObject( targetType, 0) : Binding.DoNothing;
            // E.g. check false, invert false: false ^ false is false, so defaultValue is returned;
            // check true returns the parameter member.
            return check ^ invert ? parameter : defaultValue;
        }

        #region IValueConverter implementation
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Convert( value, targetType, parameter, _inverted);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return ConvertBack( value, targetType, parameter, _inverted, _setDefault);
        }
        #endregion
    }
}
