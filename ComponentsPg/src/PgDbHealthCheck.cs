/*
 * Reports whether a named PostgreSQL connection answers by picking the first registered IDb that
 * holds the name, opening a connection with the check's token and running SELECT 1 through Dapper.
 * Any exception, including no IDb holding the name, becomes the registration's failure status with
 * the exception attached.
 */
using ComponentsCommon.Interfaces;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using Dapper;

namespace ComponentsPg;

public class PgDbHealthCheck(IEnumerable<IDb> dbs, Enum connectionName) : IHealthCheck
{
    public async Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
    {
        try
        {
            var db = dbs.First(x => x.ContainsName(connectionName.ToString()));
            using var con = await db.ConnectAsync(cancellationToken, connectionName);
            var v = await con.QuerySingleAsync<int>("SELECT 1");
            if (v > 0)
            {
                return HealthCheckResult.Healthy();
            }
        }
        catch (Exception ex)
        {
            return new HealthCheckResult(context.Registration.FailureStatus, "Виключення при перевірці доступності бази даних", ex);
        }
        // Reached only when the query returns a value that is not above zero.
        return new HealthCheckResult(context.Registration.FailureStatus, "Помилка при перевірці доступності бази даних");
    }
}
