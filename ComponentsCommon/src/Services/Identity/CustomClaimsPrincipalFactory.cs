/*
 * Builds the signed-in user's claims identity by taking the standard Identity identity first and
 * then appending claims built from CustomUser fields and from CustomUserConfig. Each extra claim
 * is added only when its source string is non-empty or when a check on the user returns true. The
 * two settings from CustomUserConfig are passed to user checks that decide the privacy-policy and
 * password-age claims.
 */
using ComponentsCommon.Services.Identity.Models;
using ComponentsCommon.Utility;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using System.Security.Claims;

namespace ComponentsCommon.Services.Identity;
public class CustomClaimsPrincipalFactory : UserClaimsPrincipalFactory<CustomUser,CustomRole>
{
    private readonly CustomUserConfig _config;
    public CustomClaimsPrincipalFactory(UserManager<CustomUser> userManager, RoleManager<CustomRole> roleManager, IOptions<IdentityOptions> optionsAccessor, IOptions<CustomUserConfig> config) : base(userManager, roleManager, optionsAccessor)
    {
        // The options value is read once here, so the settings stay fixed for the life of this
        // factory instance.
        _config = config.Value;
    }

    protected override async Task<ClaimsIdentity> GenerateClaimsAsync(CustomUser user)
    {
        var identity = await base.GenerateClaimsAsync(user);

        if(!string.IsNullOrEmpty(user.Name))
            identity.AddClaim(new Claim("fullName", user.Name));

        if (!string.IsNullOrEmpty(user.Job))
            identity.AddClaim(new Claim("job", user.Job));

        // The privacy-policy claim itself is the signal. Its value is the earlier acceptance date
        // as text, or an empty string when AcceptDate is null.
        if (user.NeedAcceptPrivacyPolicy(_config.PrivatePolicyPublishDate))
            identity.AddClaim(new Claim("needAcceptPrivacyPolicy", user.AcceptDate?.ToString() ?? string.Empty));

        // No password-change claim is added when UserHelpers.IsKeyLogin returns true, whatever the
        // password age. For other users, the value is the last change date or an empty string.
        if (!UserHelpers.IsKeyLogin(user.UserName) && user.NeedChangedPassword(_config.MaxPasswordAgeInDay))
            identity.AddClaim(new Claim("needChangePassword", user.PassDateChange?.ToString() ?? string.Empty));
        
        if (!string.IsNullOrEmpty(user.PortalCode))
            identity.AddClaim(new Claim("portal", user.PortalCode));

        if (!string.IsNullOrEmpty(user.KeySerial))
            identity.AddClaim(new Claim("serial", user.KeySerial));

        if (!string.IsNullOrEmpty(user.Picture))
            identity.AddClaim(new Claim("picture", user.Picture));

        return identity;
    }
}
