using Microsoft.Extensions.DependencyInjection;
using ComponentsCommon.Interfaces;

namespace ComponentsPg;

/// <summary>
/// Прдоставляє методи розширень для реєстрації з'єднання з БД PostgreSQL
/// </summary>
public static class PgDbExtensions
{
    /// <summary>
    /// Метод розширення для служби <see cref="IServiceCollection"/> для додавання з'єднання з БД PostgreSQL
    /// </summary>
    public static IServiceCollection AddPgDb<TConnectionName>(
        this IServiceCollection services
    )
        where TConnectionName : Enum
    {
        // Registered as a singleton, so the connection strings are read from configuration once
        // for the lifetime of the container.
        services.AddSingleton<IDb, PgDb<TConnectionName>>();
        return services;
    }

    public static IHealthChecksBuilder AddPgDbCheck(this IHealthChecksBuilder builder, Enum connectionName)
    {
        // The check name includes the connection name, so one check can be registered per
        // connection without a name clash.
        builder.AddTypeActivatedCheck<PgDbHealthCheck>($"{nameof(PgDbHealthCheck)}_{connectionName}", connectionName);
        return builder;
    }
}
