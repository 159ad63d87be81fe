using System.Globalization;

namespace EvriNia.Helper
{
    public static class DateHelper
    {
        /// <summary>Name of the month (1-12) in the current UI language.</summary>
        public static string GetMonthName(int month)
        {
            return CultureInfo.CurrentUICulture.DateTimeFormat.GetMonthName(month);
        }
    }
}
