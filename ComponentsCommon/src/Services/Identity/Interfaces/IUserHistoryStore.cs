/*
 * Per-user history: contact changes by type with a last-change date lookup, sign-in log entries,
 * and password history.
 */
using System.Threading.Tasks;
using System;

namespace ComponentsCommon.Services.Identity.Interfaces
{
  public interface IUserHistoryStore<TUser>
  {
    Task<bool> AddUserChangeHistory(TUser user, UserChangeType changeType, string value);

    Task<DateTime?> GetLastChangeDate(TUser user, UserChangeType changeType);

    Task<bool> SignInLog(TUser user, string ipAddress, string device, string? loginProvider = null);

    Task<bool> AddUserPasswordHistory(TUser user, string password);

    /// <summary>
    /// Returns a nullable date rather than a bool.
    /// </summary>
    Task<DateTime?> ExistUserPasswordInHistory(TUser user, string password);
  }

  /// <summary>
  /// Explicit values start at 1, so zero is not a named member.
  /// </summary>
  public enum UserChangeType
  {
    PhoneNumber = 1,
    Email = 2
  }
}
