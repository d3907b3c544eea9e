/*
 * Opens PostgreSQL connections chosen by name. A constructor reads each configured connection
 * string whose name matches a DbConnectionName value into a dictionary. Each ConnectAsync overload
 * looks up a string by name, falling back to DefaultConnection, then opens the connection and
 * hands it to the caller.
 */
#region

using ComponentsCommon.Interfaces;
using Microsoft.Extensions.Configuration;
using Npgsql;
using System.Data;

#endregion

namespace CrsWeb.Data;

public partial class PgDb : IDb
{
    public PgDb(IConfiguration config)
    {
        _connectionStrings = new Dictionary<string, string>();

        // Names with a missing or empty string are skipped, so the dictionary holds only
        // configured entries.
        foreach (DbConnectionName name in Enum.GetValues(typeof(DbConnectionName)))
        {
            var connection = config.GetConnectionString(name.ToString());

            if (!string.IsNullOrEmpty(connection))
            {
                // Passing the string through the builder normalises it, and a malformed string
                // fails here at construction rather than at first connect.
                var builder = new NpgsqlConnectionStringBuilder(connection);

                _connectionStrings.Add(name.ToString(), builder.ConnectionString);
            }
        }
    }

    public PgDb(IConfiguration config, string dbName)
    {
        _connectionStrings = new Dictionary<string, string>();

        foreach (DbConnectionName name in Enum.GetValues(typeof(DbConnectionName)))
        {
            var connection = config.GetConnectionString(name.ToString());

            if (!string.IsNullOrEmpty(connection))
            {
                var builder = new NpgsqlConnectionStringBuilder(connection);

                // Only DefaultConnection is redirected to dbName; every other named connection
                // keeps its configured database.
                if (name == DbConnectionName.DefaultConnection)
                    builder.Database = dbName;

                _connectionStrings.Add(name.ToString(), builder.ConnectionString);
            }
        }
    }

    public RDBMS DbKind => RDBMS.PostgreSql;

    public async Task<IDbConnection> ConnectAsync(Enum name = null)
    {
        // Any enum type is accepted and matched by its ToString text, so a null name selects
        // DefaultConnection.
        var result = new NpgsqlConnection(_connectionStrings.GetValueOrDefault((name ?? DbConnectionName.DefaultConnection).ToString()));

        await result.OpenAsync();

        return result;
    }
    
    /// <summary>
    /// This overload works like the one above, but the open can be cancelled through the token.
    /// </summary>
    public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, Enum name = null)
    {
        var result = new NpgsqlConnection(_connectionStrings.GetValueOrDefault((name ?? DbConnectionName.DefaultConnection).ToString()));

        await result.OpenAsync(cancellationToken);

        return result;
    }
    
    public async Task<IDbConnection> ConnectAsync(string name)
    {
        // The lookup uses the dictionary's default ordinal, case-sensitive comparer, and a null or
        // empty name falls back to DefaultConnection.
        var result = new NpgsqlConnection(_connectionStrings.GetValueOrDefault(!string.IsNullOrEmpty(name) ? name : DbConnectionName.DefaultConnection.ToString()));

        await result.OpenAsync();

        return result;
    }

    public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, string name)
    {
        var result = new NpgsqlConnection(_connectionStrings.GetValueOrDefault(!string.IsNullOrEmpty(name) ? name : DbConnectionName.DefaultConnection.ToString()));

        await result.OpenAsync(cancellationToken);

        return result;
    }
}
