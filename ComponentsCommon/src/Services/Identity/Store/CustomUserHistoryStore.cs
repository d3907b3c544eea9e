/*
 * Stores per-user history through Dapper as an IUserHistoryStore: change records, sign-in log rows
 * and password hashes. It also reads the latest change date and checks whether a password was used
 * before. Each public method opens a connection from IDb with a using declaration, so the
 * connection is disposed when the try block is left. Any exception is logged with the user id and
 * turned into false or null. New password rows use the Identity PasswordHasher, and lookups also
 * match rows stored as an unsalted SHA-256 hash from EncodePassword.
 */
using System;
using System.Data;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Identity.Interfaces;
using ComponentsCommon.Services.Identity.Models;

using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;

namespace ComponentsCommon.Services.Identity.Store;

public class CustomUserHistoryStore<TUser> : IUserHistoryStore<TUser> where TUser : CustomUser
{
    private readonly ILogger<CustomUserHistoryStore<TUser>> _logger;
    private readonly IDb _db;
    private readonly PasswordHasher<TUser> _hasher = new PasswordHasher<TUser>();

    public CustomUserHistoryStore(ILogger<CustomUserHistoryStore<TUser>> logger, IDb db)
    {
        _logger = logger;
        _db = db;
    }
    
    public async Task<bool> AddUserChangeHistory(TUser user, UserChangeType changeType, string value)
    {
        try
        {
            using var con = await _db.ConnectAsync();
            // The anonymous members take their names from the expressions, so user.Id becomes Id
            // and value stays value, matching the placeholders from _db.Param; changeType is bound
            // as a short.
            await con.ExecuteAsync(
                $"INSERT INTO AppUserChangeHistory (UserId, ChangeType, Value)\n" +
                $"                           values ({_db.Param("Id")}, {_db.Param("changeType")}, {_db.Param("value")})", 
                new {user.Id, changeType = (short)changeType, value});
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при збереженні історії змін користувача {UserId}", user.Id);
        }
        return false;
    }

    public async Task<DateTime?> GetLastChangeDate(TUser user, UserChangeType changeType)
    {
        try
        {
            using var con = await _db.ConnectAsync();
            // Only the first column of the first row is read; sorting by changedate descending
            // makes that the most recent date, and no matching row gives null.
            return await con.ExecuteScalarAsync<DateTime?>(
                    "select a.changedate from appuserchangehistory a \n" +
                "                where a.userid = :Id and a.changetype = :changeType \n" +
                "                order by changedate desc", 
                new {user.Id, changeType});
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Не вдалося отримати дату останньої зміни даних користувача {UserId}", user.Id);
        }
        return null;
    }

    public async Task<bool> SignInLog(TUser user, string? ipAddress, string device, string? loginProvider = null)
    {
        try
        {
            using var con = await _db.ConnectAsync();
            // A null ipAddress becomes an empty string, device is cut to 256 characters and
            // loginProvider to 128 when longer, and a null loginProvider stays null.
            await con.ExecuteAsync(
                $"INSERT INTO AppUserSignInLog (UserId, IpAddress, Device, LoginProvider)\n" +
                $"                           VALUES ({_db.Param("Id")}, {_db.Param("ipAddress")}, {_db.Param("device")}, {_db.Param("loginProvider")})",
                new {user.Id, IpAddress = ipAddress ?? string.Empty, Device = device.Length > 256 ? device[..256] : device, LoginProvider = loginProvider?.Length > 128 ? loginProvider[..128] : loginProvider});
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
            using var con = await _db.ConnectAsync();
            // The salted hash differs on each call for the same password, so later checks must
            // verify each row instead of comparing strings.
            var passwordhash = _hasher.HashPassword(user, password);
            await con.ExecuteAsync(
                $"insert into appuserpasswordhistory (userid, passwordhash)\n" +
                $"                           values ({_db.Param("Id")}, {_db.Param("passwordhash")})", 
                new{user.Id, passwordhash});
            return true;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при збереженні історії змін пароля користувача {UserId}", user.Id);
        }
        return false;
    }

    /// <summary>
    /// Returns the date of the first matching history row, or null when none matches, since the
    /// default value tuple from FirstOrDefault has a null ChangeDate.
    /// </summary>
    public async Task<DateTime?> ExistUserPasswordInHistory(TUser user, string password)
    {
        try
        {
            using var con = await _db.ConnectAsync();
            var passwordhash = EncodePassword(password, String.Empty);
            // All of the user's rows are loaded and tested in memory; the plain equality test runs
            // first, so an unsalted row matches without calling the verifier, and any verifier
            // result other than Failed, including SuccessRehashNeeded, counts as a match.
            var history = await con.QueryAsync<(string PasswordHash, DateTime? ChangeDate)>(
                "select passwordhash, changedate from appuserpasswordhistory a \n" +
                "                            where a.userid = :Id", 
                new{user.Id});
            // записи, сохранённые ранее без соли, сравниваются с хэшем без соли
            return history.FirstOrDefault(h => h.PasswordHash == passwordhash ||
                _hasher.VerifyHashedPassword(user, h.PasswordHash, password) != PasswordVerificationResult.Failed).ChangeDate;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при перевірці наявності запису про зміну пароля користувача {UserId}", user.Id);
        }
        return null;
    }
    
    /// <summary>
    /// Хэш без соли, которым записи истории сохранялись ранее
    /// </summary>
    /// <param name="pass"></param>
    /// <param name="salt"></param>
    /// <returns></returns>
    private static string EncodePassword(string pass, string salt)
    {
        // UTF-16 little-endian gives two bytes per character, so a 3-character password yields 6
        // bytes; with an empty salt, dst holds only these bytes.
        byte[] bytes = Encoding.Unicode.GetBytes(pass);
        byte[] src = Encoding.Unicode.GetBytes(salt);
        byte[] dst = new byte[src.Length + bytes.Length];
        Buffer.BlockCopy(src, 0, dst, 0, src.Length);
        Buffer.BlockCopy(bytes, 0, dst, src.Length, bytes.Length);
        // SHA256.HashData returns 32 bytes, which encode to a 44-character Base64 string.
        byte[] hashBytes = SHA256.HashData(dst);
        return Convert.ToBase64String(hashBytes);
    }
}
