using System.Data;
using ComponentsCommon.Interfaces;
using Microsoft.Data.SqlClient;
namespace CrsWeb.Data
{
    public partial class MsDb : IDb
    {
        public RDBMS DbKind => RDBMS.SQLServer;

        /// <summary>
        /// Builds the name-to-connection-string map once; connections made later only look names up
        /// here.
        /// </summary>
        public MsDb(IConfiguration config)
        {
            _connectionStrings = new Dictionary<string, string>();

            // Only names defined in DbConnectionName are read, so any other configured connection
            // string is never available.
            foreach (DbConnectionName name in Enum.GetValues(typeof(DbConnectionName)))
            {
                var cString = config.GetConnectionString(name.ToString());
                // A missing or empty entry is skipped, so asking for that name later finds no
                // string.
                if (!string.IsNullOrEmpty(cString))
                {
                    // Parsing through the builder makes a malformed string throw here, at
                    // construction, rather than at first connect.
                    var connectBuilder = new SqlConnectionStringBuilder(cString);
                    _connectionStrings.Add(name.ToString(), connectBuilder.ConnectionString);
                }
            }
        }

        /// <summary>
        /// The caller receives an already opened connection and owns disposing it.
        /// </summary>
        public async Task<IDbConnection> ConnectAsync(Enum name = null)
        {
            // Any enum's member name is used as the key, and null means DefaultConnection. A name
            // with no stored string does not fall back to the default.
            var connection = new SqlConnection(_connectionStrings.GetValueOrDefault((name ?? DbConnectionName.DefaultConnection).ToString()));
            await connection.OpenAsync();
            return connection;
        }

        public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, Enum name = null)
        {
            var connection = new SqlConnection(_connectionStrings.GetValueOrDefault((name ?? DbConnectionName.DefaultConnection).ToString()));
            await connection.OpenAsync(cancellationToken);
            return connection;
        }

        public async Task<IDbConnection> ConnectAsync(string name)
        {
            // A null or empty name selects DefaultConnection; any other unknown name does not.
            var connection = new SqlConnection(_connectionStrings.GetValueOrDefault(!string.IsNullOrEmpty(name) ? name : DbConnectionName.DefaultConnection.ToString()));
            await connection.OpenAsync();
            return connection;
        }

        public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, string name)
        {
            var connection = new SqlConnection(_connectionStrings.GetValueOrDefault(!string.IsNullOrEmpty(name) ? name : DbConnectionName.DefaultConnection.ToString()));
            await connection.OpenAsync(cancellationToken);
            return connection;
        }
    }
}
