/*
 * Connects an ICryptoLogger to the logging framework by giving each requested category a new
 * CryptoLogger that shares the single ICryptoLogger passed in.
 */
using Microsoft.Extensions.Logging;

namespace CryptoServices.Compatibility.Logging
{
    internal sealed class CryptoLoggerProvider : ILoggerProvider
    {
        private readonly ICryptoLogger _logger;

        public CryptoLoggerProvider(ICryptoLogger logger)
        {
            _logger = logger;
        }

        public ILogger CreateLogger(string categoryName)
        {
            return new CryptoLogger(_logger, categoryName);
        }

        /// <summary>
        /// Holds nothing to release, and the wrapped ICryptoLogger is left undisposed.
        /// </summary>
        public void Dispose()
        {

        }
    }


}
