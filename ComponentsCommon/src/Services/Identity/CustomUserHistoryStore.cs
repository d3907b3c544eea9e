/*
 * Records per-user history through Dapper on a connection opened from IDb: field changes, sign-ins
 * and password hashes. It also reads back the latest change date and whether a password was used
 * before. Each public method opens its own connection and disposes it when done. Any exception is
 * caught, logged with the user id, and turned into false or null instead of being thrown. Password
 * rows are written with the Identity PasswordHasher, but lookups also accept rows stored as an
 * unsalted SHA-256 hash from EncodePassword, so both kinds of row can sit in one table.
 */
using System;
using System.Data;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ComponentsCommon.Interfaces;
using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;

namespace ComponentsCommon.Services.Identity
{
    public class CustomUserHistoryStore<TUser> : IUserHistoryStore<TUser> where TUser : CustomUser 
                                            
    {
        private readonly ILogger<CustomUserHistoryStore<TUser>> _logger;
        private readonly IDb _db;
        /// <summary>
        /// Built with the default constructor, so hashing uses the PasswordHasher default options;
        /// both HashPassword and VerifyHashedPassword go through this one instance.
        /// </summary>
        private readonly PasswordHasher<TUser> _hasher = new PasswordHasher<TUser>();

        public CustomUserHistoryStore(ILogger<CustomUserHistoryStore<TUser>> logger, IDb db)
        {
            _logger = logger;
            _db = db;
        }
        
        /// <summary>
        /// Зберігається історія зміночнь даних та пароля користувача
        /// </summary>
        public async Task<bool> AddUserChangeHistory(TUser user, UserChangeType changeType, string value)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    // The placeholder text for each name comes from _db.Param, and the anonymous
                    // object's property names supply the matching values; changeType is cast to
                    // short, so the column receives its numeric value.
                    await con.ExecuteAsync(@$"INSERT INTO AppUserChangeHistory (UserId, ChangeType, Value)
                           values ({_db.Param("Id")}, {_db.Param("changeType")}, {_db.Param("value")})",
                        new {Id = user.Id, changeType = (short)changeType, value = value});
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при збереженні історії змін користувача {UserId}", user.Id);
            }

            return false;
        }

        /// <summary>
        /// Отримується дата останньої зміни даних користувача за типом
        /// </summary>
        public async Task<DateTime?> GetLastChangeDate(TUser user, UserChangeType changeType)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    // ExecuteScalar reads only the first column of the first row, and sorting by
                    // changedate descending makes that the most recent date; when no row matches
                    // the result is null.
                    return await con.ExecuteScalarAsync<DateTime?>(
                        @"select a.changedate from appuserchangehistory a 
                where a.userid = :Id and a.changetype = :changeType 
                order by changedate desc",
                        new { Id = user.Id, changeType = changeType }
                    );
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Не вдалося отримати дату останньої зміни даних користувача {UserId}", user.Id);
            }

            return null;
        }

        /// <summary>
        /// Зберігається історія логування користувача
        /// </summary>
        public async Task<bool> SignInLog(TUser user, string ipAddress, string device, string loginProvider = null)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    // A null ipAddress is stored as an empty string, device is cut to its first
                    // 256 characters and loginProvider to its first 128 when longer, while a null
                    // loginProvider stays null.
                    await con.ExecuteAsync(@$"INSERT INTO AppUserSignInLog (UserId, IpAddress, Device, LoginProvider)
                           VALUES ({_db.Param("Id")}, {_db.Param("ipAddress")}, {_db.Param("device")}, {_db.Param("loginProvider")})",
                        new
                        {
                            Id = user.Id, ipAddress = ipAddress ?? string.Empty,
                            device = device.Length > 256 ? device.Substring(0, 256) : device,
                            loginProvider = loginProvider?.Length > 128 ? loginProvider.Substring(0, 128) : loginProvider
                        });
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при збереженні історії авторизації користувача {UserId}", user.Id);
            }

            return false;
        }

        public async Task<bool> AddUserPasswordHistory(TUser user, string password)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    // HashPassword adds a random salt, so hashing the same password twice gives
                    // different strings; that is why the lookup further down verifies each row
                    // instead of comparing text.
                    var passwordhash = _hasher.HashPassword(user, password);
                    await con.ExecuteAsync(@$"insert into appuserpasswordhistory (userid, passwordhash)
                           values ({_db.Param("Id")}, {_db.Param("passwordhash")})",
                        new { Id = user.Id, passwordhash = passwordhash });
                }

                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при збереженні історії змін пароля користувача {UserId}", user.Id);
            }

            return false;
        }

        /// <summary>
        /// Returns the change date of the first stored row that matches the password, or null when
        /// none match, because FirstOrDefault on a value tuple yields a default tuple whose
        /// ChangeDate is null; a matching row with a null date also gives null.
        /// </summary>
        public async Task<DateTime?> ExistUserPasswordInHistory(TUser user, string password)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    // The unsalted hash is computed once before the query and then compared by
                    // string equality with every row of the user, all loaded into memory.
                    var passwordhash = EncodePassword(password, string.Empty);
                    var history = await con.QueryAsync<(string PasswordHash, DateTime? ChangeDate)>(
                        @"select passwordhash, changedate from appuserpasswordhistory a 
                            where a.userid = :Id",
                        new { Id = user.Id }
                    );
                    // записи, збережені раніше без солі, порівнюються з хешем без солі
                    return history.FirstOrDefault(h => h.PasswordHash == passwordhash ||
                        _hasher.VerifyHashedPassword(user, h.PasswordHash, password) != PasswordVerificationResult.Failed).ChangeDate;
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при перевірці наявності запису про зміну пароля користувача {UserId}",
                    user.Id);
            }

            return null;
        }

        /// <summary>
        /// Хеш без солі, яким записи історії користувача зберігалися раніше
        /// </summary>
        string EncodePassword(string pass, string salt)
        {
            // Encoding.Unicode is UTF-16 little-endian with two bytes per character, so the
            // password "ab" gives 4 bytes; with the empty salt passed in, the combined buffer
            // holds only those bytes.
            byte[] bytes = Encoding.Unicode.GetBytes(pass);
            byte[] saltBytes = Encoding.Unicode.GetBytes(salt);
            byte[] saltedBytes = new byte[saltBytes.Length + bytes.Length];

            // Salt bytes go first and password bytes follow, so the hash covers salt then
            // password.
            Buffer.BlockCopy(saltBytes, 0, saltedBytes, 0, saltBytes.Length);
            Buffer.BlockCopy(bytes, 0, saltedBytes, saltBytes.Length, bytes.Length);

            using (var sha = SHA256.Create())
            {
                // SHA-256 yields 32 bytes, which Base64 turns into a 44-character string, the form
                // compared with the stored passwordhash values.
                var result = sha.ComputeHash(saltedBytes);
                return Convert.ToBase64String(result);
            }
        }
    }
}
