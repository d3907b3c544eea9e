/*
 * Bridges the Microsoft.Extensions.Logging ILogger contract onto an ICryptoLogger sink. Each Log
 * call runs the caller's formatter, appends any structured parameters, and forwards the level,
 * category and final text to the wrapped logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.Logging;

namespace CryptoServices.Compatibility.Logging
{
    internal sealed class CryptoLogger : ILogger
    {
        private readonly ICryptoLogger _logger;
        private readonly string _category;

        public CryptoLogger(ICryptoLogger logger, string category)
        {
            _logger = logger;
            _category = category;
        }

        public IDisposable BeginScope<TState>(TState state)
        {
            return NullScope.Instance;
        }

        public bool IsEnabled(LogLevel logLevel)
        {
            // Every level counts as enabled, so the guard at the top of Log never returns early.
            return true;
        }

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            var message = formatter(state, exception);

            if (state is IEnumerable<KeyValuePair<string, object>> paramMap)
            {
                // Drops the {OriginalFormat} template entry and joins the rest as key=value pairs,
                // so state holding Id=5 and Name=a extends the message with " | Id=5, Name=a".
                var paramString = string.Join(", ", paramMap
                    .Where(x => x.Key != "{OriginalFormat}")
                    .Select(x => $"{x.Key}={x.Value}"));

                if (!string.IsNullOrWhiteSpace(paramString))
                {
                    message = $"{message} | {paramString}";
                }
            }

            // The exception is passed on as its own argument, apart from the text the formatter
            // built.
            _logger.Log(logLevel, _category, message, exception);
        }
    }
}
