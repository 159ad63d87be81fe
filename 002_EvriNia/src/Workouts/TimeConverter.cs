/*
 * Formats a duration given in minutes as text. Values below 60 are shown as minutes and others as
 * hours. A value above the maximum passed as the parameter is shown as that maximum in hours with
 * a "+".
 */
using System;
using System.Windows.Data;

namespace EvriNia.Workouts
{
    public class TimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var val = (float)value;
            var max = (float)parameter;
            // E.g. val 200 with max 120 gives "2+ h"; val 90 gives "1.5 h"; val 45 gives "45 m",
            // all formatted with the current culture.
            if (val > max)
                return string.Format("{0}+ h", max / 60f);
            return val < 60f ? (string.Format("{0} m", val)) : string.Format("{0} h", val / 60f);
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
