/*
 * Reports an Oracle connection as healthy when a trivial query on it returns a positive value, and
 * otherwise reports the registration's failure status.
 */
using ComponentsCommon.Interfaces;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace ComponentsOra;

/// <summary>
/// Health check for Oracle database connectivity and query execution.
/// Implements <see cref="IHealthCheck"/> interface and uses Dapper for query execution.
/// </summary>
public class OraDbHealthCheck(IEnumerable<IDb> dbs, Enum connectionName) : IHealthCheck
{
    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        try
        {
            // Picks the first registered IDb that holds the name; if none does, this throws and
            // lands in the catch.
            var db = dbs.First(x => x.ContainsName(connectionName.ToString()));

            using (var con = await db.ConnectAsync(cancellationToken, connectionName))
            {
                var query = "SELECT 1 FROM dual";

                // SELECT 1 FROM dual returns 1 on a working connection, which takes the Healthy
                // path.
                if (await con.QuerySingleAsync<int>(query) > 0)
                {
                    return HealthCheckResult.Healthy();
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception, including connection failure or cancellation, becomes a failure
            // result carrying the exception, while the later result carries none.
            return new HealthCheckResult(context.Registration.FailureStatus,
                 "Виключення при перевірці доступності бази даних",
                            ex);
        }

        return new HealthCheckResult(context.Registration.FailureStatus,
                 "Помилка при перевірці доступності бази даних");
    }
}
