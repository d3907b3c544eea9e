/*
 * Gives code without dependency injection a process-wide static entry point to the crypto
 * services. An Initialize overload builds a service provider and stores it in a static field.
 * After that, Crypto, CryptoCmp and the GetService methods resolve from it. Every Initialize
 * overload ends in the ILoggerFactory one, and any member that reads Provider before Initialize
 * throws InvalidOperationException. RunSync lets synchronous callers block on the services' async
 * methods.
 */
using CryptoServices.Compatibility.Logging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using System;
using System.Net;
using System.Threading.Tasks;

namespace CryptoServices.Compatibility
{
    public static class CryptoHost
    {
        /// <summary>
        /// Null until Initialize runs. A later Initialize call replaces it, but services already
        /// resolved keep coming from the old provider.
        /// </summary>
        private static IServiceProvider? _provider;
        private static IServiceProvider Provider => _provider ?? throw new InvalidOperationException("CryptoHost.Initialize потрібно викликати при старті додатку");
        public static ICrypto Crypto => Provider.GetRequiredService<ICrypto>();
        public static ICryptoCmp CryptoCmp => Provider.GetRequiredService<ICryptoCmp>();

        public static T? GetService<T>() where T : class
        {
            return Provider.GetService<T>();
        }

        public static T GetRequiredService<T>() where T : class
        {
            return Provider.GetRequiredService<T>();
        }

        /// <summary>
        /// Initialize with full options
        /// </summary>
        public static void Initialize(ILoggerFactory? loggerFactory = null, Action<CryptoConfig>? configureOptions = null, IWebProxy? proxy = null, Action<IServiceCollection>? configureServices = null)
        {
            var collection = new ServiceCollection();

            collection.AddLogging();
            // This is registered after AddLogging, so when a single ILoggerFactory is resolved,
            // this instance wins over the one AddLogging adds. With no factory given, log output
            // is discarded.
            collection.AddSingleton(loggerFactory ?? NullLoggerFactory.Instance);

            collection.AddCrypto(configureOptions, proxy, null);

            // Runs after AddCrypto, so the caller's registrations come last and win wherever a
            // single instance of a service is resolved.
            configureServices?.Invoke(collection);
            _provider = collection.BuildServiceProvider();
        }

        /// <summary>
        /// Initialize with custom action for log
        /// </summary>
        public static void Initialize(ICryptoLogger logger, Action<CryptoConfig>? configureOptions = null, IWebProxy? proxy = null, Action<IServiceCollection>? configureServices = null)
        {
            var loggerFactory = LoggerFactory.Create(builder =>
            {
                builder.ClearProviders();
                builder.AddProvider(new CryptoLoggerProvider(logger));
            });
            Initialize(loggerFactory, configureOptions, proxy, configureServices);
        }

        /// <summary>
        /// Initialize with custom action for log
        /// </summary>
        public static void Initialize(Action<LogLevel, string, string, Exception?> logAction, Action<CryptoConfig>? configureOptions = null, IWebProxy? proxy = null, Action<IServiceCollection>? configureServices = null)
        {
            Initialize(new DelegateCryptoLogger(logAction), configureOptions, proxy, configureServices);
        }

        /// <summary>
        /// Runs task synchronously
        /// </summary>
        public static TResult RunSync<TResult>(Func<Task<TResult>> task)
        {
            // Task.Run starts the work on the thread pool, so its continuations never need the
            // blocked caller's synchronization context, which would otherwise deadlock. GetResult
            // rethrows the original exception rather than an AggregateException.
            return Task.Run(task).GetAwaiter().GetResult();
        }
    }
}
