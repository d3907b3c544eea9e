/*
 * Issues opaque refresh tokens and rotates them, storing only a SHA-256 hash of each token in
 * AppUserRefreshTokens. A refresh saves the new token first, then marks the old row revoked and
 * points its ReplacedByTokenId at the new row, so each device's tokens form a chain. Presenting a
 * token that is no longer active counts as reuse, and every later token in its chain is revoked.
 * Database failures are logged and reported as null, or as (0, null) from RefreshToken, and are
 * not thrown. Each successful refresh also deletes that user's rows whose expiry passed more than
 * 30 days ago.
 */
using System;
using System.Data;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Identity.Interfaces;
using ComponentsCommon.Services.Identity.Models;
using Dapper;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;

namespace ComponentsCommon.Services.Identity.Store;

public class CustomRefreshTokenStore : IRefreshTokenStore
{
    private readonly ILogger<CustomRefreshTokenStore> _logger;
    private readonly IDb _db;
    /// <summary>
    /// Supplies RefreshTokenExpiresDays, which sets the lifetime of every saved token.
    /// </summary>
    private readonly CustomUserConfig _config;

    public CustomRefreshTokenStore(ILogger<CustomRefreshTokenStore> logger, IDb db,
        IOptions<CustomUserConfig> config)
    {
        _logger = logger;
        _db = db;
        _config = config.Value;
    }

    /// <summary>
    /// Takes 64 bytes from the cryptographic RNG and base64url-encodes them without padding, giving
    /// 86 characters, so the returned token is "rt_" plus 86 characters.
    /// </summary>
    private static string GenerateToken()
    {
        var prefix = "rt";
        var bytes = RandomNumberGenerator.GetBytes(64);
        var token = Base64UrlEncoder.Encode(bytes);
        return $"{prefix}_{token}";
    }

    /// <summary>
    /// The hash has no salt, so the same token always gives the same 44-character Base64 string;
    /// that is what lets lookups and revocation search by WHERE TokenHash.
    /// </summary>
    private static string GetTokenHash(string token)
    {
        var bytes = SHA256.HashData(Encoding.UTF8.GetBytes(token));
        return Convert.ToBase64String(bytes);
    }

    /// <summary>
    /// Returns the saved entity carrying its database-assigned Id, or null on any exception. The
    /// plain token is hashed before storage and is never written itself.
    /// </summary>
    private async Task<CustomRefreshToken?> SaveToken(long userId, string refreshToken, string deviceId, string? device)
    {
        try
        {
            var token = new CustomRefreshToken()
            {
                UserId = userId,
                TokenHash = GetTokenHash(refreshToken),
                ExpiresAt = DateTime.UtcNow.AddDays(_config.RefreshTokenExpiresDays),
                CreatedAt = DateTime.UtcNow,
                DeviceId = deviceId,
                Device = device?.Length > 256 ? device[..256] : device
            };
            using var con = await _db.ConnectAsync();
            // DynamicParameters turns the entity's properties into the insert parameters; the
            // added output "Id" receives the key produced by the _db.Returning clause and is read
            // back after the insert.
            var param = new DynamicParameters(token);
            param.Add("Id", null, DbType.Int64, ParameterDirection.Output);

            await con.ExecuteAsync(
                $"""
                    INSERT INTO AppUserRefreshTokens (UserId, TokenHash, ExpiresAt, CreatedAt, DeviceId, Device)
                    VALUES ({_db.Param("UserId")}, {_db.Param("TokenHash")}, {_db.Param("ExpiresAt")}, {_db.Param("CreatedAt")}, {_db.Param("DeviceId")}, {_db.Param("Device")})
                    {_db.Returning("Id")}
                    """, param);
            token.Id = param.Get<long>("Id");
            return token;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка при створенні нового refresh токену");
            return null;
        }
    }

    /// <summary>
    /// Finds a row by token hash and returns it only while it is active. An unknown token gives
    /// null, and an inactive token gives null after its descendants are revoked.
    /// </summary>
    private async Task<CustomRefreshToken?> GetToken(string refreshToken)
    {
        var tokenHash = GetTokenHash(refreshToken);
        try
        {
            using var con = await _db.ConnectAsync();
            var token = await con.QueryFirstOrDefaultAsync<CustomRefreshToken>(
                $"SELECT * FROM AppUserRefreshTokens WHERE TokenHash = {_db.Param("tokenHash")}", new{ tokenHash });
            if (token == null)
                return null;
            
            if (!token.IsActive)
            {
                _logger.LogWarning(
                    "Спроба використати старий refresh токен {TokenHash}, скасовуємо увесь ланцюг для {DeviceId}",
                    tokenHash, token.DeviceId);
                await RevokeDescendantTokens(token);
                return null;
            }

            return token;
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка при отриманні refresh токенa {TokenHash}", tokenHash);
            return null;
        }
    }

