/*
 * Persists ASP.NET Core Identity users with Dapper, on top of the IDb abstraction, which opens
 * connections and supplies dialect-specific parameter placeholders and returning clauses. The
 * plain getters and setters only read or change the in-memory TUser, and those changes reach the
 * AppUsers table only when CreateAsync or UpdateAsync writes every column. Role, claim,
 * external-login and token methods instead work directly on AppRoles, AppUserRoles, AppUserClaims,
 * AppUserLogins and AppUserTokens on every call. Every method that touches the database opens its
 * own connection through _db.ConnectAsync and disposes it with using before returning, so the
 * store keeps no state between calls beyond its two injected dependencies.
 */
using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Identity.Models;
using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace ComponentsCommon.Services.Identity.Store
{
    /// <summary>
    /// One generic store serves every Identity store interface listed, for any user type derived
    /// from CustomUser. Its SQL selects into TUser with SELECT *, so the AppUsers columns must map
    /// by name onto TUser's properties.
    /// </summary>
    public class CustomUserStore<TUser> : IUserStore<TUser>, IDisposable,
        IUserEmailStore<TUser>,
        IUserPhoneNumberStore<TUser>,
        IUserTwoFactorStore<TUser>,
        IUserPasswordStore<TUser>,
        IUserSecurityStampStore<TUser>,
        IUserAuthenticatorKeyStore<TUser>,
        IUserLockoutStore<TUser>,
        IUserRoleStore<TUser>,
        IUserClaimStore<TUser>,
        IUserLoginStore<TUser>,
        IUserConfirmation<TUser>
        where TUser : CustomUser
    {
        /// <summary>
        /// Used only by CreateAsync, UpdateAsync and DeleteAsync, which log here before turning
        /// exceptions into failed results.
        /// </summary>
        readonly ILogger<CustomUserStore<TUser>> _logger;
        /// <summary>
        /// Opens each connection and renders parameter placeholders and the returning clause, so
        /// none of the SQL in this class hard-codes a database dialect.
        /// </summary>
        readonly IDb _db;
        /// <summary>
        /// Fixed LoginProvider value for tokens that this store writes for itself, such as the
        /// authenticator key, keeping them apart from tokens stored under external provider names.
        /// </summary>
        private const string InternalLoginProvider = "[AspNetUserStore]";
        /// <summary>
        /// Token Name under which the authenticator key row is kept in AppUserTokens, together with
        /// InternalLoginProvider.
        /// </summary>
        private const string AuthenticatorKeyTokenName = "AuthenticatorKey";

        /// <summary>
        /// Stores the dependencies as given, without null checks, so a missing IDb shows up only on
        /// the first database call.
        /// </summary>
        public CustomUserStore(ILogger<CustomUserStore<TUser>> logger, IDb db)
        {
            _logger = logger;
            _db = db;
        }

        #region IUserStore

        /// <summary>
        /// Id is numeric, and FindByIdAsync parses this string back with long.Parse, so a user with
        /// Id 42 round-trips as "42".
        /// </summary>
        public Task<string> GetUserIdAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.Id.ToString());

        public Task<string> GetUserNameAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.UserName);

        /// <summary>
        /// Like every setter in this class, it only changes the object; the new value is saved only
        /// by a later CreateAsync or UpdateAsync call. Task.FromResult(0) just hands back a
        /// completed task.
        /// </summary>
        public Task SetUserNameAsync(TUser user, string userName, System.Threading.CancellationToken cancellationToken)
        {
            user.UserName = userName;
            return Task.FromResult(0);
        }

        /// <summary>
        /// The normalized value is what FindByNameAsync searches on, so it has to be set before the
        /// user is saved.
        /// </summary>
        public Task<string> GetNormalizedUserNameAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.NormalizedUserName);

        public Task SetNormalizedUserNameAsync(TUser user, string normalizedName, System.Threading.CancellationToken cancellationToken)
        {
            user.NormalizedUserName = normalizedName;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Inserts one AppUsers row from every persisted property of user. All failures, including
        /// a cancelled token (thrown inside the try), are logged and returned as a failed
        /// IdentityResult rather than thrown.
        /// </summary>
        public async Task<IdentityResult> CreateAsync(TUser user, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                using var con = await _db.ConnectAsync(cancellationToken);
                // The user object serves as a template that supplies each property as a parameter
                // of the same name, so the column parameters in the INSERT are bound from the
                // user's properties.
                var param = new DynamicParameters(user);
                // The four flags are also added under the same names as 1 or 0, so EmailConfirmed
                // true is passed as 1 and false as 0 rather than as a boolean value.
                param.Add("EmailConfirmed", user.EmailConfirmed ? 1 : 0);
                param.Add("PhoneNumberConfirmed", user.PhoneNumberConfirmed ? 1 : 0);
                param.Add("TwoFactorEnabled", user.TwoFactorEnabled ? 1 : 0);
                param.Add("LockoutEnabled", user.LockoutEnabled ? 1 : 0);

                // Creating first user.
                if (user.Id > 0)
                {
                    // A positive Id set by the caller is inserted as given. With Id 0 or below,
                    // the else branch lets the database generate the key.
                    await con.ExecuteAsync($@"INSERT INTO AppUsers (Id, UserName, NormalizedUserName, Name, Identifier, Job, Email,
                    NormalizedEmail, EmailConfirmed, PasswordHash, SecurityStamp, ConcurrencyStamp, PhoneNumber, PhoneNumberConfirmed, TwoFactorEnabled, 
                    LockoutEnd, LockoutEnabled, AccessFailedCount, PassDateChange, AcceptDate)
                    VALUES ({_db.Param("Id")}, {_db.Param("UserName")}, {_db.Param("NormalizedUserName")}, {_db.Param("Name")}, {_db.Param("Identifier")}, {_db.Param("Job")}, {_db.Param("Email")},
                    {_db.Param("NormalizedEmail")}, {_db.Param("EmailConfirmed")}, {_db.Param("PasswordHash")}, {_db.Param("SecurityStamp")}, {_db.Param("ConcurrencyStamp")},
                    {_db.Param("PhoneNumber")}, {_db.Param("PhoneNumberConfirmed")}, {_db.Param("TwoFactorEnabled")}, {_db.Param("LockoutEnd")}, {_db.Param("LockoutEnabled")}, {_db.Param("AccessFailedCount")}, {_db.Param("PassDateChange")}, {_db.Param("AcceptDate")})", param);
                }
                else
                {
                    // Replaces the template's Id with an output parameter of type Int64, which the
                    // clause produced by _db.Returning("Id") fills with the generated key.
                    param.Add("Id", dbType: DbType.Int64, direction: ParameterDirection.Output);
                    await con.ExecuteAsync($@"INSERT INTO AppUsers (UserName, NormalizedUserName, Name, Identifier, Job, Email,
                    NormalizedEmail, EmailConfirmed, PasswordHash, SecurityStamp, ConcurrencyStamp, PhoneNumber, PhoneNumberConfirmed, TwoFactorEnabled, 
                    LockoutEnd, LockoutEnabled, AccessFailedCount, PassDateChange, AcceptDate)
                    VALUES ({_db.Param("UserName")}, {_db.Param("NormalizedUserName")}, {_db.Param("Name")}, {_db.Param("Identifier")}, {_db.Param("Job")}, {_db.Param("Email")},
                    {_db.Param("NormalizedEmail")}, {_db.Param("EmailConfirmed")}, {_db.Param("PasswordHash")}, {_db.Param("SecurityStamp")}, {_db.Param("ConcurrencyStamp")},
                    {_db.Param("PhoneNumber")}, {_db.Param("PhoneNumberConfirmed")}, {_db.Param("TwoFactorEnabled")}, {_db.Param("LockoutEnd")}, {_db.Param("LockoutEnabled")}, {_db.Param("AccessFailedCount")}, {_db.Param("PassDateChange")}, {_db.Param("AcceptDate")})
                    {_db.Returning("Id")}", param);

                    // Copies the generated key back into the user, so later role, claim, login or
                    // token calls write rows with the real UserId instead of 0.
                    user.Id = param.Get<long>("Id");
                }

                // Success is returned only after the INSERT completes without an exception.
                return IdentityResult.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while creating user {UserName}", user.UserName);
                // The caller sees only this generic description; the actual exception is available
                // only in the log entry written above.
                return IdentityResult.Failed(new IdentityError() { Description = "Error while creating user" });
            }
        }

        /// <summary>
        /// Overwrites every persisted AppUsers column with the in-memory values, which is how the
        /// changes made by all the setter methods reach the database.
        /// </summary>
        public async Task<IdentityResult> UpdateAsync(TUser user, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                using var con = await _db.ConnectAsync(cancellationToken);
                // The boolean flags are added as 1 or 0 exactly as in CreateAsync, so both methods
                // store the same representation.
                var param = new DynamicParameters(user);
                param.Add("EmailConfirmed", user.EmailConfirmed ? 1 : 0);
                param.Add("PhoneNumberConfirmed", user.PhoneNumberConfirmed ? 1 : 0);
                param.Add("TwoFactorEnabled", user.TwoFactorEnabled ? 1 : 0);
                param.Add("LockoutEnabled", user.LockoutEnabled ? 1 : 0);

                // The row is matched on Id alone, and the number of affected rows is not
                // inspected, so Success is returned whether or not a row with that Id exists.
                await con.ExecuteAsync($@"UPDATE AppUsers SET
                            Name = {_db.Param("Name")},
                            Identifier = {_db.Param("Identifier")},
                            Job = {_db.Param("Job")},
                            UserName = {_db.Param("UserName")},
                            NormalizedUserName = {_db.Param("NormalizedUserName")},
                            Email = {_db.Param("Email")},
                            NormalizedEmail = {_db.Param("NormalizedEmail")},
                            EmailConfirmed = {_db.Param("EmailConfirmed")},
                            PasswordHash = {_db.Param("PasswordHash")},
                            SecurityStamp = {_db.Param("SecurityStamp")},
                            ConcurrencyStamp = {_db.Param("ConcurrencyStamp")},
                            PhoneNumber = {_db.Param("PhoneNumber")},
                            PhoneNumberConfirmed = {_db.Param("PhoneNumberConfirmed")},
                            TwoFactorEnabled = {_db.Param("TwoFactorEnabled")},
                            LockoutEnd = {_db.Param("LockoutEnd")},
                            LockoutEnabled = {_db.Param("LockoutEnabled")},
                            AccessFailedCount = {_db.Param("AccessFailedCount")},
                            PassDateChange = {_db.Param("PassDateChange")},
                            AcceptDate = {_db.Param("AcceptDate")}
                            WHERE Id = {_db.Param("Id")}", param);
                // Success is returned only when the UPDATE statement itself did not throw.
                return IdentityResult.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while updating user {UserName}", user.UserName);
                return IdentityResult.Failed(new IdentityError() { Description = "Error while updating user" });
            }
        }

        /// <summary>
        /// Removes only the AppUsers row; this method issues no deletes against the role, claim,
        /// login or token tables.
        /// </summary>
        public async Task<IdentityResult> DeleteAsync(TUser user, System.Threading.CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                // Cancellation and database errors are both caught below and reported as a failed
                // IdentityResult.
                using var con = await _db.ConnectAsync(cancellationToken);

                // Deleting user
                await con.ExecuteAsync("DELETE FROM AppUsers WHERE Id = " + _db.Param("Id"), user);

                // The deletion is logged at information level only after the DELETE has run
                // without throwing.
                _logger.LogInformation("Delete user {UserName}", user.UserName);
                return IdentityResult.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while deleting user {UserName}", user.UserName);
                return IdentityResult.Failed(new IdentityError() { Description = "Error while deleting user" });
            }
        }

        /// <summary>
        /// Returns null when no row matches and throws if more than one does. long.Parse runs
        /// outside any try, so a non-numeric id such as "abc" throws FormatException to the caller.
        /// </summary>
        public async Task<TUser> FindByIdAsync(string userId, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            // The anonymous object binds the parsed number under the name userId, matching the
            // placeholder produced by _db.Param("userId").
            return await con.QuerySingleOrDefaultAsync<TUser>($@"SELECT * FROM AppUsers
                    WHERE Id = {_db.Param("userId")}", new { userId = long.Parse(userId) });
        }

        /// <summary>
        /// Compares against the NormalizedUserName column, so the caller must pass an already
        /// normalized name. Returns null when nothing matches and throws when two rows share the
        /// value.
        /// </summary>
        public async Task<TUser> FindByNameAsync(string normalizedUserName, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var con = await _db.ConnectAsync(cancellationToken);
            return await con.QuerySingleOrDefaultAsync<TUser>($@"SELECT * FROM AppUsers
                    WHERE NormalizedUserName = {_db.Param("normalizedUserName")}", new { normalizedUserName });
        }
        #endregion IUserStore

        #region IUserEmailStore

        /// <summary>
        /// Changes only the in-memory email; NormalizedEmail is a separate property that has to be
        /// set too, through SetNormalizedEmailAsync, before saving.
        /// </summary>
        public Task SetEmailAsync(TUser user, string email, System.Threading.CancellationToken cancellationToken)
        {
            user.Email = email;
            return Task.FromResult(0);
        }

        public Task<string> GetEmailAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.Email);

        public Task<bool> GetEmailConfirmedAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.EmailConfirmed);

        /// <summary>
        /// The confirmation flag is read by IsConfirmedAsync below, and is stored as 1 or 0 on the
        /// next create or update.
        /// </summary>
        public Task SetEmailConfirmedAsync(TUser user, bool confirmed, System.Threading.CancellationToken cancellationToken)
        {
            user.EmailConfirmed = confirmed;
            return Task.FromResult(0);
        }

        /// <summary>
        /// Matches on NormalizedEmail and uses QuerySingleOrDefault, so it returns null for no
        /// match and throws InvalidOperationException if two users share the same normalized email.
        /// </summary>
        public async Task<TUser> FindByEmailAsync(string normalizedEmail, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            return await con.QuerySingleOrDefaultAsync<TUser>($@"SELECT * FROM AppUsers
                       WHERE NormalizedEmail = {_db.Param("normalizedEmail")}", new { normalizedEmail });
        }

        public Task<string> GetNormalizedEmailAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.NormalizedEmail);

        /// <summary>
        /// Stored by the next CreateAsync or UpdateAsync, and FindByEmailAsync can only find the
        /// user by this value after that save.
        /// </summary>
        public Task SetNormalizedEmailAsync(TUser user, string normalizedEmail, System.Threading.CancellationToken cancellationToken)
        {
            user.NormalizedEmail = normalizedEmail;
            return Task.FromResult(0);
        }
        #endregion IUserEmailStore

        #region IUserPhoneNumberStore

        /// <summary>
        /// Only the object changes; the phone number is written to the database by the next
        /// UpdateAsync.
        /// </summary>
        public Task SetPhoneNumberAsync(TUser user, string phoneNumber, System.Threading.CancellationToken cancellationToken)
        {
            user.PhoneNumber = phoneNumber;
            return Task.FromResult(0);
        }

        public Task<string> GetPhoneNumberAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.PhoneNumber);

        public Task<bool> GetPhoneNumberConfirmedAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.PhoneNumberConfirmed);

        /// <summary>
        /// The flag is the first thing IsConfirmedAsync checks, before falling back to the email
        /// flag.
        /// </summary>
        public Task SetPhoneNumberConfirmedAsync(TUser user, bool confirmed, System.Threading.CancellationToken cancellationToken)
        {
            user.PhoneNumberConfirmed = confirmed;
            return Task.FromResult(0);
        }
        #endregion IUserPhoneNumberStore

        #region IUserTwoFactorStore

        /// <summary>
        /// Changes only the in-memory flag, which is stored as 1 or 0 by the next create or update.
        /// </summary>
        public Task SetTwoFactorEnabledAsync(TUser user, bool enabled, System.Threading.CancellationToken cancellationToken)
        {
            user.TwoFactorEnabled = enabled;
            return Task.FromResult(0);
        }

        public Task<bool> GetTwoFactorEnabledAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.TwoFactorEnabled);
        #endregion IUserTwoFactorStore

        #region IUserPasswordStore

        /// <summary>
        /// Also stamps PassDateChange with local time (DateTime.Now, not UTC), so both values are
        /// saved together by the next UpdateAsync.
        /// </summary>
        public Task SetPasswordHashAsync(TUser user, string passwordHash, System.Threading.CancellationToken cancellationToken)
        {
            user.PasswordHash = passwordHash;
            user.PassDateChange = DateTime.Now;
            return Task.FromResult(0);
        }

        public Task<string> GetPasswordHashAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.PasswordHash);

        /// <summary>
        /// Only a null hash counts as having no password; an empty string still returns true.
        /// </summary>
        public Task<bool> HasPasswordAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.PasswordHash != null);
        #endregion IUserPasswordStore

        #region IUserSecurityStampStore

        /// <summary>
        /// Held only on the object until the next create or update writes the SecurityStamp column.
        /// </summary>
        public Task SetSecurityStampAsync(TUser user, string stamp, System.Threading.CancellationToken cancellationToken)
        {
            user.SecurityStamp = stamp;
            return Task.FromResult(0);
        }

        public Task<string> GetSecurityStampAsync(TUser user, System.Threading.CancellationToken cancellationToken)
           => Task.FromResult(user.SecurityStamp);
        #endregion IUserSecurityStampStore

        #region IUserAuthenticatorKeyStore

        /// <summary>
        /// Looks up one token row by the triple UserId, LoginProvider and Name. Returns null when
        /// no row exists and throws if more than one row matches.
        /// </summary>
        protected async Task<IdentityUserToken<long>> FindTokenAsync(TUser user, string loginProvider, string name, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var con = await _db.ConnectAsync(cancellationToken);
            return await con.QuerySingleOrDefaultAsync<IdentityUserToken<long>>($@"SELECT * FROM AppUserTokens
                    WHERE UserId = {_db.Param("UserId")} AND LoginProvider = {_db.Param("loginProvider")} AND Name = {_db.Param("name")}",
                new { UserId = user.Id, loginProvider, name });
        }

        /// <summary>
        /// Inserts the row as given, with no existence check; SetTokenAsync calls it only after
        /// FindTokenAsync returned null. ConnectAsync is called without a cancellation token here.
        /// </summary>
        protected async Task AddUserTokenAsync(IdentityUserToken<long> token)
        {
            using var con = await _db.ConnectAsync();
            // Dapper binds UserId, LoginProvider, Name and Value from the token's properties of
            // the same names.
            var param = new DynamicParameters(token);
            await con.ExecuteAsync($@"INSERT INTO AppUserTokens (UserId, LoginProvider, Name, Value)
                    VALUES ({_db.Param("UserId")}, {_db.Param("LoginProvider")}, 
                    {_db.Param("Name")}, {_db.Param("Value")})", param);
        }

        /// <summary>
        /// Builds the token in memory only; nothing is saved until it is passed to
        /// AddUserTokenAsync.
        /// </summary>
        protected IdentityUserToken<long> CreateUserToken(TUser user, string loginProvider, string name, string value)
        {
            return new IdentityUserToken<long>
            {
                UserId = user.Id,
                LoginProvider = loginProvider,
                Name = name,
                Value = value
            };
        }

        /// <summary>
        /// Sets the token value for a particular user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="loginProvider">The authentication provider for the token.</param>
        /// <param name="name">The name of the token.</param>
        /// <param name="value">The value of the token.</param>
        /// <param name="cancellationToken">The <see cref="System.Threading.CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
        /// <returns>The <see cref="System.Threading.Tasks.Task"/> that represents the asynchronous operation.</returns>
        public async Task SetTokenAsync(TUser user, string loginProvider, string name, string value, System.Threading.CancellationToken cancellationToken)
        {
            // Cancellation is checked before the null check, so a cancelled call with a null user
            // throws OperationCanceledException instead of ArgumentNullException.
            cancellationToken.ThrowIfCancellationRequested();
            if (user == null) throw new ArgumentNullException(nameof(user));

            // Works as an upsert: the lookup decides between inserting a new row and updating the
            // existing row's Value.
            var token = await FindTokenAsync(user, loginProvider, name, cancellationToken).ConfigureAwait(false);
            if (token == null)
            {
                // A missing row is inserted with the given value, which may itself be null.
                await AddUserTokenAsync(CreateUserToken(user, loginProvider, name, value)).ConfigureAwait(false);
            }
            else
            {
                // Setting Value on the row that was found lets the token object alone supply both
                // the new value and the three key columns to the UPDATE.
                token.Value = value;
                using var con = await _db.ConnectAsync(cancellationToken).ConfigureAwait(false);
                await con.ExecuteAsync($@"UPDATE AppUserTokens SET Value = {_db.Param("Value")}
                    WHERE UserId = {_db.Param("UserId")} AND LoginProvider = {_db.Param("LoginProvider")} AND Name = {_db.Param("Name")}",
                    new DynamicParameters(token)).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Returns the token value.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="loginProvider">The authentication provider for the token.</param>
        /// <param name="name">The name of the token.</param>
        /// <param name="cancellationToken">The <see cref="System.Threading.CancellationToken"/> used to propagate notifications that the operation should be canceled.</param>
        /// <returns>The <see cref="System.Threading.Tasks.Task"/> that represents the asynchronous operation.</returns>
        public async Task<string> GetTokenAsync(TUser user, string loginProvider, string name, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            if (user == null) throw new ArgumentNullException(nameof(user));

            // A missing row gives null rather than an exception, so callers cannot tell an absent
            // token from a stored null value.
            var entry = await FindTokenAsync(user, loginProvider, name, cancellationToken).ConfigureAwait(false);
            return entry?.Value;
        }

        /// <summary>
        /// Saves the authenticator key as an ordinary token under the internal provider and fixed
        /// name, written straight to AppUserTokens, unlike the user properties, which wait for
        /// UpdateAsync.
        /// </summary>
        public Task SetAuthenticatorKeyAsync(TUser user, string key, System.Threading.CancellationToken cancellationToken)
            => SetTokenAsync(user, InternalLoginProvider, AuthenticatorKeyTokenName, key, cancellationToken);

        /// <summary>
        /// Returns null when no authenticator key has been stored yet for the user.
        /// </summary>
        public Task<string> GetAuthenticatorKeyAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => GetTokenAsync(user, InternalLoginProvider, AuthenticatorKeyTokenName, cancellationToken);
        #endregion IUserAuthenticatorKeyStore

        #region IUserLockoutStore

        /// <summary>
        /// Returns the in-memory value, which is only as current as the last load of the user from
        /// AppUsers.
        /// </summary>
        public Task<DateTimeOffset?> GetLockoutEndDateAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.LockoutEnd);

        /// <summary>
        /// Saved to the LockoutEnd column by the next UpdateAsync; null means no lockout end is
        /// set.
        /// </summary>
        public Task SetLockoutEndDateAsync(TUser user, DateTimeOffset? lockoutEnd, System.Threading.CancellationToken cancellationToken)
        {
            user.LockoutEnd = lockoutEnd;
            return Task.CompletedTask;
        }

        /// <summary>
        /// Increments in memory and returns the new count, so 2 becomes 3 and 3 is returned.
        /// Nothing is saved until UpdateAsync runs.
        /// </summary>
        public Task<int> IncrementAccessFailedCountAsync(TUser user, System.Threading.CancellationToken cancellationToken)
        {
            user.AccessFailedCount++;
            return Task.FromResult(user.AccessFailedCount);
        }

        /// <summary>
        /// Sets the count to zero on the object only; the database keeps the old count until the
        /// user is updated.
        /// </summary>
        public Task ResetAccessFailedCountAsync(TUser user, System.Threading.CancellationToken cancellationToken)
        {
            user.AccessFailedCount = 0;
            return Task.CompletedTask;
        }

        public Task<int> GetAccessFailedCountAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.AccessFailedCount);

        public Task<bool> GetLockoutEnabledAsync(TUser user, System.Threading.CancellationToken cancellationToken)
            => Task.FromResult(user.LockoutEnabled);

        /// <summary>
        /// Stored as 1 or 0 in the LockoutEnabled column on the next create or update.
        /// </summary>
        public Task SetLockoutEnabledAsync(TUser user, bool enabled, System.Threading.CancellationToken cancellationToken)
        {
            user.LockoutEnabled = enabled;
            return Task.CompletedTask;
        }
        #endregion IUserLockoutStore

        #region IUserRoleStore

        /// <summary>
        /// Creates the role if it does not exist, then links the user to it at most once. Unlike
        /// the user setters, everything here is written to the database immediately.
        /// </summary>
        public async Task AddToRoleAsync(TUser user, string roleName, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            // Uppercases with the current culture, so "admin" becomes "ADMIN"; a null roleName
            // throws NullReferenceException here.
            var normalizedName = roleName.ToUpper();
            // The nullable result is null when no role has this normalized name, which selects the
            // creation branch below.
            var roleId = await con.ExecuteScalarAsync<int?>($"SELECT Id FROM AppRoles WHERE NormalizedName = {_db.Param("normalizedName")}", new { normalizedName });

            // Add role if doesn't exist
            if (roleId == null)
            {
                // The role keeps the caller's spelling in Name, while NormalizedName holds the
                // uppercased form used by every lookup in this class.
                await con.ExecuteAsync($"INSERT INTO AppRoles(Name, NormalizedName) VALUES({_db.Param("roleName")}, {_db.Param("normalizedName")})",
                    new { roleName, normalizedName });
                // The new role's Id is read back by normalized name, because the INSERT above does
                // not return the generated key.
                roleId = await con.ExecuteScalarAsync<int?>($"SELECT Id FROM AppRoles WHERE NormalizedName = {_db.Param("normalizedName")}", new { normalizedName });
            }

            // Adding role for new user.
            var userId = user.Id;
            // Counting first means that repeated calls for the same user and role do not add a
            // second link row.
            if (await con.QueryFirstAsync<int>($@"SELECT count(*) FROM AppUserRoles 
                       WHERE UserId = {_db.Param("userId")} and RoleId = {_db.Param("roleId")}", new { userId, roleId }) == 0)
            {
                // Runs the INSERT through QueryAsync; no rows are read back.
                await con.QueryAsync($"INSERT INTO AppUserRoles(UserId, RoleId) VALUES({_db.Param("userId")}, {_db.Param("roleId")})", new { userId, roleId });
            }
        }

        /// <summary>
        /// If the role does not exist, nothing happens and no error is raised; removing a role the
        /// user does not have deletes zero rows.
        /// </summary>
        public async Task RemoveFromRoleAsync(TUser user, string roleName, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            var normalizedName = roleName.ToUpper();
            var roleId = await con.ExecuteScalarAsync<int?>($"SELECT Id FROM AppRoles WHERE NormalizedName = {_db.Param("normalizedName")}", new { normalizedName });

            // Delete role relation.
            if (roleId != null)
            {
                var userId = user.Id;
                await con.ExecuteAsync($@"DELETE FROM AppUserRoles 
                           WHERE UserId = {_db.Param("userId")} AND RoleId = {_db.Param("roleId")}", new { userId, roleId });
            }
        }

        /// <summary>
        /// Returns each linked role's display Name, not its normalized form, and an empty list when
        /// the user has no roles.
        /// </summary>
        public async Task<IList<string>> GetRolesAsync(TUser user, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            var userId = user.Id;
            var queryResults = await con.QueryAsync<string>(@"SELECT r.Name FROM AppRoles r 
                      INNER JOIN AppUserRoles ur ON ur.RoleId = r.Id 
                      WHERE ur.UserId = " + _db.Param("userId"), new { userId });
            return queryResults.AsList();
        }

        /// <summary>
        /// When no role has the given name, roleId is null, and the RoleId comparison against NULL
        /// matches no rows, so the count is 0 and the result is false.
        /// </summary>
        public async Task<bool> IsInRoleAsync(TUser user, string roleName, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            var normalizedName = roleName.ToUpper();
            var roleId = await con.ExecuteScalarAsync<int?>(@"SELECT Id FROM AppRoles 
                       WHERE NormalizedName = " + _db.Param("normalizedName"), new { normalizedName });
            if (roleId == 0) return false;

            var userId = user.Id;
            var matchingRoles = await con.ExecuteScalarAsync<int>(@"SELECT COUNT(*) FROM AppUserRoles 
                       WHERE UserId = " + _db.Param("userId") + " AND RoleId = " + _db.Param("roleId"), new { userId, roleId });
            return matchingRoles > 0;
        }

        /// <summary>
        /// The role name is uppercased the same way as in AddToRoleAsync, and an empty list is
        /// returned for an unknown role or a role with no members.
        /// </summary>
        public async Task<IList<TUser>> GetUsersInRoleAsync(string roleName, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            var normalizedName = roleName.ToUpper();
            var queryResults = await con.QueryAsync<TUser>(@"SELECT u.* FROM AppUsers u 
                       INNER JOIN AppUserRoles ur ON ur.UserId = u.Id 
                       INNER JOIN AppRoles r ON r.Id = ur.RoleId 
                       WHERE r.NormalizedName = " + _db.Param("normalizedName"), new { normalizedName });
            return queryResults.AsList();
        }

        #endregion IUserRoleStore

        #region IUserClaimStore
        /// <summary>
        /// Dapper maps the two selected columns by position into the tuple, and user serves as the
        /// parameter object that supplies Id. Each Claim is rebuilt from its type and value only.
        /// </summary>
        public async Task<IList<Claim>> GetClaimsAsync(TUser user, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            return (await con.QueryAsync<(string Type, string Value)>(@"select c.claimtype, c.claimvalue from appuserclaims c 
                       where c.userid = " + _db.Param("Id"), user)).Select(x => new Claim(x.Type, x.Value)).AsList();
        }

        /// <summary>
        /// All inserts share one transaction, so a failure on any claim rolls back the ones already
        /// inserted and rethrows. An empty sequence commits an empty transaction.
        /// </summary>
        public async Task AddClaimsAsync(TUser user, IEnumerable<Claim> claims, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            using var trn = con.BeginTransaction();
            try
            {
                foreach (var claim in claims)
                {
                    // The Claim's Type and Value properties become parameters, and the user's key
                    // is added under Id.
                    var param = new DynamicParameters(claim);
                    param.Add("Id", user.Id);
                    await con.ExecuteAsync($@"INSERT INTO AppUserClaims (claimtype, claimvalue, userid) 
                               VALUES ({_db.Param("Type")}, {_db.Param("Value")}, {_db.Param("Id")})", param, trn);
                }
                trn.Commit();
            }
            catch
            {
                trn.Rollback();
                throw;
            }
        }

        /// <summary>
        /// Changes every row for this user whose type and value equal the old claim; if none match,
        /// nothing changes and no error is raised.
        /// </summary>
        public async Task ReplaceClaimAsync(TUser user, Claim claim, Claim newClaim, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            // Type and Value come from the old claim and identify the rows, while newtype and
            // newvalue carry the replacement.
            var param = new DynamicParameters(claim);
            param.Add("newtype", newClaim.Type);
            param.Add("newvalue", newClaim.Value);
            param.Add("Id", user.Id);
            await con.ExecuteAsync($@"UPDATE AppUserClaims SET 
                       claimtype = {_db.Param("newtype")}, 
                       claimvalue = {_db.Param("newvalue")} 
                       WHERE claimtype = {_db.Param("Type")} 
                       AND claimvalue = {_db.Param("Value")} 
                       AND userid = {_db.Param("Id")}", param);
        }

        /// <summary>
        /// Deletes every row matching each claim's type and value for the user inside one
        /// transaction; any failure rolls back all of the deletes and rethrows.
        /// </summary>
        public async Task RemoveClaimsAsync(TUser user, IEnumerable<Claim> claims, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            using var trn = con.BeginTransaction();
            try
            {
                foreach (var claim in claims)
                {
                    var param = new DynamicParameters(claim);
                    param.Add("Id", user.Id);

                    await con.ExecuteAsync($@"DELETE FROM AppUserClaims 
                               WHERE claimtype = {_db.Param("Type")} 
                               AND claimvalue = {_db.Param("Value")} 
                               AND userid = {_db.Param("Id")}", param, trn);
                }
                trn.Commit();
            }
            catch
            {
                trn.Rollback();
                throw;
            }
        }

        /// <summary>
        /// The Claim itself is the parameter object, supplying Type and Value. A user holding the
        /// same claim in two rows is returned twice, because the join is not de-duplicated.
        /// </summary>
        public async Task<IList<TUser>> GetUsersForClaimAsync(Claim claim, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            return (await con.QueryAsync<TUser>(@"SELECT u.* FROM AppUsers u
                       INNER JOIN AppUserClaims c on c.userid = u.id
                       WHERE c.claimtype = " + _db.Param("Type") + @" 
                       AND c.claimvalue = " + _db.Param("Value"), claim)).AsList();
        }

        #endregion IUserClaimStore

        #region IUserLoginStore

        /// <summary>
        /// The user's key is added as Id, and the other three columns come from the matching
        /// properties of UserLoginInfo.
        /// </summary>
        public async Task AddLoginAsync(TUser user, UserLoginInfo login, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            var param = new DynamicParameters(login);
            param.Add("Id", user.Id);
            await con.ExecuteAsync($@"INSERT INTO AppUserLogins (UserId, LoginProvider, ProviderKey, ProviderDisplayName)
                           VALUES ({_db.Param("Id")}, {_db.Param("LoginProvider")}, 
                    {_db.Param("ProviderKey")}, {_db.Param("ProviderDisplayName")})", param);
        }

        /// <summary>
        /// The anonymous member user.Id is named Id, which matches the placeholder produced by
        /// _db.Param("Id").
        /// </summary>
        public async Task RemoveLoginAsync(TUser user, string loginProvider, string providerKey, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            await con.ExecuteAsync($@"DELETE FROM AppUserLogins 
                           WHERE UserId = {_db.Param("Id")} 
                           AND LoginProvider = {_db.Param("loginProvider")} 
                           AND ProviderKey = {_db.Param("providerKey")}",
                new { user.Id, loginProvider, providerKey });
        }

        /// <summary>
        /// Dapper builds each UserLoginInfo from the three selected columns; the list is empty when
        /// the user has no external logins.
        /// </summary>
        public async Task<IList<UserLoginInfo>> GetLoginsAsync(TUser user, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            return (await con.QueryAsync<UserLoginInfo>(@"SELECT loginProvider, 
                                  providerKey, 
                                  providerDisplayName 
                           FROM AppUserLogins 
                           WHERE UserId = " + _db.Param("Id") + " ", new { user.Id })).AsList();
        }

        /// <summary>
        /// Because SELECT * spans both joined tables, Dapper fills TUser by column name, and
        /// columns with no matching property are ignored. Returns the first match or null.
        /// </summary>
        public async Task<TUser> FindByLoginAsync(string loginProvider, string providerKey, System.Threading.CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();

            using var con = await _db.ConnectAsync(cancellationToken);
            return await con.QueryFirstOrDefaultAsync<TUser>($@"SELECT * from AppUsers a 
                           INNER JOIN AppUserLogins l on l.UserId = a.Id
                           WHERE l.LoginProvider = {_db.Param("loginProvider")}
                           AND l.ProviderKey = {_db.Param("providerKey")} ", new { loginProvider, providerKey });
        }

        #endregion

        #region IUserConfirmation

        /// <summary>
        /// A user counts as confirmed when the phone number or the email is confirmed. For example,
        /// phone false and email true gives true, and the email check is skipped when the phone is
        /// already confirmed.
        /// </summary>
        public async Task<bool> IsConfirmedAsync(UserManager<TUser> manager, TUser user)
        {
            // Confirm phone number first.
            var isConfirmed = await manager.IsPhoneNumberConfirmedAsync(user).ConfigureAwait(false);
            if (!isConfirmed)
                // If not confirmed, check email.
                isConfirmed = await manager.IsEmailConfirmedAsync(user).ConfigureAwait(false);
            return isConfirmed;
        }
        #endregion

        /// <summary>
        /// Nothing needs releasing, because every method disposes its own connection before
        /// returning.
        /// </summary>
        public void Dispose()
        { }
    }
}
