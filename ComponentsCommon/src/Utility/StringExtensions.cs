/*
 * String helpers: conversion to a nullable value type using invariant culture, reformatting digit
 * runs as one or more "+38 (0XX) XXX-XX-XX" phone numbers, and stripping everything except ASCII
 * digits.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ComponentsCommon.Utility
{
    public static class StringExtensions
    {
        public static T? ToNullable<T>(this string s)
          where T : struct
        {
            T? result = new T?();
            // Null, empty or whitespace-only strings give null. Otherwise Convert.ChangeType
            // parses with invariant culture, so "1.5" becomes 1.5 for double, and unparsable text
            // throws instead of returning null.
            if (!string.IsNullOrEmpty(s) && s.Trim().Length > 0)
                result = (T?)Convert.ChangeType((object)s, typeof(T), (IFormatProvider)CultureInfo.InvariantCulture);
            return result;
        }

        /// <summary>
        /// Example: "0501234567" loses its leading 0 and becomes "+38 (050) 123-45-67".
        /// "380501234567380671112233" gives "+38 (050) 123-45-67; +38 (067) 111-22-33". Short input
        /// still returns true with a partial number, e.g. "123" gives "+38 (012) 3".
        /// </summary>
        public static bool TryFormatPhoneNumber(this string source, out string result)
        {
            result = string.Empty;

            if (string.IsNullOrWhiteSpace(source))
            {
                return false;
            }

            // Only digits are kept, so spaces, brackets and dashes in the input are ignored. Text
            // with no digits returns false and leaves result empty.
            string unformatedPhone = string.Join("", source.Where(c => char.IsDigit(c)));

            if (unformatedPhone.Length == 0)
            {
                return false;
            }

            var builder = new StringBuilder();

            try
            {
                // Each pass emits one number. It drops a leading 38 or else 8, then a 0, and takes
                // up to 2 operator digits followed by 3, 2 and 2 subscriber digits. Every pass
                // consumes input, so the loop ends.
                while (unformatedPhone.Length > 0)
                {
                    var sb = new StringBuilder();
                    sb.Append("+38 (0");

                    if (unformatedPhone.StartsWith("38"))
                    {
                        unformatedPhone = unformatedPhone.Substring(2, unformatedPhone.Length - 2);
                    }
                    else if (unformatedPhone.StartsWith("8"))
                    {
                        unformatedPhone = unformatedPhone.Substring(1, unformatedPhone.Length - 1);
                    }

                    if (unformatedPhone.StartsWith("0"))
                    {
                        unformatedPhone = unformatedPhone.Substring(1, unformatedPhone.Length - 1);
                    }

                    //код оператора
                    if (unformatedPhone.Length >= 2)
                    {
                        sb.Append(unformatedPhone.Substring(0, 2));

                        unformatedPhone = unformatedPhone.Substring(2, unformatedPhone.Length - 2);
                    }
                    else
                    {
                        sb.Append(unformatedPhone.Substring(0));
                        unformatedPhone = string.Empty;
                    }

                    sb.Append(") ");

                    //номер телефона без кода страны и оператора
                    if (unformatedPhone.Length >= 3)
                    {
                        sb.Append(unformatedPhone.Substring(0, 3));

                        unformatedPhone = unformatedPhone.Substring(3, unformatedPhone.Length - 3);
                    }
                    else
                    {
                        sb.Append(unformatedPhone.Substring(0));
                        unformatedPhone = string.Empty;
                    }

                    if (unformatedPhone.Length >= 2)
                    {
                        sb.Append("-");
                        sb.Append(unformatedPhone.Substring(0, 2));

                        unformatedPhone = unformatedPhone.Substring(2, unformatedPhone.Length - 2);
                    }
                    else
                    {
                        sb.Append(unformatedPhone.Substring(0));
                        unformatedPhone = string.Empty;
                    }

                    if (unformatedPhone.Length >= 2)
                    {
                        sb.Append("-");
                        sb.Append(unformatedPhone.Substring(0, 2));

                        unformatedPhone = unformatedPhone.Substring(2, unformatedPhone.Length - 2);
                    }
                    else
                    {
                        sb.Append(unformatedPhone.Substring(0));
                        unformatedPhone = string.Empty;
                    }

                    // "; " is added only when digits remain, so there is never a trailing
                    // separator.
                    if (unformatedPhone.Length > 0)
                    {
                        sb.Append("; ");
                    }

                    builder.Append(sb.ToString());
                }

                result = builder.ToString();
            }
            catch
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Keeps only ASCII 0-9, unlike the char.IsDigit filter above, which also accepts other
        /// Unicode digits. A null input throws.
        /// </summary>
        public static string NumbersString(this string str)
        {
            return Regex.Replace(str, "[^0-9]", "");
        }
    }
}
