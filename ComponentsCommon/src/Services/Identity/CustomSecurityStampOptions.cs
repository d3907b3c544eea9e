/*
 * Hooks the security stamp validator so that when it rebuilds a user's principal, claims from the
 * current principal are copied into the new one. Claims added outside the claims factory are kept
 * through revalidation this way.
 */
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Options;
using System.Security.Claims;

namespace ComponentsCommon.Services.Identity;

/// <summary>
/// Вносим кастомные claim, которые используется в логике программы
/// </summary>
public class CustomSecurityStampOptions : IConfigureOptions<SecurityStampValidatorOptions>
{
    public void Configure(SecurityStampValidatorOptions options)
    {
        options.OnRefreshingPrincipal = (refreshingPrincipal) =>
        {
            // Only the first identity of each principal is compared. A claim is copied only if the
            // new identity lacks that exact type and value. A claim whose value changed is
            // therefore added next to the new one.
            var newIdentity = refreshingPrincipal.NewPrincipal?.Identities.First();
            var currentIdentity = refreshingPrincipal.CurrentPrincipal?.Identities.First();
            if (currentIdentity != null && newIdentity != null)
            {
                var customClaims = currentIdentity.Claims.Where(c => !newIdentity.HasClaim(c.Type, c.Value));
                foreach (var claim in customClaims)
                {
                    newIdentity.AddClaim(claim);
                }
            }
            return Task.CompletedTask;
        };
    }
}
