/*
 * Extension methods that move a nullable DateTime to the first or the last millisecond of its
 * calendar day; null passes through unchanged.
 */
using System;

namespace CrsWeb.Models
{
    public static class VariableExtensionMethods
    {
        public static DateTime? ResetTimeToStartOfDay(this DateTime? dateTime)
        {
            if (!dateTime.HasValue) return null;
            // The seven-argument constructor yields DateTimeKind.Unspecified, so the original Kind
            // is not kept.
            return new(dateTime.Value.Year, dateTime.Value.Month, dateTime.Value.Day, 0, 0, 0, 0);
        }

        public static DateTime? ResetTimeToEndOfDay(this DateTime? dateTime)
        {
            if (!dateTime.HasValue) return null;
            // The result ends at 23:59:59.999, so a same-day value such as 23:59:59.9995 still
            // lies after it.
            return new(dateTime.Value.Year, dateTime.Value.Month, dateTime.Value.Day, 23, 59, 59, 999);
        }
    }
}
