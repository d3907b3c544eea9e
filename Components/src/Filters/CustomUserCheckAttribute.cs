/*
 * Redirects authenticated, non-AJAX requests whose user carries pending-action claims. A
 * needAcceptPrivacyPolicy claim sends the user to one of two privacy-policy paths from
 * CustomUserConfig; failing that, a needChangePassword claim sends them to the change-password
 * path. Being an AuthorizeAttribute, it also requires authorization. SkipCustomUserCheckAttribute
 * opts a controller or action out.
 */
using Components.Utility;
using ComponentsCommon.Services.Identity.Models;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Components.Filters
{
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class SkipCustomUserCheckAttribute : Attribute, IFilterMetadata
	{ }

	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true, AllowMultiple = false)]
	public class CustomUserCheckAttribute : AuthorizeAttribute, IAuthorizationFilter
	{
		public void OnAuthorization(AuthorizationFilterContext context)
		{
			if (!context.ActionDescriptor.EndpointMetadata.Any(x => x is SkipCustomUserCheckAttribute) &&
			    !context.HttpContext.Request.IsAjaxRequest() &&
			    context.HttpContext.User.Identity.IsAuthenticated)
			{
				var config = context.HttpContext.RequestServices.GetRequiredService<IOptions<CustomUserConfig>>().Value;
				var claims = context.HttpContext.User.Claims;

				var needAcceptPrivacyPolicyClaims = claims.FirstOrDefault(x => x.Type == "needAcceptPrivacyPolicy");
				if (needAcceptPrivacyPolicyClaims is not null)
				{
					// An empty claim value picks the first-acceptance path; any other value picks
					// the repeat-acceptance path.
					if (string.IsNullOrEmpty(needAcceptPrivacyPolicyClaims.Value))
					{
						context.Result = new RedirectResult(config.AcceptFirstPrivacyPolicyPath);
					}
					else
					{
						context.Result = new RedirectResult(config.AcceptPrivacyPolicyPath);
					}
					// Returning here gives the privacy policy precedence over a password change.
					return;
				}

				var needChangePasswordClaims = claims.FirstOrDefault(x => x.Type == "needChangePassword");
				if (needChangePasswordClaims is not null)
				{
					context.Result = new RedirectResult(config.ChangePasswordPath);
					return;
				}
			}
		}
	}
}
