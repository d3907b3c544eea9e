/*
 * Logs every unhandled request exception with the caller's name, the exception message and the UTC
 * time. TryHandleAsync always returns false, so ASP.NET Core's exception handling middleware still
 * moves on to the next registered handler or its default response; this class only records the
 * error.
 */
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ComponentsCommon.Services
{
    /// <summary>
    /// Глобальный перехватчик ошибок (для записи в лог системы)
    /// </summary>
    public class CustomExceptionHandler : IExceptionHandler
    {
        private readonly ILogger<CustomExceptionHandler> _logger;

        public CustomExceptionHandler(ILogger<CustomExceptionHandler> logger)
        {
            _logger = logger;
        }

        public ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
        {
            var message = exception.Message;

            // Anonymous requests are logged with the name NotAuthenticated instead of a user name.
            _logger.LogError("User: {User}, Error Message: {ExceptionMessage}, Time of occurrence {Time}",
                httpContext.User.Identity.IsAuthenticated ? httpContext.User.Identity.Name : "NotAuthenticated",
                message,
                DateTime.UtcNow);

            return ValueTask.FromResult(false);
        }
    }
}
