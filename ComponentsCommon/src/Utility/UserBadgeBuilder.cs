/*
 * Builds a user's avatar badge: a label of one or two letters taken from the name, and a CSS hsl
 * colour derived from the same name. The colour depends only on the string, so the same name
 * always gets the same hue. An empty name gets a random GUID instead, so its colour changes on
 * every call.
 */
using Microsoft.Extensions.Primitives;
using System;
using System.Linq;

namespace ComponentsCommon.Utility
{
    public static class UserBadgeBuilder
    {
        public static string BuildUserColor(this string name)
        {
            return StringToHslColor(name, 50, 70);
        }

        public static string BuildUserLabel(this string name)
        {
            string label;
            if (string.IsNullOrEmpty(name))
            {
                label = string.Empty;
            }
            else
            {
                try
                {
                    var nameParts = name.Trim().Split(' ').ToList();
                    nameParts.RemoveAll(x => string.IsNullOrEmpty(x.Trim()));

                    // Takes the initials of the first two words after empty parts are removed, so
                    // 'aa bb cc' gives 'AB'. A whitespace-only name leaves no parts, so the
                    // indexer throws and the catch returns the first character of the untrimmed
                    // name.
                    label = nameParts[0][0].ToString().ToUpper() + (nameParts.Count > 1 ? nameParts[1][0].ToString().ToUpper() : string.Empty);
                }
                catch
                {
                    label = name.Length > 0 ? name[0].ToString().ToUpper() : string.Empty;
                }
            }

            return label;
        }

        private static string StringToHslColor(this string str, int saturation, int lightness)
        {
            if (string.IsNullOrEmpty(str))
            {
                str = Guid.NewGuid().ToString();
            }

            var hash = 0;
            for (var i = 0; i < str.Length; i++)
            {
                // Computes hash = hash * 31 + character, letting the int overflow silently. The
                // hue is hash mod 360, which is negative whenever hash is negative.
                hash = str[i] + ((hash << 5) - hash);
            }

            var hue = hash % 360;
            return $"hsl({hue}, {saturation}%, {lightness}%)";
        }

    }
}
