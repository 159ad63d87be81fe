/*
 * Converts between metric values and the user's unit system with one factor per quantity. The
 * factor multiplies to go to English units and divides to go back, and metric values pass through
 * unchanged. The class also builds display strings for distances, byte counts and times.
 */
using System;
using alroVel.User;
using UnitSystem = alroVel.User.dravivioUser.dravivioUserUnitSystem;

namespace EvriNia.Helper
{
    /// <summary>
    /// Shows metric values in the user's unit system (metric or English) and formats sizes and
    /// times.
    /// </summary>
    public static class UnitHelper
    {
        public enum Quantity
        {
            SpeedKmph,
            LengthKm,
            LengthM,
            Weight
        }

        private const float KmPerMile = 1.609344f;
        private const float FeetPerMeter = 3.28084f;
        private const float PoundsPerKg = 2.20462f;

        private static float EnglishFactor(Quantity quantity)
        {
            switch (quantity)
            {
                case Quantity.SpeedKmph:
                // Speed and kilometre length share the mile factor, so 100 km/h gives about 62.1
                // mph.
                case Quantity.LengthKm: return 1 / KmPerMile;
                case Quantity.LengthM: return FeetPerMeter;
                // Weight, and any quantity not listed above, falls to pounds.
                default: return PoundsPerKg;
            }
        }

        public static float ConvertUnitFromMetric(Quantity quantity, float value, UnitSystem unitSystem)
        {
            return unitSystem == UnitSystem.English ? value * EnglishFactor(quantity) : value;
        }

        public static float ConvertUnitToMetric(Quantity quantity, float value, UnitSystem unitSystem)
        {
            return unitSystem == UnitSystem.English ? value / EnglishFactor(quantity) : value;
        }

        public static string GetUnitSymbol(Quantity quantity, UnitSystem unitSystem)
        {
            bool english = unitSystem == UnitSystem.English;
            switch (quantity)
            {
                case Quantity.SpeedKmph: return english ? "mph" : "km/h";
                case Quantity.LengthKm: return english ? "mi" : "km";
                case Quantity.LengthM: return english ? "ft" : "m";
                default: return english ? "lb" : "kg";
            }
        }

        /// <summary>
        /// A distance in metres: below one kilometre (mile) in metres (feet), else in kilometres
        /// (miles) with the given number of decimals.
        /// </summary>
        public static string DistanceToStringAdvanced(float meters, UnitSystem unitSystem, float decimals)
        {
            float km = meters / 1000;
            float large = ConvertUnitFromMetric(Quantity.LengthKm, km, unitSystem);
            // The small unit is chosen from the converted value. 800 m metric gives "800 m". 1200
            // m in English units is 0.75 mi, so it shows "3937 ft". 2500 m with 1 decimal shows
            // "2.5 km".
            if (Math.Abs(large) < 1)
                return string.Format("{0:0} {1}", ConvertUnitFromMetric(Quantity.LengthM, meters, unitSystem), GetUnitSymbol(Quantity.LengthM, unitSystem));
            // The decimals count is cut to an integer for the F format, so 1.9 gives one decimal.
            return large.ToString("F" + (int)decimals) + " " + GetUnitSymbol(Quantity.LengthKm, unitSystem);
        }

        public static float ConvertMpsToKpmh(float metersPerSecond)
        {
            return metersPerSecond * 3.6f;
        }

        public static float ConvertByteToGb(long bytes)
        {
            return bytes / (1024f * 1024f * 1024f);
        }

        public static string ConvertByteToHuman(double bytes)
        {
            string[] units = { "B", "KB", "MB", "GB", "TB" };
            int i = 0;
            // Divides by 1024 until the value is under 1024 or reaches TB. 1536 gives "1.5 KB",
            // and 1024 TB or more stays in TB.
            while (Math.Abs(bytes) >= 1024 && i < units.Length - 1)
            {
                bytes /= 1024;
                i++;
            }
            return string.Format("{0:0.#} {1}", bytes, units[i]);
        }

        /// <summary>"h:mm:ss", or "m:ss" under an hour.</summary>
        public static string TimeSpanStr(this TimeSpan time)
        {
            // 1 h 5 min 3 s gives "1:05:03", 12 min gives "12:00" and 5 min 7 s gives "5:07". The
            // hour count is not capped at 24.
            return time.TotalHours >= 1
                ? string.Format("{0}:{1:mm\\:ss}", (int)time.TotalHours, time)
                : time.ToString(time.TotalMinutes >= 10 ? "mm\\:ss" : "m\\:ss");
        }
    }
}