    /// <summary>
    /// Follows ReplacedByTokenId recursively, revoking each successor that is still active.
    /// Successors that are already revoked are still walked, so for A→B→C with B revoked and C
    /// active, presenting A leaves B untouched and revokes C. The walk stops at a null link or a
    /// missing row. An exception at one level is logged and ends the walk there.
    /// </summary>
    private async Task RevokeDescendantTokens(CustomRefreshToken token)
    {
        try
        {
            if (token.ReplacedByTokenId.HasValue)
            {
                using var con = await _db.ConnectAsync();
                var child = await con.QueryFirstOrDefaultAsync<CustomRefreshToken>(
                    $"SELECT * FROM AppUserRefreshTokens WHERE Id = {_db.Param("Id")}", new{ Id = token.ReplacedByTokenId.Value });

                if (child != null)
                {
                    if (child.IsActive)
                    {
                        child.RevokedAt = DateTime.UtcNow;
                        await con.ExecuteAsync(
                            $"UPDATE AppUserRefreshTokens \n" +
                            $"                               SET RevokedAt = {_db.Param("RevokedAt")}\n" +
                            $"                               WHERE Id = {_db.Param("Id")}", new{ child.RevokedAt, child.Id });
                    }
                    await RevokeDescendantTokens(child);
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка при скасуванні токена {Id}", token.Id);
        }
    }
    
    /// <summary>
    /// Returns the plain token only when the save succeeded; since only the hash is stored, this
    /// return value is the sole copy the caller can hand out.
    /// </summary>
    public async Task<string?> CreateToken(long userId, string deviceId, string? device)
    {
        try
        {
            var refreshToken = GenerateToken();
            var token = await SaveToken(userId, refreshToken, deviceId, device);
            if (token != null)
            {
                return refreshToken;
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка при створенні нового refresh токену");
        }
        return null;
    }
    
    /// <summary>
    /// A missing, inactive or, when deviceCheck is set, device-mismatched token returns (0, null),
    /// and a mismatch revokes nothing. The new token is saved before the old one is updated because
    /// its Id goes into the old row's ReplacedByTokenId.
    /// </summary>
    public async Task<(long UserId, string? NewRefreshToken)> RefreshToken(string refreshToken, string deviceId, string? device, bool deviceCheck)
    {
        var token = await GetToken(refreshToken);
        if (token != null && (!deviceCheck || token.DeviceId == deviceId))
        {
                var newRefreshToken = GenerateToken();
                var newToken = await SaveToken(token.UserId, newRefreshToken, deviceId, device);
                if (newToken != null)
                {
                    token.RevokedAt = DateTime.UtcNow;
                    token.ReplacedByTokenId = newToken.Id;
                    try
                    {
                        using var con = await _db.ConnectAsync();
                        await con.ExecuteAsync(
                            $"""
                             UPDATE AppUserRefreshTokens 
                                             SET RevokedAt = {_db.Param("RevokedAt")},
                                                 ReplacedByTokenId = {_db.Param("ReplacedByTokenId")}
                                             WHERE Id = {_db.Param("Id")}
                             """, new{ token.RevokedAt, token.ReplacedByTokenId, token.Id });
                        // A refresh at time T deletes this user's rows that expired before T minus
                        // 30 days. Rows that expired more recently stay, so replaying such a token
                        // still finds its row and revokes its chain.
                        var expiresAt = DateTime.UtcNow.AddDays(-30);
                        await con.ExecuteAsync(
                            $"DELETE FROM AppUserRefreshTokens " +
                            $"WHERE UserId = {_db.Param("UserId")} AND ExpiresAt < {_db.Param("expiresAt")}", 
                            new{ token.UserId, expiresAt });
                        return (token.UserId, newRefreshToken);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Помилка при скасуванні попереднього refresh токена {Id}", token.Id);
                        // If marking the old token fails, the freshly issued one is revoked, so
                        // the failed rotation leaves no extra usable token behind.
                        await RevokeToken(newRefreshToken);
                    }
                }
        }
        return (0, null);
    }

    /// <summary>
    /// Sets RevokedAt on every row with this hash. An unknown token updates nothing, and an already
    /// revoked row gets a new timestamp. Errors are only logged.
    /// </summary>
    public async Task RevokeToken(string refreshToken)
    {
        var tokenHash = GetTokenHash(refreshToken);
        try
        {
            using var con = await _db.ConnectAsync();
            var revokedAt = DateTime.UtcNow;
            await con.ExecuteAsync(
                $"UPDATE AppUserRefreshTokens \n" +
                $"                               SET RevokedAt = {_db.Param("revokedAt")}\n" +
                $"                               WHERE TokenHash = {_db.Param("tokenHash")}", new{ revokedAt, tokenHash });
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка при скасуванні refresh токенa {TokenHash}", tokenHash);
        }
    }
}
