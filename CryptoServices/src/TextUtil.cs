/*
 * Transliterates text between Cyrillic and Latin letters, and also provides string-to-byte
 * extension methods. ConvertLatinPassport checks that a value looks like letters followed by six
 * digits. It sends two-letter series straight to ConvertLatinToCyrillic, and longer series first
 * through ConvertLatinPassportEx, which replaces multi-letter Latin clusters before handing the
 * rest to ConvertLatinToCyrillic. Each transliteration method builds its lookup table on every
 * call, so no state is shared between calls. The GetBytes overloads all end in one helper that
 * sizes and fills the byte array.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace CryptoServices;
    public static class TextUtil
    {
        /// <summary>
        /// Uppercases the input and then replaces each character through the map. Characters
        /// without an entry, such as digits, spaces or Latin letters, are copied as they are. Null
        /// or empty input gives an empty string. Example: "Щука" becomes "ЩУКА", then
        /// "Shch"+"U"+"K"+"A", giving "ShchUKA", so multi-letter results keep their mixed case.
        /// </summary>
        public static string ConvertCyrillicToLatin(string strUkr)
        {
            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(strUkr))
            {
                strUkr = strUkr.ToUpper();
                Dictionary<string, string> Map = new Dictionary<string, string>();

                Map.Add("Ё", "E");
                Map.Add("Э", "E");
                Map.Add("Й", "Y");
                Map.Add("Ц", "Ts");
                Map.Add("У", "U");
                Map.Add("К", "K");
                Map.Add("Е", "E");
                Map.Add("Н", "N");
                Map.Add("Г", "H");
                Map.Add("Ґ", "G");
                Map.Add("Ш", "Sh");
                Map.Add("Щ", "Shch");
                Map.Add("З", "Z");
                Map.Add("Х", "Kh");
                // Hard and soft signs map to an empty string, so they disappear from the output
                // and the result can be shorter than the input.
                Map.Add("Ъ", "");
                Map.Add("Ф", "F");
                Map.Add("Ы", "I");
                Map.Add("В", "V");
                Map.Add("А", "A");
                Map.Add("П", "P");
                Map.Add("Р", "R");
                Map.Add("О", "O");
                Map.Add("Л", "L");
                Map.Add("Д", "D");
                Map.Add("Ж", "Zh");
                Map.Add("Я", "Ya");
                Map.Add("Ч", "Ch");
                Map.Add("С", "S");
                Map.Add("М", "M");
                Map.Add("И", "Y");
                Map.Add("Т", "T");
                Map.Add("Ь", "");
                Map.Add("Б", "B");
                Map.Add("Ю", "Yu");

                Map.Add("Ї", "Yi");
                Map.Add("І", "I");
                Map.Add("Є", "Ye");

                for (int i = 0; i < strUkr.Length; i++)
                {
                    string sVal;
                    // Keys are single characters, so each character is looked up on its own and a
                    // result can be several letters long.
                    if (Map.TryGetValue(strUkr[i].ToString(), out sVal))
                        sb.Append(sVal);
                    else
                        sb.Append(strUkr[i]);
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Returns the input unchanged unless all of it is 2 to 8 ASCII letters followed by exactly
        /// six digits. Example: "AB123456" goes straight to the letter map and gives "АБ123456".
        /// "SHCH123456" has more than two letters, so it goes through ConvertLatinPassportEx.
        /// </summary>
        public static string ConvertLatinPassport(string str)
        {
            if(!string.IsNullOrEmpty(str))
            {
                if(System.Text.RegularExpressions.Regex.IsMatch(str, "^[a-zA-Z]{2,8}[0-9]{6}$"))
                {
                    if(System.Text.RegularExpressions.Regex.IsMatch(str, "^[a-zA-Z]{2}[0-9]{6}$"))
                    {
                        return ConvertLatinToCyrillic(str);
                    }
                    else
                        return ConvertLatinPassportEx(str);
                }
            }
            return str;
        }

        /// <summary>
        /// Only clusters at the start or right after the first character are replaced, because
        /// every pattern is anchored with ^. All-uppercase input uses uppercase patterns, and any
        /// other casing uses capitalised patterns. The two branches cover different clusters: ZGH,
        /// IU and IA only in uppercase, and Ye and Yi only in mixed case. Input is not null-checked
        /// before Trim.
        /// </summary>
        public static string ConvertLatinPassportEx(string str)
        {
            string strOK = str.Trim();
            if (strOK == strOK.ToUpper())
            {
                // SHCH is tried before SH and CH. If SH ran first, "SHCH" would become "ШCH" and
                // then "ШЧ" instead of "Щ".
                strOK = Regex.Replace(strOK, "^SHCH", "Щ");
                strOK = Regex.Replace(strOK, "^ZGH", "ЗГ");
                strOK = Regex.Replace(strOK, "^ZH", "Ж");
                strOK = Regex.Replace(strOK, "^SH", "Ш");
                strOK = Regex.Replace(strOK, "^KH", "Х");
                strOK = Regex.Replace(strOK, "^TS", "Ц");
                strOK = Regex.Replace(strOK, "^CH", "Ч");
                strOK = Regex.Replace(strOK, "^YU", "Ю");
                strOK = Regex.Replace(strOK, "^YA", "Я");
                // The (.) forms catch a cluster starting at the second character and keep the
                // first character through $1. Example: "TSKH123456" becomes "ЦKH123456" by ^TS,
                // then "ЦХ123456" by ^(.)KH.
                strOK = Regex.Replace(strOK, "^(.)SHCH", "$1Щ");
                strOK = Regex.Replace(strOK, "^(.)ZGH", "$1ЗГ");
                strOK = Regex.Replace(strOK, "^(.)ZH", "$1Ж");
                strOK = Regex.Replace(strOK, "^(.)SH", "$1Ш");
                strOK = Regex.Replace(strOK, "^(.)KH", "$1Х");
                strOK = Regex.Replace(strOK, "^(.)TS", "$1Ц");
                strOK = Regex.Replace(strOK, "^(.)CH", "$1Ч");
                strOK = Regex.Replace(strOK, "^(.)YU", "$1Ю");
                strOK = Regex.Replace(strOK, "^(.)YA", "$1Я");
                strOK = Regex.Replace(strOK, "^(.)IU", "$1Ю");
                strOK = Regex.Replace(strOK, "^(.)IA", "$1Я");
            }
            else
            {
                strOK = Regex.Replace(strOK, "^Shch", "Щ");
                strOK = Regex.Replace(strOK, "^Zh", "Ж");
                strOK = Regex.Replace(strOK, "^Sh", "Ш");
                strOK = Regex.Replace(strOK, "^Kh", "Х");
                strOK = Regex.Replace(strOK, "^Ts", "Ц");
                strOK = Regex.Replace(strOK, "^Ch", "Ч");
                strOK = Regex.Replace(strOK, "^Yu", "Ю");
                strOK = Regex.Replace(strOK, "^Ya", "Я");
                strOK = Regex.Replace(strOK, "^Ye", "Є");
                strOK = Regex.Replace(strOK, "^Yi", "Ї");
                strOK = Regex.Replace(strOK, "^(.)Shch", "$1Щ");
                strOK = Regex.Replace(strOK, "^(.)Zh", "$1Ж");
                strOK = Regex.Replace(strOK, "^(.)Sh", "$1Ш");
                strOK = Regex.Replace(strOK, "^(.)Kh", "$1Х");
                strOK = Regex.Replace(strOK, "^(.)Ts", "$1Ц");
                strOK = Regex.Replace(strOK, "^(.)Ch", "$1Ч");
                strOK = Regex.Replace(strOK, "^(.)Yu", "$1Ю");
                strOK = Regex.Replace(strOK, "^(.)Ya", "$1Я");
                strOK = Regex.Replace(strOK, "^(.)Ye", "$1Є");
                strOK = Regex.Replace(strOK, "^(.)Yi", "$1Ї");
            }
            // Cyrillic letters already inserted have no key in the letter map, so they pass
            // through. Only the remaining single Latin letters and digits go through the letter
            // map.
            return ConvertLatinToCyrillic(strOK);
        }

        /// <summary>
        /// Uppercasing first means the result loses the input's case. Latin letters without an
        /// entry (C, J, Q, W, X) stay Latin in the output. H maps to Г and G maps to Ґ.
        /// </summary>
        public static string ConvertLatinToCyrillic(string strEng)
        {
            var sb = new System.Text.StringBuilder();
            if (!string.IsNullOrEmpty(strEng))
            {
                strEng = strEng.ToUpper();
                Dictionary<string, string> Map = new Dictionary<string, string>();
                Map.Add("A", "А");
                Map.Add("B", "Б");
                Map.Add("V", "В");
                Map.Add("H", "Г");
                Map.Add("G", "Ґ");
                Map.Add("D", "Д");
                Map.Add("E", "Е");
                Map.Add("Z", "З");
                Map.Add("Y", "И");
                Map.Add("I", "І");
                Map.Add("K", "К");
                Map.Add("L", "Л");
                Map.Add("M", "М");
                Map.Add("N", "Н");
                Map.Add("O", "О");
                Map.Add("P", "П");
                Map.Add("R", "Р");
                Map.Add("S", "С");
                Map.Add("T", "Т");
                Map.Add("U", "У");
                Map.Add("F", "Ф");
                for (int i = 0; i < strEng.Length; i++)
                {
                    string sVal = string.Empty;
                    if (Map.TryGetValue(strEng[i].ToString(), out sVal))
                    {
                        sb.Append(sVal);
                    }
                    else
                    {
                        sb.Append(strEng[i]);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Encodes with UTF-8. Null or empty strings give null, not an empty array.
        /// </summary>
        public static byte[] GetBytes(this string self)
        {
            return GetSBytesForEncoding(UTF8Encoding.UTF8, self);
        }

        public static byte[] GetBytes(this string self, Encoding encoding)
        {
            return GetSBytesForEncoding(encoding, self);
        }

        /// <summary>
        /// The encoding name is resolved with Encoding.GetEncoding, which throws for a name it does
        /// not recognise.
        /// </summary>
        public static byte[] GetBytes(this string self, string encoding)
        {
            return GetSBytesForEncoding(Encoding.GetEncoding(encoding), self);
        }

        /// <summary>
        /// GetByteCount sizes the array exactly, so the following GetBytes call fills it from index
        /// 0 with the whole string. Callers must check for the null result returned for null or
        /// empty input.
        /// </summary>
        static byte[] GetSBytesForEncoding(Encoding encoding, string s)
        {
            if (string.IsNullOrEmpty(s))
                return null;

            byte[] sbytes = new byte[encoding.GetByteCount(s)];
            encoding.GetBytes(s, 0, s.Length, sbytes, 0);
            return sbytes;
        }
    }
