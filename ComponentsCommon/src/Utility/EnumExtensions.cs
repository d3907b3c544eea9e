/*
 * Enum helpers: GetDescription returns a member's [Description] text or falls back to its name,
 * and IsIn tests whether a value is one of a given list.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace ComponentsCommon.Utility
{
    public static class EnumExtensions
    {
        public static string GetDescription<T>(this T source) where T : Enum
        {
            var type = source.GetType();
            // A combined flags value or an undefined number such as (MyEnum)7 gives ToString text
            // that matches no member, e.g. "7", so that text is returned as is.
            var memInfo = type.GetMember(source.ToString());
            if (memInfo.Length > 0)
            {
                var attr = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attr.Length > 0)
                {
                    return ((DescriptionAttribute)attr[0]).Description;
                }
            }
            return source.ToString();
        }

        /// <summary>
        /// Uses the default equality comparer for T, and an explicitly null array throws.
        /// </summary>
        public static bool IsIn<T>(this T @this, params T[] @enum)
        {
            return @enum.Contains(@this);
        }
    }
}
