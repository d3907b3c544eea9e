/*
 * Middleware that drives first-run server setup as a step-by-step wizard. For non-Ajax GET
 * requests it asks IServerSetupService, in order, whether the database, SMTP, admin registration
 * and admin e-mail confirmation are done, and redirects to the page for the first missing step.
 * Once every step is done, the wizard pages answer 404, and the admin user is kept within the
 * admin, account, manage, home and page paths. Other methods, Ajax calls and the resource and
 * health-check paths pass through unchecked.
 */
using Components.Utility;
using CrsWeb.Services.CRS;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace CrsWeb.Middleware
{
    public class ServerSetupMiddleware
    {
        private readonly RequestDelegate _next;
        private static readonly string _welcomeUrl = "/serversetup/welcome";
        private static readonly string _dbSetupUrl = "/serversetup/dbsetup";
        private static readonly string _smtpSetupUrl = "/serversetup/smtpsetup";
        private static readonly string _adminSetupUrl = "/serversetup/adminregister";
        private static readonly string _emailConfirmationUrl = "/serversetup/emailconfirmation";
        /// <summary>
        /// All prefixes are compared by case-insensitive substring, so "/admin" also matches
        /// "/administration" and "/serversetup/adminregister".
        /// </summary>
        private static readonly string _adminUrl = "/admin";
        private static readonly string _accountUrl = "/account";
        private static readonly string _manageUrl = "/manage";
        private static readonly string _homeUrl = "/home";
        private static readonly string _pageUrl = "/page";

        public ServerSetupMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// Parameters after HttpContext are resolved from the request's services for each call, so
        /// scoped services can be used even though the middleware instance is created once.
        /// </summary>
        public async Task Invoke(HttpContext context, 
            IConfiguration configuration,
            IServerSetupService serverSetupService,
            ILogger<ServerSetupMiddleware> logger)
        {
            //To avoid redirects loop this logic performed for simple GET requests only
            if (!context.Request.IsAjaxRequest() && context.Request.Method == "GET" && context.Request.Path.Value.IndexOf("/service/getresources", StringComparison.CurrentCultureIgnoreCase) == -1 && context.Request.Path.Value.IndexOf("/log/healthcheck", StringComparison.CurrentCultureIgnoreCase) == -1)
            {
                // The && chain stops at the first false check. In that case the else branch
                // queries again, step by step, to find which step is missing.
                if (await serverSetupService.IsDBConfig() && await serverSetupService.IsSMTPConfig() && await serverSetupService.IsAdminRegistered() && await serverSetupService.IsEmailConfirmed())
                {
                    // After setup is complete, any wizard path gets status 404 and the rest of the
                    // pipeline is not called, so the wizard cannot be run again.
                    if (context.Request.Path.Value.IndexOf(_emailConfirmationUrl, StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        context.Request.Path.Value.IndexOf(_adminSetupUrl, StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        context.Request.Path.Value.IndexOf(_smtpSetupUrl, StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        context.Request.Path.Value.IndexOf(_dbSetupUrl, StringComparison.CurrentCultureIgnoreCase) != -1 ||
                        context.Request.Path.Value.IndexOf(_welcomeUrl, StringComparison.CurrentCultureIgnoreCase) != -1
                        )
                    {
                        logger.LogInformation("Redirect to: 404 from: " + context.Request.Path.Value);
                        context.Response.StatusCode = StatusCodes.Status404NotFound;
                        return;
                    }
                    else
                    {
                        // The admin is recognized by comparing the identity name with the stored
                        // admin user name. For that user, a path containing none of the five
                        // allowed prefixes is redirected to /admin; for example, /docs goes to
                        // /admin, while /home/index passes.
                        if (context.User.Identity.IsAuthenticated && context.User.Identity.Name == await serverSetupService.GetAdminUserName())
                        {
                            if (context.Request.Path.Value.IndexOf(_adminUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                            context.Request.Path.Value.IndexOf(_accountUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                            context.Request.Path.Value.IndexOf(_manageUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                            context.Request.Path.Value.IndexOf(_homeUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                            context.Request.Path.Value.IndexOf(_pageUrl, StringComparison.CurrentCultureIgnoreCase) == -1
                            )
                            {
                                logger.LogInformation("Redirect to: " + _adminUrl + " from: " + context.Request.Path.Value);
                                // Response.Redirect sends a temporary (302) redirect and ends
                                // handling here.
                                context.Response.Redirect(_adminUrl);
                                return;
                            }
                        }
                        // Returns right after calling next so the trailing _next call is not run a
                        // second time.
                        await _next(context);
                        return;
                    }
                }
                else
                {
                    // Without a database, only the welcome and dbsetup pages are served, and every
                    // other GET is redirected to the welcome page.
                    if (!await serverSetupService.IsDBConfig())
                    {
                        if (context.Request.Path.Value.IndexOf(_welcomeUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                        context.Request.Path.Value.IndexOf(_dbSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1)
                        {
                            logger.LogInformation("Redirect to: " + _welcomeUrl + " from: " + context.Request.Path.Value);
                            context.Response.Redirect(_welcomeUrl);
                            return;
                        }
                    }
                    else if (!await serverSetupService.IsSMTPConfig())
                    {
                        // Each step allows its own page and the earlier steps' pages, so a user
                        // can go back. With the database set up but SMTP missing, dbsetup and
                        // smtpsetup are served, while /admin is redirected to smtpsetup.
                        if (context.Request.Path.Value.IndexOf(_smtpSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                        context.Request.Path.Value.IndexOf(_dbSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1)
                        {
                            logger.LogInformation("Redirect to: " + _smtpSetupUrl + " from: " + context.Request.Path.Value);
                            context.Response.Redirect(_smtpSetupUrl);
                            return;
                        }
                    }
                    else if (!await serverSetupService.IsAdminRegistered())
                    {
                        // Adds adminregister to the allowed pages once SMTP is configured.
                        if (context.Request.Path.Value.IndexOf(_adminSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                        context.Request.Path.Value.IndexOf(_smtpSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                        context.Request.Path.Value.IndexOf(_dbSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1)
                        {
                            logger.LogInformation("Redirect to: " + _adminSetupUrl + " from: " + context.Request.Path.Value);
                            context.Response.Redirect(_adminSetupUrl);
                            return;
                        }
                    }
                    else if (!await serverSetupService.IsEmailConfirmed())
                    {
                        // The last step allows all four wizard pages except welcome.
                        if (context.Request.Path.Value.IndexOf(_emailConfirmationUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                        context.Request.Path.Value.IndexOf(_adminSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                        context.Request.Path.Value.IndexOf(_smtpSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                        context.Request.Path.Value.IndexOf(_dbSetupUrl, StringComparison.CurrentCultureIgnoreCase) == -1)
                        {
                            logger.LogInformation("Redirect to: " + _emailConfirmationUrl + " from: " + context.Request.Path.Value);
                            context.Response.Redirect(_emailConfirmationUrl);
                            return;
                        }
                    }
                    else
                    {
                        // Applies the same admin-only path restriction as the completed-setup
                        // branch.
                        if (context.User.Identity.IsAuthenticated && context.User.Identity.Name == await serverSetupService.GetAdminUserName())
                        {
                            if (context.Request.Path.Value.IndexOf(_adminUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                            context.Request.Path.Value.IndexOf(_accountUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                            context.Request.Path.Value.IndexOf(_manageUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                            context.Request.Path.Value.IndexOf(_homeUrl, StringComparison.CurrentCultureIgnoreCase) == -1 &&
                            context.Request.Path.Value.IndexOf(_pageUrl, StringComparison.CurrentCultureIgnoreCase) == -1
                            )
                            {
                                logger.LogInformation("Redirect to: " + _adminUrl + " from: " + context.Request.Path.Value);
                                context.Response.Redirect(_adminUrl);
                                return;
                            }
                        }
                    }
                }

            }

            // Reached by requests that skip the GET check and by setup requests that are already
            // on an allowed page.
            await _next(context);
        }
    }
}
