/*
 * Defines the sink that CryptoLogger forwards formatted messages and exceptions into, keyed by
 * category.
 */
using System;
using Microsoft.Extensions.Logging;

namespace CryptoServices.Compatibility.Logging
{
    public interface ICryptoLogger
    {
        void Log(LogLevel logLevel, string category, string? message, Exception? exception = null);
    }
}
