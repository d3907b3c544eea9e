/*
 * Extends the Identity claims factory so that signed-in principals carry the user's portal code,
 * key serial, job and EDRPOU as extra claims named "portal", "serial", "job" and "edrpou". These
 * sit beside the standard claims that the base class builds.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using System.Security.Claims;

#nullable disable
namespace CrsWeb.Models.Identity
{
    using Microsoft.Extensions.Options;
    using System.Threading.Tasks;

    public class AppClaimsPrincipalFactory : UserClaimsPrincipalFactory<AppUser, AppRole>
    {
        public AppClaimsPrincipalFactory(UserManager<AppUser> userManager, RoleManager<AppRole> roleManager, IOptions<IdentityOptions> optionsAccessor) : base(userManager, roleManager, optionsAccessor)
        {
        }


        /// <summary>
        /// Runs the base generation first, then adds each custom claim only when its property is
        /// non-empty. A null or empty value yields no claim at all, not a claim with an empty
        /// value.
        /// </summary>
        protected override async Task<ClaimsIdentity> GenerateClaimsAsync(AppUser user)
        {
            var claims = await base.GenerateClaimsAsync(user);
            if (!String.IsNullOrEmpty(user.PortalCode))
            {
                claims.AddClaim(new Claim("portal", user.PortalCode));
            }
            if (!String.IsNullOrEmpty(user.KeySerial))
            {
                claims.AddClaim(new Claim("serial", user.KeySerial));
            }
            if (!String.IsNullOrEmpty(user.Job))
            {
                claims.AddClaim(new Claim("job", user.Job));
            }
            if (!String.IsNullOrEmpty(user.Edrpou))
            {
                claims.AddClaim(new Claim("edrpou", user.Edrpou));
            }
            return claims;
        }
    }
}
