using System;

namespace ComponentsCommon.Extensions
{
    /// <summary>
    /// Extension for DateTime
    /// </summary>
    public static class DateExtension
    {
        /// <summary>
        /// Conversion to Unix EPOCH time
        /// </summary>
        /// <param name="target">DateTime value</param>
        /// <returns>EPOCH time in seconds</returns>
        public static long ToUnixTimestamp(this DateTime target)
        {
            // A Local value is converted to UTC first; any other value is counted from midnight
            // of 1970 in its own Kind, with no time-zone conversion.
            if (target.Kind == DateTimeKind.Local) target = target.ToUniversalTime();
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, target.Kind);
            // Convert.ToInt64 rounds to the nearest second, with halves going to even: 1.6 s gives
            // 2 and 2.5 s gives 2.
            long result = Convert.ToInt64((target - start).TotalSeconds);
            return result;
        }

        /// <summary>
        /// Conversion to Unix EPOCH time
        /// </summary>
        /// <param name="target">DateTime value</param>
        /// <returns>EPOCH time in milliseconds</returns>
        public static long ToUnixMilliseconds(this DateTime target)
        {
            // The milliseconds are taken from the difference directly, so sub-second precision is
            // kept: 1500 ms past the epoch gives 1500.
            if (target.Kind == DateTimeKind.Local) target = target.ToUniversalTime();
            DateTime start = new DateTime(1970, 1, 1, 0, 0, 0, target.Kind);
            return Convert.ToInt64((target - start).TotalMilliseconds);
        }
        /// <summary>
        /// Conversion DateTime from UNIX-time
        /// </summary>
        /// <param name="value">UNIX-time value</param>
        /// <param name="sec">1 - in seconds, 2 - in minutes, default 0 - in milliseconds</param>
        /// <param name="kind">UTC (default), Local, Unspecified</param>
        /// <returns>converted DateTime</returns>
        public static DateTime ToDateTime(double value, int sec = 0, DateTimeKind kind = DateTimeKind.Utc)
        {
            TimeSpan t;
            // sec picks the unit: 1 is seconds, 2 is minutes, and any other value is milliseconds.
            switch (sec)
            {
                case 1:
                    t = TimeSpan.FromSeconds(value);
                    break;
                case 2:
                    t = TimeSpan.FromMinutes(value);
                    break;
                default:
                    t = TimeSpan.FromMilliseconds(value);
                    break;
            }
            // kind only labels the result and the offset is added as is, so 86400 with sec 1 gives
            // 1970-01-02 00:00 of that kind.
            DateTime d = new DateTime(1970, 1, 1, 0, 0, 0, kind);
            return d.Add(t);
        }

        /// <summary>
        /// The start of day.
        /// </summary>
        /// <param name="this">The @this.</param>
        /// <returns>DateTime.</returns>
        public static DateTime StartOfDay(this DateTime @this) => new DateTime(@this.Year, @this.Month, @this.Day);

        /// <summary>
        /// The end of day.
        /// </summary>
        /// <param name="this">The @this.</param>
        /// <returns>DateTime.</returns>
        public static DateTime EndOfDay(this DateTime @this) => new DateTime(@this.Year, @this.Month, @this.Day).AddDays(1).Subtract(new TimeSpan(0, 0, 0, 0, 1));

        /// <summary>
        /// The start of month.
        /// </summary>
        /// <param name="this">The @this.</param>
        /// <returns>DateTime.</returns>
        public static DateTime StartOfMonth(this DateTime @this) => new DateTime(@this.Year, @this.Month, 1);

        /// <summary>
        /// The end of month.
        /// </summary>
        /// <param name="this">The @this.</param>
        /// <returns>DateTime.</returns>
        public static DateTime EndOfMonth(this DateTime @this) => new DateTime(@this.Year, @this.Month, 1).AddMonths(1).Subtract(new TimeSpan(0, 0, 0, 0, 1));

        /// <summary>
        /// The start of year.
        /// </summary>
        /// <param name="this">The @this.</param>
        /// <returns>DateTime.</returns>
        public static DateTime StartOfYear(this DateTime @this) => new DateTime(@this.Year, 1, 1);

        /// <summary>
        /// The end of year.
        /// </summary>
        /// <param name="this">The @this.</param>
        /// <returns>DateTime.</returns>
        public static DateTime EndOfYear(this DateTime @this) => new DateTime(@this.Year, 1, 1).AddYears(1).Subtract(new TimeSpan(0, 0, 0, 0, 1));
    }
}
