/*
 * Converts DateTime values to and from Unix epoch offsets, and snaps a date to the first or last
 * moment of its day, month or year. The epoch conversions convert a Local value to UTC first and
 * take Utc or Unspecified values as already UTC. ToDateTime goes the other way: it reads a number
 * as milliseconds, seconds or minutes after the epoch. The period helpers keep only the calendar
 * date, so their results have Kind Unspecified. The end helpers land one millisecond before the
 * next period starts.
 */
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace ComponentsCommon.Utility
{
    /// <summary>
    /// DateTime extensions.
    /// </summary>
    public static class DateExtension
    {
        /// <summary>
        /// To the unix timestamp.
        /// </summary>      
        /// <param name="target"></param>
        public static long ToUnixTimestamp(this DateTime target)
        {
            // Only the clock value of this epoch matters, because DateTime subtraction ignores
            // Kind; passing target.Kind does not change the difference.
            var date = new DateTime(1970, 1, 1, 0, 0, 0, target.Kind);
            // Convert.ToInt64 rounds to the nearest whole second, with halves going to the even
            // number, rather than truncating: 1970-01-01 00:00:01.6 UTC gives 2.
            var unixTimestamp = System.Convert.ToInt64(((target.Kind == DateTimeKind.Local ? target.ToUniversalTime() : target) - date).TotalSeconds);

            return unixTimestamp;
        }

        /// <summary>
        /// To the unix milliseconds.
        /// </summary>     
        /// <param name="target"></param>
        public static long ToUnixMilliseconds(this DateTime target)
        {
            var date = new DateTime(1970, 1, 1, 0, 0, 0, target.Kind);
            // Same rule counted in milliseconds; ticks finer than a millisecond are rounded the
            // same way.
            return System.Convert.ToInt64(((target.Kind == DateTimeKind.Local ? target.ToUniversalTime() : target) - date).TotalMilliseconds);
        }

        //by default транслируем миллисекунды
        //1 - секунды
        //2 - минуты
        public static DateTime ToDateTime(double value, int sec = 0, DateTimeKind kind = DateTimeKind.Utc)
        {
            TimeSpan spanTime;
            // Any sec other than 1 or 2 means milliseconds. ToDateTime(90, 1) gives 1970-01-01
            // 00:01:30, while ToDateTime(90) gives 1970-01-01 00:00:00.090.
            switch (sec)
            {
                case 1:
                    {
                        spanTime = TimeSpan.FromSeconds(value);
                        break;
                    }
                case 2:
                    {
                        spanTime = TimeSpan.FromMinutes(value);
                        break;
                    }
                default:
                    {
                        spanTime = TimeSpan.FromMilliseconds(value);
                        break;
                    }
            }

            // The kind argument only labels the result; the number is not shifted for any time
            // zone.
            var date = new DateTime(1970, 1, 1, 0, 0, 0, kind);
            return date.Add(spanTime);
        }

        /// <summary>
        /// Startofday.
        /// </summary>
        /// <param name="this"></param>
        public static DateTime StartOfDay(this System.DateTime @this)
        {
            // The time is dropped, and the result has Kind Unspecified whatever the input Kind
            // was.
            return new DateTime(@this.Year, @this.Month, @this.Day);
        }

        /// <summary>
        /// Endofday.
        /// </summary>
        /// <param name="this"></param>
        public static DateTime EndOfDay(this System.DateTime @this)
        {
            var dt = new DateTime(@this.Year, @this.Month, @this.Day);
            dt = dt.AddDays(1.0);

            // Midnight of the next day minus 1 ms, so any time on day D gives D 23:59:59.999.
            return dt.Subtract(new TimeSpan(0, 0, 0, 0, 1));
        }

        /// <summary>
        /// Startofmonth.
        /// </summary>
        /// <param name="this"></param>
        public static DateTime StartOfMonth(this System.DateTime @this)
        {
            return new DateTime(@this.Year, @this.Month, 1);
        }

        /// <summary>
        /// Endofmonth.
        /// </summary>
        /// <param name="this"></param>
        public static DateTime EndOfMonth(this System.DateTime @this)
        {
            var dt = new DateTime(@this.Year, @this.Month, 1);
            dt = dt.AddMonths(1);

            // AddMonths follows month lengths, so a date in a 30-day month ends on day 30 at
            // 23:59:59.999.
            return dt.Subtract(new TimeSpan(0, 0, 0, 0, 1));
        }

        /// <summary>
        /// Startofyear.
        /// </summary>
        /// <param name="this"></param>
        public static DateTime StartOfYear(this System.DateTime @this)
        {
            return new DateTime(@this.Year, 1, 1);
        }

        /// <summary>
        /// Endofyear.
        /// </summary>
        /// <param name="this"></param>
        public static DateTime EndOfYear(this System.DateTime @this)
        {
            var dt = new DateTime(@this.Year, 1, 1);
            dt = dt.AddYears(1);

            // The result is 31 December 23:59:59.999 of the same year.
            return dt.Subtract(new TimeSpan(0, 0, 0, 0, 1));
        }
    }
}
