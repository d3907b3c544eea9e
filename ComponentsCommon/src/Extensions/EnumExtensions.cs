/*
 * Returns the text of an enum value's DescriptionAttribute, or the value's name if it has none,
 * and checks whether a value is in a list.
 */
using System;
using System.ComponentModel;
using System.Reflection;

namespace ComponentsCommon.Extensions
{
    public static class EnumExtensions
    {
        public static string GetDescription<T>(this T source) where T : Enum
        {
            Type type = source.GetType();

            // A combined flags value or an undefined number matches no member, so its ToString
            // text comes back unchanged.
            var memInfo = type.GetMember(source.ToString());

            if (memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(
                    typeof(DescriptionAttribute), false);

                if (attrs.Length > 0)
                    return ((DescriptionAttribute)attrs[0]).Description;
            }

            return source.ToString();
        }

        public static bool IsIn<T>(this T @this, params T[] @enum) => @enum.Contains(@this);
    }
}
