/*
 * Implements the ASP.NET Core Identity role store with Dapper over the AppRoles table, reached
 * through IDb. Each database call opens its own connection with IDb.ConnectAsync and disposes it
 * at the end. IDb.Param and IDb.Returning supply the parameter and returned-key syntax that is
 * embedded in the SQL text. The write methods catch errors, log them and return a failed
 * IdentityResult, while the find methods let exceptions reach the caller. The name getters and
 * setters only touch the role object, and RoleManager saves such changes through UpdateAsync.
 */
using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Identity.Models;
using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Logging;
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

namespace ComponentsCommon.Services.Identity.Store
{
    /// <summary>
    /// Identity role store over the AppRoles table (Id, Name, NormalizedName).
    /// </summary>
    public class CustomRoleStore<TRole> : IRoleStore<TRole> where TRole : CustomRole
    {
        readonly ILogger<CustomRoleStore<TRole>> _logger;
        readonly IDb _db;

        public CustomRoleStore(ILogger<CustomRoleStore<TRole>> logger, IDb db)
        {
            _logger = logger;
            _db = db;
        }

        public async Task<IdentityResult> CreateAsync(TRole role, CancellationToken cancellationToken)
        {
            try
            {
                // A cancelled token throws inside the try, so it is reported as a failed result
                // rather than as a cancellation. The token is not passed on to the Dapper command.
                cancellationToken.ThrowIfCancellationRequested();
                using var con = await _db.ConnectAsync(cancellationToken);
                var param = new DynamicParameters(new { role.Name, role.NormalizedName });
                // Id is an output parameter that the clause from _db.Returning fills with the
                // generated key.
                param.Add("Id", dbType: DbType.Int32, direction: ParameterDirection.Output);
                await con.ExecuteAsync($@"INSERT INTO AppRoles (Name, NormalizedName)
                    VALUES ({_db.Param("Name")}, {_db.Param("NormalizedName")}) {_db.Returning("Id")}", param);
                // The generated key is copied onto the role, so later UpdateAsync and DeleteAsync
                // calls can find the row by Id.
                role.Id = param.Get<int>("Id");
                return IdentityResult.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while creating role {Name}", role.Name);
                return IdentityResult.Failed(new IdentityError() { Description = "Error while creating role" });
            }
        }

        public async Task<IdentityResult> UpdateAsync(TRole role, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                using var con = await _db.ConnectAsync(cancellationToken);
                // Rows are matched by Id, and success is reported even when no row matches.
                await con.ExecuteAsync($@"UPDATE AppRoles SET Name = {_db.Param("Name")}, NormalizedName = {_db.Param("NormalizedName")}
                    WHERE Id = {_db.Param("Id")}", new { role.Name, role.NormalizedName, role.Id });
                return IdentityResult.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while updating role {Name}", role.Name);
                return IdentityResult.Failed(new IdentityError() { Description = "Error while updating role" });
            }
        }

        public async Task<IdentityResult> DeleteAsync(TRole role, CancellationToken cancellationToken)
        {
            try
            {
                cancellationToken.ThrowIfCancellationRequested();
                using var con = await _db.ConnectAsync(cancellationToken);
                // Deletes by Id only, and returns success even when no row matched.
                await con.ExecuteAsync($"DELETE FROM AppRoles WHERE Id = {_db.Param("Id")}", new { role.Id });
                return IdentityResult.Success;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error while deleting role {Name}", role.Name);
                return IdentityResult.Failed(new IdentityError() { Description = "Error while deleting role" });
            }
        }

        public Task<string> GetRoleIdAsync(TRole role, CancellationToken cancellationToken)
            => Task.FromResult(role.Id.ToString());

        public Task<string> GetRoleNameAsync(TRole role, CancellationToken cancellationToken)
            => Task.FromResult(role.Name);

        public Task SetRoleNameAsync(TRole role, string roleName, CancellationToken cancellationToken)
        {
            role.Name = roleName;
            return Task.CompletedTask;
        }

        public Task<string> GetNormalizedRoleNameAsync(TRole role, CancellationToken cancellationToken)
            => Task.FromResult(role.NormalizedName);

        public Task SetNormalizedRoleNameAsync(TRole role, string normalizedName, CancellationToken cancellationToken)
        {
            role.NormalizedName = normalizedName;
            return Task.CompletedTask;
        }

        public async Task<TRole> FindByIdAsync(string roleId, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var con = await _db.ConnectAsync(cancellationToken);
            // int.Parse throws on a non-numeric id, and this method has no catch.
            // QuerySingleOrDefault returns null when no row matches and throws when several rows
            // do.
            return await con.QuerySingleOrDefaultAsync<TRole>($"SELECT Id, Name, NormalizedName FROM AppRoles WHERE Id = {_db.Param("roleId")}",
                new { roleId = int.Parse(roleId) });
        }

        public async Task<TRole> FindByNameAsync(string normalizedRoleName, CancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCancellationRequested();
            using var con = await _db.ConnectAsync(cancellationToken);
            // The lookup is by NormalizedName, which RoleManager fills in from the normalized role
            // name before it calls the store.
            return await con.QuerySingleOrDefaultAsync<TRole>($"SELECT Id, Name, NormalizedName FROM AppRoles WHERE NormalizedName = {_db.Param("normalizedRoleName")}",
                new { normalizedRoleName });
        }

        /// <summary>
        /// Nothing to release, because connections are opened and disposed inside each call.
        /// </summary>
        public void Dispose()
        { }
    }
}
