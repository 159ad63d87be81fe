/*
 * A WPF value converter that turns a challenge info's summed user time into text of days, hours
 * and minutes, picking a singular, few or many word form for each count.
 */
using alroVel.Challenge;
using System;
using System.Globalization;
using System.Windows.Data;
using EvriNia.Challenges;
using EvriNia.Helper;

namespace EvriNia.Controls.Converters
{
    public class DaysSpentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (UIHelper.IsValueSet(value))
                return null;

            // Only an exact dravivioChallengeInfo is accepted, not a subclass.
            if (value.GetType() != typeof(dravivioChallengeInfo))
                throw new ArgumentException(string.Format("wrong argument type, expected dravivioChallengeInfo, got {0}", value.GetType()));

            var timespan = (value as dravivioChallengeInfo).UserTimeSum;
            var time = string.Empty;
            
            // The three parts start empty, so with zero days the day part stays empty and the
            // result begins with a space.
            var days = time;
            var hours = time;
            var mins = time;

            // Word form by count: 1 takes the singular form, 2 to 4 the few form, and 5 or more
            // the many form; for example, 3 days gives "3" plus txtDaysFew.
            if (timespan.Days > 0)
                days = string.Format("{0} {1}", timespan.Days, timespan.Days == 1 ? Resources.txtDays1 : timespan.Days < 5 ? Resources.txtDaysFew : Resources.txtDaysMany);
           
                // Hours are always included; 0 hours takes the many form because 0 fails the range
                // check for the few form.
                hours = string.Format("{0} {1}", timespan.Hours, timespan.Hours == 1 ? Resources.txtHours1 : (timespan.Hours > 0 && timespan.Hours < 5) ? Resources.txtHoursFew : Resources.txtHoursMany);
            mins = string.Format("{0} {1}", timespan.Minutes, Resources.txtMin);

            // For example, a sum of 1 day, 0 hours and 5 minutes yields "1 txtDays1 0 txtHoursMany
            // 5 txtMin" with those resource texts.
            return string.Format("{0} {1} {2}", days, hours, mins);
        }



        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
