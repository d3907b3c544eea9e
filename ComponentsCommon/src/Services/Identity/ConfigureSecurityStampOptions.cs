/*
 * Hooks the security stamp validator so that, when it rebuilds a user's principal, claims on the
 * current identity that the freshly built identity lacks are copied onto the new one. This keeps
 * claims that were added after sign-in.
 */
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;

namespace ComponentsCommon.Services.Identity
{
    public class ConfigureSecurityStampOptions : IConfigureOptions<SecurityStampValidatorOptions>
    {
        public void Configure(SecurityStampValidatorOptions options)
        {
            options.OnRefreshingPrincipal = refreshingPrincipal =>
            {
                var newIdentity = refreshingPrincipal.NewPrincipal?.Identities.First()!;
                var currentIdentity = refreshingPrincipal.CurrentPrincipal?.Identities.First()!;

                // Nothing is copied when either principal is missing. A claim counts as already
                // present only when both its type and its value match.
                if (currentIdentity != null && newIdentity != null)
                {
                    var preservedClaims = currentIdentity.Claims
                        .Where(c => !newIdentity.HasClaim(c.Type, c.Value));

                    foreach (var claim in preservedClaims)
                    {
                        newIdentity.AddClaim(claim);
                    }
                }

                return Task.CompletedTask;
            };
        }
    }
}
