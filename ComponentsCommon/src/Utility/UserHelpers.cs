/*
 * Recognises and formats three kinds of user login: phone numbers, e-mail addresses, and key
 * logins of the form key_<edrpou>_<drfo> built from a signing certificate. BuildKeyLogin creates
 * that form, and the Get* methods split it back on '_'. A value that contains an underscore
 * therefore makes those parsers return null or false. FormatLogin and FormatLoginExt turn a login
 * into text for display.
 */
using ComponentsCommon.Extensions;
using CSPLibNET;
using System;
using System.Linq;
using System.Security.Claims;

namespace ComponentsCommon.Utility
{
    public static class UserHelpers
    {
        private const string _keyPrefix = "key_";

        #region Проверка логина пользователя
        public static bool IsPhoneLogin(string login)
        {
            // Only digits are allowed, with no '+' or spaces. Null and empty logins are not phone
            // logins.
            return !string.IsNullOrEmpty(login) && login.All(char.IsDigit);
        }
        public static bool IsEmailLogin(string login)
        {
            return !string.IsNullOrEmpty(login) && login.Contains('@');
        }
        public static bool IsKeyLogin(string login)
        {
            // Matches key_ anywhere in the login, not only at the start. Callers check for null or
            // empty first because Contains needs an instance.
            return login.Contains(_keyPrefix);
        }
        public static string GetKeyLoginDrfo(string login)
        {
            if (!string.IsNullOrEmpty(login) && IsKeyLogin(login))
            {
                string[] parts = login.Split('_');
                // Exactly three parts are required, e.g. 'key_12345678_1234567890' gives drfo
                // 1234567890.
                if (parts.Length == 3)
                {
                    return parts[2];
                }
            }

            return null;

        }
        public static string GetKeyLoginEdrpou(string login)
        {
            if (!string.IsNullOrEmpty(login) && IsKeyLogin(login))
            {
                string[] parts = login.Split('_');
                if (parts.Length == 3)
                {
                    return parts[1];
                }
            }

            return null;

        }
        public static bool GetKeyLoginData(string login, out string edrpou, out string drfo)
        {
            edrpou = null;
            drfo = null;

            // Both values come from a single split. They stay null, and false is returned, unless
            // the login is a key login with exactly three parts.
            if (!string.IsNullOrEmpty(login) && IsKeyLogin(login))
            {
                string[] parts = login.Split('_');

                if (parts.Length == 3)
                {
                    edrpou = parts[1];
                    drfo = parts[2];
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Создание логина, основанного на ЭЦП (key_ЕГРПОУ_ИНН)
        /// </summary>
        public static string BuildKeyLogin(UACertificateInfo ci)
        {
            // Produces the same layout as the string overload, taking EDRPOU and DRFO from the
            // certificate subject.
            return _keyPrefix + ci.subject.EDRPOU + "_" + ci.subject.DRFO;
        }
        /// <summary>
        /// Создание логина, основанного на ЭЦП (key_ЕГРПОУ_ИНН)
        /// </summary>
        /// <param name="edrpou">ЕГРПОУ в сертификате ключа</param>
        /// <param name="drfo">РНОКПП в сертификате ключа</param>
        public static string BuildKeyLogin(string edrpou, string drfo)
        {
            return _keyPrefix + edrpou + "_" + drfo;
        }
        public static string FormatLogin(string login)
        {
            if (!string.IsNullOrEmpty(login))
            {
                if (IsKeyLogin(login))
                {
                    string[] parts = login.Split("_");
                    if (parts.Length == 3)
                    {
                        // Equal parts that are not a company code mean a personal key, e.g.
                        // key_1234567890_1234567890 gives 'Особистий КЕП (1234567890)'. Different
                        // parts, or equal parts that look like a company code, are shown as an
                        // official key with the drfo.
                        if (parts[1] == parts[2] && !Helpers.IsJur(parts[1]))
                        {
                            return "Особистий КЕП (" + parts[2] + ")";
                        }
                        else
                        {
                            return "Посадовий КЕП (" + parts[2] + ")";
                        }
                    }
                }
                else
                {
                    // Logins that are not e-mail addresses go to TryFormatPhoneNumber. If it
                    // fails, the login is returned unchanged, as is a key login without exactly
                    // three parts.
                    if (!IsEmailLogin(login) && login.TryFormatPhoneNumber(out string res))
                    {
                        return res;
                    }
                }
            }

            return login;
        }

        public static string FormatLoginExt(string login)
        {
            if (!string.IsNullOrEmpty(login))
            {
                if (IsKeyLogin(login))
                {
                    string[] parts = login.Split("_");
                    if (parts.Length == 3)
                    {
                        // Equal parts that look like a company code show only that code. Otherwise
                        // the drfo is shown, with the edrpou on a second line when it differs,
                        // e.g. key_12345678_1234567890 gives 'РНОКПП 1234567890' and then 'ЄДРПОУ
                        // 12345678'.
                        if (parts[1] == parts[2] && Helpers.IsJur(parts[1]))
                        {
                            return "ЄДРПОУ " + parts[1];
                        }
                        else
                        {
                            string res = "РНОКПП " + parts[2];
                            if (parts[1] != parts[2])
                            {
                                res += "\n" + "ЄДРПОУ " + parts[1];
                            }
                            return res;
                        }
                    }
                }
                else
                {
                    if (!IsEmailLogin(login) && login.TryFormatPhoneNumber(out string res))
                    {
                        return res;
                    }
                }
            }

            return login;
        }
        #endregion
    }
}
