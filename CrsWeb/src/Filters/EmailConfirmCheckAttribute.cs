/*
 * An MVC action filter that runs only when the configuration value App:IsCloud is true. It checks
 * signed-in users before their action runs and, instead of running the action, redirects them to
 * Account actions. Requests on a few exempt paths, anonymous users and endpoints carrying
 * SkipEmailConfirmCheckAttribute pass straight to next. Otherwise it loads the user from the
 * NameIdentifier claim and applies three gates in order: the user exists, the e-mail is confirmed,
 * and the user is an org admin or has been granted access. The first gate that fails sets
 * context.Result and returns without calling next, which keeps the action from running.
 */
using CrsWeb.Services.CRS;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace CrsWeb.Filters
{
    /// <summary>
    /// Marked action/controller will not be checked by <see cref="EmailConfirmCheckAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public sealed class SkipEmailConfirmCheckAttribute : Attribute { }

    /// <summary>
    /// In cloud mode, redirects authenticated users whose e-mail is not confirmed or who have no access yet.
    /// </summary>
    public class EmailConfirmCheckAttribute : Attribute, IAsyncActionFilter
    {
        /// <summary>
        /// Services are taken from RequestServices on each call because an attribute instance gets
        /// no constructor injection.
        /// </summary>
        public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
        {
            var _configuration = context.HttpContext.RequestServices.GetService(typeof(IConfiguration)) as IConfiguration;
            // Exempt paths match by substring, ignoring case, so any path containing /crypto
            // anywhere is skipped. EndpointMetadata holds attributes from both the action and its
            // controller, so a skip marker on either one works.
            if (_configuration.GetValue("App:IsCloud", false) &&
                context.HttpContext.Request.Path.Value.IndexOf("/service/getresources", StringComparison.CurrentCultureIgnoreCase) == -1 &&
                context.HttpContext.Request.Path.Value.IndexOf("/log/healthcheck", StringComparison.CurrentCultureIgnoreCase) == -1 && 
                context.HttpContext.Request.Path.Value.IndexOf("/log/error", StringComparison.CurrentCultureIgnoreCase) == -1 &&
                context.HttpContext.Request.Path.Value.IndexOf("/crypto", StringComparison.CurrentCultureIgnoreCase) == -1 &&
                context.HttpContext.User.Identity.IsAuthenticated &&
                !context.ActionDescriptor.EndpointMetadata.OfType<SkipEmailConfirmCheckAttribute>().Any())
            {
                var userId = context.HttpContext.User.FindFirstValue(ClaimTypes.NameIdentifier);
                var _userManager = context.HttpContext.RequestServices.GetService(typeof(UserManager<AppUser>)) as UserManager<AppUser>;
                var user = await _userManager.FindByIdAsync(userId);
                // A valid sign-in for a user id that no longer finds a stored user is sent to
                // Logout.
                if(user == null)
                {
                    context.Result = new RedirectToRouteResult(
                        new RouteValueDictionary{
                        { "Controller", "Account" },
                        { "Action", "Logout" }
                    });

                    return;
                }
                // Checked before the access query, so a user with an unconfirmed e-mail never
                // reaches the org checks.
                if (!user.EmailConfirmed)
                {
                    context.Result = new RedirectToRouteResult(
                        new RouteValueDictionary{
                        { "Controller", "Account" },
                        { "Action", "ConfirmPersonalDataEmailSent" }
                    });

                    return;
                }

                var _cloudSetupService = context.HttpContext.RequestServices.GetService(typeof(ICloudSetupService)) as ICloudSetupService;
                // Org admins pass without the access check; HasUserAccessAsync is queried only for
                // other users.
                var isOrgAdmin = await _cloudSetupService.IsUserOrgAdminAsync(user.Id);

                if (isOrgAdmin)
                    await next();
                else
                {
                    var hasUserAccess = await _cloudSetupService.HasUserAccessAsync(user.Id);
                    // A confirmed user who has not yet been granted access is held on
                    // WaitForAccess for every non-exempt action.
                    if (!hasUserAccess)
                    {
                        context.Result = new RedirectToRouteResult(
                            new RouteValueDictionary{
                                { "Controller", "Account" },
                                { "Action", "WaitForAccess" }
                            });

                        return;
                    }

                    await next();
                }
            }
            else
                await next();
        }
    }
}
