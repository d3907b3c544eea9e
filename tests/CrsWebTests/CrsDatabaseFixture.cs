using ComponentsPg;
using CrsWeb.Data;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Npgsql;

namespace CrsWebTests;

/// <summary>
/// A throw-away database crs_web_test_&lt;random&gt; (server from CRS_TEST_PG) built by the program's own DBConvert,
/// dropped at the end.
/// </summary>
public sealed class CrsDatabaseFixture : IAsyncLifetime
{
    private readonly string _adminConnectionString =
        Environment.GetEnvironmentVariable("CRS_TEST_PG") ?? "Host=127.0.0.1;Username=postgres;Password=postgres";
    private readonly string _databaseName = "crs_web_test_" + Guid.NewGuid().ToString("N")[..12];
    public PgDb<DbConnectionName> Db { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Execute(_adminConnectionString, $"CREATE DATABASE {_databaseName}");
        var builder = new NpgsqlConnectionStringBuilder(_adminConnectionString) { Database = _databaseName };
        Db = new PgDb<DbConnectionName>(builder.ConnectionString, DbConnectionName.DefaultConnection);
        var result = await new DBConvert(NullLogger<DBConvert>.Instance, Db, new ConfigurationBuilder().Build()).Convert();
        Assert.True(result.IsSuccess, string.Join("; ", result.Errors));
    }

    public Task DisposeAsync()
    {
        NpgsqlConnection.ClearAllPools();
        Execute(_adminConnectionString, $"DROP DATABASE IF EXISTS {_databaseName} WITH (FORCE)");
        return Task.CompletedTask;
    }

    private static void Execute(string connectionString, string sql)
    {
        using var con = new NpgsqlConnection(connectionString);
        con.Open();
        using var cmd = new NpgsqlCommand(sql, con);
        cmd.ExecuteNonQuery();
    }
}

[CollectionDefinition("crsdb")]
public class CrsDatabaseCollection : ICollectionFixture<CrsDatabaseFixture> { }
