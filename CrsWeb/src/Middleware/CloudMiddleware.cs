/*
 * Gates almost every request on an encrypted cookie named edrpou. Unless the path begins with one
 * of the exempt segments, the cookie must be present and must decrypt to a non-empty string using
 * the key from App:AESEncryptionKey. Otherwise the response is a redirect to the logout path, and
 * the rest of the pipeline is skipped. The class is built once with the next pipeline delegate.
 * Invoke runs per request and receives configuration and a logger through method injection.
 */
using ComponentsCommon.Utility;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;

namespace CrsWeb.Middleware
{
    public class CloudMiddleware
    {
        private readonly RequestDelegate _next;

        /// <summary>
        /// Paths that start with any of these segments skip the cookie check. The logout path must
        /// stay in this set because it is also the redirect target: without it, a request with a
        /// bad cookie would be sent to logout, fail the check again, and loop.
        /// </summary>
        private static readonly string _loginUrl = "/account/login";
        private static readonly string _logoutUrl = "/account/logout";
        private static readonly string _keyLoginUrl = "/account/keylogin";
        private static readonly string _cryptoUrl = "/crypto";
        private static readonly string _confirmEmailUrl = "/account/confirmemail";
        private static readonly string _updateDbUrl = "/service/updatedb";
        private static readonly string _setXmlNamesUrl = "/service/setxmlnames";
        private static readonly string _setDocStanFromXmlNames = "/service/setdocstanfromxmlnames";

        public CloudMiddleware(RequestDelegate next)
        {
            _next = next;
        }

        /// <summary>
        /// Each exempt prefix is tested in turn, and the cookie is examined only when none matches.
        /// Every failure branch logs the request path and client IP, redirects, and returns without
        /// calling the next delegate.
        /// </summary>
        public async Task Invoke(HttpContext context, IConfiguration configuration, ILogger<CloudMiddleware> logger)
        {
            // StartsWithSegments compares whole segments and ignores case. So /LOG/HealthCheck and
            // /log/healthcheck/x are exempt, but /log/healthcheckx is not.
            if (!context.Request.Path.StartsWithSegments("/service/getresources", StringComparison.OrdinalIgnoreCase))
            {
                if (!context.Request.Path.StartsWithSegments("/log/healthcheck", StringComparison.OrdinalIgnoreCase))
                {
                    if (!context.Request.Path.StartsWithSegments("/log/error", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!context.Request.Path.StartsWithSegments(_loginUrl, StringComparison.OrdinalIgnoreCase))
                        {
                            if (!context.Request.Path.StartsWithSegments(_logoutUrl, StringComparison.OrdinalIgnoreCase))
                            {
                                if (!context.Request.Path.StartsWithSegments(_cryptoUrl, StringComparison.OrdinalIgnoreCase))
                                {
                                    if (!context.Request.Path.StartsWithSegments(_keyLoginUrl, StringComparison.OrdinalIgnoreCase))
                                    {
                                        if (!context.Request.Path.StartsWithSegments(_confirmEmailUrl, StringComparison.OrdinalIgnoreCase))
                                        {
                                            if (!context.Request.Path.StartsWithSegments(_updateDbUrl, StringComparison.OrdinalIgnoreCase))
                                            {
                                                if (!context.Request.Path.StartsWithSegments(_setXmlNamesUrl, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    if (!context.Request.Path.StartsWithSegments(_setDocStanFromXmlNames, StringComparison.OrdinalIgnoreCase))
                                                    { 
                                                        // A missing cookie gives null, which the else branch
                                                        // below handles the same way as an empty value.
                                                        var edrpou = context.Request.Cookies["edrpou"];
                                                        if (!string.IsNullOrEmpty(edrpou))
                                                        {
                                                            try
                                                            {
                                                                // The decrypted text serves only as a validity test
                                                                // and is then discarded. A value that decrypts to an
                                                                // empty string counts as invalid.
                                                                var edrpouTest = CryptoHelpers.DecryptStringAES(edrpou, configuration.GetValue<string>("App:AESEncryptionKey"));
                                                                if (string.IsNullOrEmpty(edrpouTest))
                                                                {
                                                                    logger.LogInformation("Redirect to Logout from path: {path}, ip: {ip}", context.Request.Path.Value, context.Connection.RemoteIpAddress);
                                                                    context.Response.Redirect(_logoutUrl);
                                                                    return;
                                                                }
                                                            }
                                                            catch
                                                            {
                                                                // Any exception thrown while reading the key or
                                                                // decrypting, such as one from a malformed cookie
                                                                // value, ends in the same logout redirect instead of
                                                                // propagating.
                                                                logger.LogInformation("Redirect to Logout from path: {path}, ip: {ip}", context.Request.Path.Value, context.Connection.RemoteIpAddress);
                                                                context.Response.Redirect(_logoutUrl);
                                                                return;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            logger.LogInformation("Redirect to Logout from path: {path}, ip: {ip}", context.Request.Path.Value, context.Connection.RemoteIpAddress);
                                                            context.Response.Redirect(_logoutUrl);
                                                            return;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Reached for exempt paths and for requests whose cookie decrypted to non-empty text.
            await _next.Invoke(context);
        }
    }
}
