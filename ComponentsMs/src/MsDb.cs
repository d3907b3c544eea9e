/*
 * Maps the names of TConnectionName's members to SQL Server connection strings and opens
 * connections by name. One constructor reads a configuration connection string for each enum
 * member, passes it through SqlConnectionStringBuilder and lets an optional callback adjust the
 * builder before storing it. The other constructor stores a single string under one name. Each
 * ConnectAsync overload picks a stored string, creates a SqlConnection, opens it and hands the
 * open connection to the caller, which must dispose it.
 */
using System.Data;
using ComponentsCommon.Interfaces;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
namespace ComponentsMs
{
    public partial class MsDb<TConnectionName> : IDb where TConnectionName : Enum
    {
        /// <summary>
        /// Keys are enum member names as given by ToString, and values are builder-normalised
        /// connection strings.
        /// </summary>
        private readonly Dictionary<string, string> _connectionStrings;

        public RDBMS DbKind => RDBMS.SQLServer;

        public MsDb(IConfiguration config, Action<TConnectionName, SqlConnectionStringBuilder>? manage = null)
        {
            _connectionStrings = new Dictionary<string, string>();

            // Only names defined in TConnectionName are read, so any other configured connection
            // string is never available.
            foreach (var name in Enum.GetValues(typeof(TConnectionName)).Cast<TConnectionName>())
            {
                var cString = config.GetConnectionString(name.ToString());
                if (!string.IsNullOrEmpty(cString))
                {
                    var connectBuilder = new SqlConnectionStringBuilder(cString);
                    // The callback runs before the string is read back from the builder, so any
                    // settings it changes end up in the stored string.
                    manage?.Invoke(name, connectBuilder);
                    // Enum members that share one value yield the same name twice here, and Add
                    // then throws.
                    _connectionStrings.Add(name.ToString(), connectBuilder.ConnectionString);
                }
            }
        }

        public MsDb(string connectionString, TConnectionName connectionName)
        {
            // Parsing through the builder makes a malformed string throw here rather than when
            // connecting.
            var builder = new SqlConnectionStringBuilder(connectionString);
            _connectionStrings = new() { { connectionName.ToString(), builder.ConnectionString } };
        }

        public bool ContainsName(string name)
        {
            return _connectionStrings.ContainsKey(name);
        }

        /// <summary>
        /// If no strings were stored, First throws. An unknown name yields a connection with no
        /// string, and opening it fails.
        /// </summary>
        public async Task<IDbConnection> ConnectAsync(Enum? name = null)
        {
            // Null takes the first stored entry. A name with no stored string does not fall back
            // to it.
            var connection = new SqlConnection(name != null
                ? _connectionStrings.GetValueOrDefault(name.ToString())
                : _connectionStrings.First().Value);
            await connection.OpenAsync();
            return connection;
        }

        /// <summary>
        /// The token affects only the open. Selection works the same way as in the overload above.
        /// </summary>
        public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, Enum? name = null)
        {
            var connection = new SqlConnection(name != null
                ? _connectionStrings.GetValueOrDefault(name.ToString())
                : _connectionStrings.First().Value);
            await connection.OpenAsync(cancellationToken);
            return connection;
        }

        /// <summary>
        /// The lookup uses the dictionary's default comparer, so the name must match an enum member
        /// name exactly, including case.
        /// </summary>
        public async Task<IDbConnection> ConnectAsync(string name)
        {
            // A null or empty name selects the first entry; any other unknown name does not.
            var connection = new SqlConnection(!string.IsNullOrEmpty(name)
                ? _connectionStrings.GetValueOrDefault(name)
                : _connectionStrings.First().Value);
            await connection.OpenAsync();
            return connection;
        }

        public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, string name)
        {
            var connection = new SqlConnection(!string.IsNullOrEmpty(name)
                ? _connectionStrings.GetValueOrDefault(name)
                : _connectionStrings.First().Value);
            await connection.OpenAsync(cancellationToken);
            return connection;
        }
    }
}
