using System;

namespace ComponentsCommon.Services.Identity.Models;

/// <summary>
/// A row of AppUserRefreshTokens. Only the hash of the token is stored.
/// </summary>
public class CustomRefreshToken
{
    public long Id { get; set; }
    public long UserId { get; set; }
    public string TokenHash { get; set; }
    public DateTime ExpiresAt { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? RevokedAt { get; set; }
    public long? ReplacedByTokenId { get; set; }
    public string? DeviceId { get; set; }
    public string? Device { get; set; }

    public bool IsActive => RevokedAt == null && ExpiresAt > DateTime.UtcNow;
}
