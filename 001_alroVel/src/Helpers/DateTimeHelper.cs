using System;

namespace alroVel
{
    public static class DateTimeHelper
    {
        private static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>Whole seconds since 1970-01-01 UTC; a local time is converted first.</summary>
        public static long ToUnixTimestamp(DateTime time)
        {
            return (long)Math.Floor((time.ToUniversalTime() - UnixEpoch).TotalSeconds);
        }

        /// <summary>Local time of a Unix timestamp in seconds.</summary>
        public static DateTime FromUnixTimestamp(double timestamp)
        {
            return UnixEpoch.AddSeconds(timestamp).ToLocalTime();
        }

        public static TimeSpan FloorToSeconds(TimeSpan time)
        {
            return TimeSpan.FromTicks(time.Ticks - time.Ticks % TimeSpan.TicksPerSecond);
        }
    }
}
