/*
 * Opens Oracle connections by name. The constructor stores a normalised connection string for each
 * DbConnectionName member found in configuration. The ConnectAsync overloads look up a stored
 * string, create an OracleConnection, open it and return it still open. Unlike selection by first
 * entry, a null or empty name always resolves to the DefaultConnection entry.
 */
using System.Data;
using ComponentsCommon.Interfaces;
using Oracle.ManagedDataAccess.Client;

namespace CrsWeb.Data
{
    public partial class OraDb : IDb
    {
        public RDBMS DbKind => RDBMS.Oracle;

        public OraDb(IConfiguration config)
        {
            _connectionStrings = new Dictionary<string, string>();

            foreach (DbConnectionName name in Enum.GetValues(typeof(DbConnectionName)))
            {
                var cString = config.GetConnectionString(name.ToString());
                // Names that are missing or empty in configuration are skipped, so later lookups
                // of them return null.
                if (!string.IsNullOrEmpty(cString))
                {
                    // Passing the string through the builder makes a malformed string throw during
                    // construction rather than on connect.
                    var connectBuilder = new OracleConnectionStringBuilder(cString);
                    _connectionStrings.Add(name.ToString(), connectBuilder.ConnectionString);
                }
            }
        }

        public async Task<IDbConnection> ConnectAsync(Enum name = null)
        {
            // For example, ConnectAsync() looks up "DefaultConnection". A name with no stored
            // entry gives a null string, and the open then fails.
            var connection = new OracleConnection(_connectionStrings.GetValueOrDefault((name ?? DbConnectionName.DefaultConnection).ToString()));
            await connection.OpenAsync();
            return connection;
        }

        public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, Enum name = null)
        {
            var connection = new OracleConnection(_connectionStrings.GetValueOrDefault((name ?? DbConnectionName.DefaultConnection).ToString()));
            await connection.OpenAsync(cancellationToken);
            return connection;
        }

        /// <summary>
        /// For example, both null and "" look up "DefaultConnection". Other names must match a
        /// stored key exactly.
        /// </summary>
        public async Task<IDbConnection> ConnectAsync(string name)
        {
            var connection = new OracleConnection(_connectionStrings.GetValueOrDefault(!string.IsNullOrEmpty(name) ? name : DbConnectionName.DefaultConnection.ToString()));
            await connection.OpenAsync();
            return connection;
        }

        public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, string name)
        {
            // The token cancels only the open, and the lookup matches the overload above.
            var connection = new OracleConnection(_connectionStrings.GetValueOrDefault(!string.IsNullOrEmpty(name) ? name : DbConnectionName.DefaultConnection.ToString()));
            await connection.OpenAsync(cancellationToken);
            return connection;
        }
    }
}
