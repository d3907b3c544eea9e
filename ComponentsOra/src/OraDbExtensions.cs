using ComponentsCommon.Interfaces;
using Microsoft.Extensions.DependencyInjection;

namespace ComponentsOra;

/// <summary>
///     Provides extension methods for configuring Oracle database services in the dependency injection container.
/// </summary>
public static class OraDbExtensions
{
    /// <summary>
    /// Adds Oracle database services to the service collection with configurable bulk writer implementation.
    /// </summary>
    /// <typeparam name="TConnectionName">Enum type defining connection names in configuration</typeparam>
    /// <param name="services">Service collection</param>
    /// <param name="extBulkWriter">
    /// Flag determining which database implementation to use.
    /// When true, returns <see cref="OraDbExt{TConnectionName}"/>.
    /// When false, returns <see cref="OraDb{TConnectionName}"/>.
    /// </param>
    /// <returns>Modified service collection</returns>
    public static IServiceCollection AddOraDb<TConnectionName>(this IServiceCollection services, bool extBulkWriter = false)
        where TConnectionName : System.Enum
    {
        if (extBulkWriter)
        {
            // Singleton suits the class because it holds only connection strings and opens a new
            // connection on every call.
            services.AddSingleton<IDb, OraDbExt<TConnectionName>>();
        }
        else
        {
            // The configuration constructor is used if IConfiguration resolves, since the other
            // constructor needs a raw string the container cannot supply.
            services.AddSingleton<IDb, OraDb<TConnectionName>>();
        }
        return services;
    }

    /// <summary>
    /// Adds Oracle database health check to the health check builder
    /// </summary>
    /// <param name="builder">Health check builder</param>
    /// <param name="connectionName">Connection name to check</param>
    /// <returns>Modified health check builder</returns>
    /// <remarks>
    /// Dynamically creates health check with the name pattern "OraDbHealthCheck_{connectionName}"
    /// </remarks>
    public static IHealthChecksBuilder AddOraDbCheck(this IHealthChecksBuilder builder, Enum connectionName)
    {
        // connectionName is passed to the OraDbHealthCheck constructor; the check name includes
        // it, so each connection needs its own call.
        builder.AddTypeActivatedCheck<OraDbHealthCheck>($"{nameof(OraDbHealthCheck)}_{connectionName}", connectionName);
        return builder;
    }
}
