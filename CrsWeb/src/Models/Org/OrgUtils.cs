/*
 * Static string checks for organisation and user input. Four tests look for a character of a given
 * class anywhere in the string, and the phone and EDRPOU checks match the whole string. Regex
 * objects for the four substring tests are built once in static fields. The phone and email checks
 * pass the pattern string to static Regex.IsMatch on each call, and IsValidEdrpou does so through
 * its property. The pattern strings are also exposed as properties.
 */
using ComponentsCommon.Validation.Attributes;
using System;
using System.Text.RegularExpressions;
namespace CrsWeb.Models.Org
{
    public static class OrgUtils {

        /// <summary>
        /// Unanchored, so one Latin letter anywhere is enough; "Київ1a" returns true.
        /// </summary>
        public static bool ContainsLatinChar(string str) {
            return regex.IsMatch(str);
        }

        /// <summary>
        /// True when at least one character is not an ASCII digit: "123" is false and "12a" is
        /// true. The empty string is false because + needs one character.
        /// </summary>
        public static bool ContainsNoDigits(string str) {
            return regexNoDigits.IsMatch(str);
        }

        /// <summary>
        /// Matches any single Latin letter or ASCII digit, not both together; "7" alone returns
        /// true.
        /// </summary>
        public static bool ContainsDigitAndLatinChar(string str) {
            return regexLatinAndDigits.IsMatch(str);
        }

        /// <summary>
        /// The Cyrillic range а-я/А-Я excludes і, ї, є and ґ, so "ї" alone returns false while "я"
        /// returns true.
        /// </summary>
        public static bool ContainsCyrilicAndLatinChar(string str) {
            return regexLatinAndCyrilic.IsMatch(str);
        }

        /// <summary>
        /// Anchored. Inside the class, "+-." is a range from '+' to '.', which also admits a comma.
        /// With * the empty string matches, so "" and "+38 (044) 123-45-67" both pass.
        /// </summary>
        public static bool PhoneCheck(string str) {
            return Regex.IsMatch(str, patterPhone);
        }

        /// <summary>
        /// Unanchored, so any address-like substring makes it true. It has no IgnoreCase option, so
        /// letters in the address must be lowercase.
        /// </summary>
        public static bool EMailCheck(string str) {
            return Regex.IsMatch(str, patternEmail);
        }

        /// <summary>
        /// A length of 9 or 10 returns false at once. Otherwise it is true unless the value is two
        /// non-digits followed by 6 to 8 digits. "12345678" gives true and "АБ123456" gives false.
        /// A null argument throws on Length.
        /// </summary>
        public static bool IsJur(string edrpou) {
            if(edrpou.Length == 10 || edrpou.Length == 9) { return false; }
            var regexJur = new Regex("^[^\\d]{2}\\d{6,8}$");
            return !regexJur.IsMatch(edrpou);
        }
        
        /// <summary>
        /// Null or empty returns false before the regex runs, so a blank value never counts as
        /// valid.
        /// </summary>
        public static bool IsValidEdrpou(string edrpou)
        { 
            if (String.IsNullOrEmpty(edrpou))
                return false;
            else
                return Regex.IsMatch(edrpou, PatternEdrpou);
        }

        private static readonly string patternLatin = "[a-zA-Z]+";
        private static readonly string patternNotDigits = "[^0-9]+";
        private static readonly string patternLatinAndDigits = "[a-zA-Z0-9]+";
        private static readonly string patterLatinAndCyrilic = "[a-zA-Zа-яА-Я]+";
        private static readonly string patterPhone = @"^[0-9()+-. ]*$";
        private static readonly string patternEmail = @"[a-z0-9!#$%&'*+/=?^_`{|}~-]+(?:\.[a-z0-9!#$%&'*+/=?^_`{|}~-]+)*@(?:[a-z0-9](?:[a-z0-9-]*[a-z0-9])?\.)+[a-z0-9](?:[a-z0-9-]*[a-z0-9])?";
        private static readonly string patternEdrpou = "^(\\d{8,10}|[ЙЦУКЕНГШЩЗХЇФІВАПРОЛДЖЄЯЧСМИТЬБЮйцукенгшщзхїфівапролджєячсмитьбю]{2}\\d{6})$";

        public static string PatternLatin { get { return patternLatin;} }
        public static string PatternNotDigits { get { return patternNotDigits;} }
        public static string PatternLatinAndDigits { get { return patternLatinAndDigits; } }
        public static string PatterPhone { get { return patterPhone; } }
        public static string PatternEmail { get { return patternEmail;} }
        public static string PatternEdrpou { get { return patternEdrpou; } }

        /// <summary>
        /// Static initialisers run in textual order, so these Regex fields must stay below the
        /// pattern strings. Moved above them, they would receive null and type initialisation would
        /// fail.
        /// </summary>
        private static Regex regex = new Regex(patternLatin);
        private static Regex regexNoDigits = new Regex(patternNotDigits);
        private static Regex regexLatinAndDigits = new Regex(patternLatinAndDigits);
        private static Regex regexLatinAndCyrilic = new Regex(patterLatinAndCyrilic);
    }
}
