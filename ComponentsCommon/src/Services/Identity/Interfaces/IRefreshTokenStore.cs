/*
 * Issues, exchanges and revokes refresh tokens tied to a user and an optional device; RefreshToken
 * returns the user id and a nullable replacement token.
 */
using System.Threading.Tasks;

namespace ComponentsCommon.Services.Identity.Interfaces;

public interface IRefreshTokenStore
{
    Task<string> CreateToken(long userId, string? deviceId, string? device);

    Task<(long UserId, string? NewRefreshToken)> RefreshToken(string refreshToken, string? deviceId, string? device, bool deviceCheck);

    Task RevokeToken(string refreshToken);
}
