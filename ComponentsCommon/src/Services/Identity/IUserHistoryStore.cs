/*
 * Declares the contract for recording and querying a user's contact changes, sign-ins and
 * passwords, each asynchronously and keyed by the user object.
 */
namespace ComponentsCommon.Services.Identity;

public interface IUserHistoryStore<TUser>
{
    Task<bool> AddUserChangeHistory(TUser user, UserChangeType changeType, string value);
    Task<DateTime?> GetLastChangeDate(TUser user, UserChangeType changeType);
    Task<bool> SignInLog(TUser user, string ipAddress, string device, string? loginProvider = null);
    Task<bool> AddUserPasswordHistory(TUser user, string password);
    /// <summary>
    /// Returns a nullable date rather than a bool, so the result may be null.
    /// </summary>
    Task<DateTime?> ExistUserPasswordInHistory(TUser user, string password);
}
