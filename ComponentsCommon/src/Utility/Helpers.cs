/*
 * Stateless helpers for several tasks: splitting and shortening names made of surname, name and
 * patronymic; classifying tax identifiers as a person or a company; cleaning and formatting phone
 * numbers; formatting durations and sizes; hashing bytes; guessing the text encoding of an
 * uploaded file; and zipping files. Most members stand alone. GetAbbreviatedFullName builds on
 * ParseFullNameSeparation, OrgNameNormalize on IsPhys, GetHash on ByteArrayHexToHexString, and
 * DetectFileEncoding on IsUTF8Bytes.
 */
using ComponentsCommon.Extensions;
using ComponentsCommon.Models;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.AspNetCore.Http;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ComponentsCommon.Utility
{
    public static class Helpers
    {
        public static (string LastName, string Name, string Patronym) ParseFullNameSeparation(string fullName, out bool isParse)
        {
            isParse = false;

            string lastName = string.Empty, name = string.Empty, patronym = string.Empty;

            // Фамилия Имя Отчество
            var regex = new Regex("(?<LastName>[\\S]{2,20})\\s+(?<Name>[\\S]{2,15})\\s+(?<Patronym>[\\S]{2,15})");
            // The patterns are tried from the most specific to the least. None of them is
            // anchored, so a longer string still matches on its first words that fit. Each token
            // must be 2-20 or 2-15 non-space characters long.
            var match = regex.Match(fullName);

            // Фамилия Имя
            if (!match.Success)
            {
                regex = new Regex("(?<LastName>[\\S]{2,20})\\s+(?<Name>[\\S]{2,15})");
                match = regex.Match(fullName);
            }

            // Фамилия И.О.
            if (!match.Success)
            {
                // Initials form: the surname, then two single characters, each followed by a dot,
                // with no space between them, e.g. 'Aa B.C.'.
                regex = new Regex("(?<LastName>[\\S]{2,20})\\s+(?<Name>[\\S]{1}[\\.])(?<Patronym>[\\S]{1}[\\.])");
                match = regex.Match(fullName);
            }

            if (match.Success)
            {
                // All groups are named, so .NET numbers them 1-3 in pattern order. For the
                // two-word pattern Groups[3] does not exist and has an empty Value, so patronym
                // stays empty.
                lastName = match.Groups[1].Value;
                name = match.Groups[2].Value;
                patronym = match.Groups[3].Value ?? string.Empty;
                isParse = true;
            }

            return (lastName, name, patronym);
        }

        public static string GetAbbreviatedFullName(string fullName)
        {
            bool isParse;
            var (LastName, Name, Patronym) = ParseFullNameSeparation(fullName, out isParse);

            // The name is shortened only when the parsed parts, joined with single spaces, equal
            // the input exactly. Extra words, double spaces or the initials form therefore return
            // fullName unchanged. Example: 'Aa Bb Cc' gives 'Aa B.C.', and 'Aa Bb' gives 'Aa B.'.
            if (isParse && $"{LastName} {Name} {Patronym}".TrimEnd() == fullName)
            {
                string result = LastName + " ";

                if (!string.IsNullOrEmpty(Name))
                {
                    result += $"{Name.Substring(0, 1)}.";
                }

                if (!string.IsNullOrEmpty(Patronym))
                {
                    result += $"{Patronym.Substring(0, 1)}.";
                }

                return result;
            }

            return fullName;
        }

        /// <summary>
        /// Puts 'ФОП ' in front of an organisation name when IsPhys says the tax number belongs to
        /// a person. Blank names, numbers that are not a person's, and names that already start
        /// with ФОП in any letter case are returned as given.
        /// </summary>
        public static string OrgNameNormalize(string s, string tin)
        {
            if (string.IsNullOrWhiteSpace(s))
            {
                return s;
            }

            // ФОП только если ИНН
            if (!IsPhys(tin))
            {
                return s;
            }

            // Если ФОП уже есть впереди, то пропустить
            if (s.IndexOf("ФОП", StringComparison.OrdinalIgnoreCase) == 0)
            {
                return s;
            }

            return "ФОП " + s;
        }

        /// <summary>
        /// The identifier counts as a person's when it has 10 or more characters, has a non-digit
        /// in either of its first two positions, or has 9 characters starting with '0'. Example:
        /// '12345678' gives false, while 'АБ123456' and '1234567890' give true. Null or blank gives
        /// false.
        /// </summary>
        public static bool IsPhys(string tin)
        {
            tin = tin?.Trim();

            if (string.IsNullOrWhiteSpace(tin))
            {
                return false;
            }

            int len = tin.Length;

            if (len >= 10)
            {
                return true;
            }

            // Первые символы не цифры
            if (len >= 1 && tin[0] is < '0' or > '9')
            {
                return true;
            }

            if (len >= 2 && tin[1] is < '0' or > '9')
            {
                return true;
            }

            // Если 9 символов и первый 0, то точно РНОКПП, например: 045123456
            if (len == 9 && tin[0] == '0')
            {
                return true;
            }

            return false;
        }

        public static bool IsJur(string edrpou)
        {
            // Returns true unless the identifier has 9 or 10 characters or consists of two
            // non-digits followed by 6 to 8 digits. An 8-digit code such as '12345678' therefore
            // counts as a company.
            return (edrpou.Length != 10 && edrpou.Length != 9 && !new Regex(@"^[^\d]{2}\d{6,8}$").IsMatch(edrpou));
        }

        public static string ParsePhoneNumber(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return phone;

            // Keeps only the digits, then drops leading zeros and puts back exactly one when 9
            // digits remain. Example: '050 123 45 67' becomes '0501234567', while '+38 050 123 45
            // 67' stays '380501234567'.
            phone = new Regex(@"\D").Replace(phone, string.Empty);

            phone = phone.TrimStart(Convert.ToChar("0"));
            if (phone.Length == 9)
                phone = phone.PadLeft(10, Convert.ToChar("0"));

            return phone;
        }

        public static string FormatPhoneNumber(string phone)
        {
            if (string.IsNullOrEmpty(phone))
                return phone;

            phone = new Regex(@"\D").Replace(phone, string.Empty);

            // Keeps the last ten digits, which drops any country code: '+38 050 123 45 67' becomes
            // '(050)-123-45-67'. Shorter input is padded with zeros on the left, so input with no
            // digits gives '(000)-000-00-00'.
            if (phone.Length > 10)
            {
                phone = phone[^10..];
            }

            if (phone.Length < 10)
            {
                phone = phone.PadLeft(10, Convert.ToChar("0"));
            }

            phone = "(" + phone[..3] + ")-" + phone.Substring(3, 3) + "-" + phone.Substring(6, 2) + "-" + phone.Substring(8, 2);

            return phone;
        }

        public static string FormatTimeDuration(TimeSpan diff)
        {
            // Whole days are added to the hours, so 1 day, 2 h and 5 min prints '26 год. 5 хв.'.
            // Seconds are ignored.
            return string.Format("{0} год. {1} хв.", diff.Days * 24 + diff.Hours, diff.Minutes);
        }

        public static string FormatTimeDuration(int minutes)
        {
            // Splits the minutes into whole hours and leftover whole minutes using decimal
            // division. Example: 90 gives 1.5, so h is 1 and m is 30.
            decimal ld = minutes / new decimal(60);
            decimal h = Math.Truncate(ld);
            decimal m = Math.Truncate((ld - h) * new decimal(60));

            return string.Format("{0} год. {1} хв.", h, m);
        }

        public static string ConvertBytesSize(int bytes)
        {
            string[] suffix = { " Б", " KБ", " MБ", " ГБ", " TБ" };

            if (bytes == 0)
            {
                return bytes.ToString() + suffix[0];
            }

            // place is the whole power of 1024 that fits in bytes. Example: 1536 gives a log ratio
            // of about 1.06, so place is 1 and the result is 1.5 with the suffix KБ. Because an
            // int is at most about 2 GB, place never goes above 3. Zero is handled above because
            // Log(0) is negative infinity.
            int place = Convert.ToInt32(Math.Floor(Math.Log(bytes) / Math.Log(1024)));
            double num = Math.Round(bytes / Math.Pow(1024, place), 2);

            return num.ToString() + suffix[place];
        }

        public static byte[] ComputeMd5Hash(byte[] data, out string hashString)
        {
            byte[] rezData = null;
            hashString = string.Empty;

            // Null data returns null with an empty hashString. Otherwise the method returns the
            // 16-byte MD5 digest, and hashString holds that digest in base64.
            if (data != null)
            {
                using (var md5 = MD5.Create())
                {
                    rezData = md5.ComputeHash(data);
                    hashString = Convert.ToBase64String(rezData);
                }

            }

            return rezData;
        }
        #region File save routing
        /// <summary>
        /// Get data array hash code.
        /// </summary>
        /// <param name="data">data array</param>
        /// <returns>Hash code</returns>
        public static string GetHash(byte[] data)
        {
            string result = null;

            // Null or empty data gives null rather than the hash of zero bytes. Otherwise the
            // result is the SHA-256 digest as 64 lowercase hex characters.
            if (data?.Length > 0)
            {
                using var sha256 = SHA256.Create();

                result = sha256.ComputeHash(data).ByteArrayHexToHexString();
            }

            return result;
        }

        public static string ByteArrayHexToHexString(this byte[] data)
        {
            var hex = new char[]
            {
                '0', '1', '2', '3',
                '4', '5', '6', '7',
                '8', '9', 'a', 'b',
                'c', 'd', 'e', 'f'
            };

            var i = 0;
            var j = 0;
            var l = data?.Length ?? 0;
            var result = new char[l * 2];

            while (i < l)
            {
                var b = data[i++];

                // The high nibble comes first. Example: byte 0xAB gives b/16 = 10, which is 'a',
                // and b%16 = 11, which is 'b'. Null data gives an empty string.
                result[j++] = hex[b / 16];
                result[j++] = hex[b % 16];
            }

            return new string(result, 0, result.Length);
        }
        #endregion

        #region Сжатие данных

        /// <summary>
        /// Reads the whole upload into memory and picks an encoding. Valid UTF-8 or a UTF-8 BOM
        /// gives UTF8, a start of FE FF gives big-endian UTF-16, and a start of FF FE gives
        /// little-endian UTF-16. Anything else gives code page 1251.
        /// </summary>
        public static Encoding DetectFileEncoding(IFormFile data)
        {
            using var ds = data.OpenReadStream();

            var bom1251 = new byte[] { 0xFF, 0xFE, 0x41 };
            var bomBigEnd8 = new byte[] { 0xFE, 0xFF, 0x00 }; // невалидный UTF8
            var bom = new byte[] { 0xEF, 0xBB, 0xBF }; // default UTF 8 BOM

            var codePage = Encoding.GetEncoding(1251);

            var binaryReader = new BinaryReader(ds, System.Text.Encoding.Default);

            // If the stream length does not fit in an int, count stays 0 and nothing is read.
            int.TryParse(ds.Length.ToString(), out int count);
            var bytes = binaryReader.ReadBytes(count);

            // Pure ASCII text passes IsUTF8Bytes, so it is reported as UTF8 rather than 1251.
            if (IsUTF8Bytes(bytes) || bytes[0] == 0xEF && bytes[1] == 0xBB && bytes[2] == 0xBF)
            {
                codePage = Encoding.UTF8;
            }
            else if (bytes[0] == 0xFE && bytes[1] == 0xFF)
            {
                codePage = Encoding.BigEndianUnicode;
            }
            else if (bytes[0] == 0xFF && bytes[1] == 0xFE)
            {
                codePage = Encoding.Unicode;
            }

            return codePage;
        }

        public static bool IsUTF8Bytes(byte[] data)
        {
            // Checks only UTF-8 structure. charByteCounter holds the number of bytes the current
            // character still needs, counting the current one.
            int charByteCounter = 1;
            byte curByte;

            for (int i = 0; i < data.Length; i++)
            {
                curByte = data[i];

                if (charByteCounter == 1)
                {
                    if (curByte >= 0x80)
                    {
                        // Counts the leading 1 bits of the lead byte. The shift happens in byte,
                        // so bits above the eighth are dropped. Example: 0xD0 (110xxxxx) gives 2,
                        // so exactly one continuation byte must follow.
                        while (((curByte <<= 1) & 0x80) != 0)
                        {
                            charByteCounter++;
                        }

                        // A count of 1 means a 10xxxxxx byte sits where a lead byte should be. A
                        // count above 6 is longer than any sequence this check accepts.
                        if (charByteCounter == 1 || charByteCounter > 6)
                        {
                            return false;
                        }
                    }
                }
                else
                {
                    // Every continuation byte must have the form 10xxxxxx.
                    if ((curByte & 0xC0) != 0x80)
                    {
                        return false;
                    }

                    charByteCounter--;
                }
            }

            // Data that ends in the middle of a character leaves the counter above 1, so the check
            // fails.
            return charByteCounter <= 1;
        }

        /// <summary>
        /// Упаковать данные в архив.
        /// </summary>
        /// <param name="fileInfos">Набор данных файлов.</param>
        /// <returns>Архив как массив байт.</returns>
        public static byte[] Packing(IEnumerable<DocFileResult> fileInfos)
        {
            using MemoryStream ms = new MemoryStream();
            using ZipOutputStream zipStream = new ZipOutputStream(ms);

            // Uses maximum compression and turns Zip64 off, so the archive uses only the classic
            // headers.
            zipStream.SetLevel(9);
            zipStream.UseZip64 = UseZip64.Off;

            foreach (DocFileResult fileInfo in fileInfos)
            {
                // Each DocFileResult becomes one entry named FileName that holds the whole
                // FileData. The name is flagged as Unicode so non-Latin file names are kept.
                var entry = new ZipEntry(fileInfo.FileName) { IsUnicodeText = true };
                zipStream.PutNextEntry(entry);
                zipStream.Write(fileInfo.FileData, 0, fileInfo.FileData.Length);
            }

            // Finish writes the central directory, so ms must be read only after that.
            // MemoryStream.ToArray still works after Close.
            zipStream.Finish();
            zipStream.Close();

            var data = ms.ToArray();
            ms.Close();

            return data;
        }

        #endregion
    }
}
