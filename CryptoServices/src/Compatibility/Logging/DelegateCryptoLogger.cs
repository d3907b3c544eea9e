/*
 * Implements ICryptoLogger by handing each call's level, category, message and exception to a
 * delegate supplied at construction, so logs can be routed without writing a new class.
 */
using System;
using Microsoft.Extensions.Logging;

namespace CryptoServices.Compatibility.Logging
{
    internal sealed class DelegateCryptoLogger : ICryptoLogger
    {
        private readonly Action<LogLevel, string, string, Exception> _logAction;

        public DelegateCryptoLogger(Action<LogLevel, string, string, Exception> logAction)
        {
            _logAction = logAction;
        }

        public void Log(LogLevel logLevel, string category, string? message, Exception? exception = null)
        {
            // A null message or exception reaches the delegate unchanged.
            _logAction(logLevel, category, message, exception);
        }
    }
}
