/*
 * Holds PostgreSQL connection strings keyed by the names of an enum's members, opens connections
 * by name, and bulk-loads rows through binary COPY. The constructors fill one name-to-string
 * dictionary that every ConnectAsync overload reads, and a null or empty name falls back to the
 * first stored entry. WriteAsync turns a list of objects into one array per target column, using
 * [Column] attributes or the mappings passed in, then streams those arrays row by row to the
 * binary importer. WriteTableAsync streams DataTable rows directly, and both write methods need an
 * open NpgsqlConnection from the caller.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;
using ComponentsCommon.Interfaces;
using Microsoft.Extensions.Configuration;
using Npgsql;
namespace ComponentsPg
{
    public class PgDb<TConnectionName> : IDb where TConnectionName : Enum
    {
        /// <summary>
        /// Maps an enum member name to its normalized connection string; all connect overloads and
        /// ContainsName read it.
        /// </summary>
        private readonly Dictionary<string, string> _connectionStrings;
        public PgDb(IConfiguration config, Action<TConnectionName, NpgsqlConnectionStringBuilder>? manage = null)
        {
            _connectionStrings = [];
            // Looks up the configuration connection string named after each enum member and skips
            // members whose value is missing or empty, so the dictionary can hold fewer entries
            // than the enum has members.
            foreach (var connectionName in Enum.GetValues(typeof(TConnectionName)).Cast<TConnectionName>())
            {
                var connStr = config.GetConnectionString(connectionName.ToString());
                if (string.IsNullOrEmpty(connStr)) continue;
                var builder = new NpgsqlConnectionStringBuilder(connStr);
                // The optional callback may edit the parsed settings for each name before the
                // builder's rebuilt string is stored.
                manage?.Invoke(connectionName, builder);
                _connectionStrings.Add(connectionName.ToString(), builder.ConnectionString);
            }
        }
        public PgDb(string connectionString, TConnectionName connectionName)
        {
            // Parsing through the builder rejects a malformed string when the object is
            // constructed, and stores the string in the same normalized form as the configuration
            // path.
            var builder = new NpgsqlConnectionStringBuilder(connectionString);
            _connectionStrings = new() { { connectionName.ToString(), builder.ConnectionString } };
        }

        public RDBMS DbKind => RDBMS.Postgres;

        public bool ContainsName(string name)
        {
            return _connectionStrings.ContainsKey(name);
        }

        public async Task<IDbConnection> ConnectAsync(Enum? name = null)
        {
            // A null name takes the first entry the dictionary enumerates, which throws
            // InvalidOperationException when nothing was loaded.
            string connectionString = name != null
                ? _connectionStrings.GetValueOrDefault(name.ToString())
                : _connectionStrings.First().Value;
            // The connection is returned already open, and the caller disposes it.
            var con = new NpgsqlConnection(connectionString);
            await con.OpenAsync();
            return con;
        }

        public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, Enum? name = null)
        {
            var connectionString = name != null
                ? _connectionStrings.GetValueOrDefault(name.ToString())
                : _connectionStrings.First().Value;
            var con = new NpgsqlConnection(connectionString);
            await con.OpenAsync(cancellationToken);
            return con;
        }
        #region methods for ConnectAsync with names as string
        public async Task<IDbConnection> ConnectAsync(string name)
        {
            // Here an empty string, like null, selects the first stored entry.
            string connectionString = !string.IsNullOrEmpty(name)
                ? _connectionStrings.GetValueOrDefault(name)
                : _connectionStrings.First().Value;
            var con = new NpgsqlConnection(connectionString);
            await con.OpenAsync();
            return con;
        }

        public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, string name)
        {
            var connectionString = !string.IsNullOrEmpty(name)
                ? _connectionStrings.GetValueOrDefault(name)
                : _connectionStrings.First().Value;
            var con = new NpgsqlConnection(connectionString);
            await con.OpenAsync(cancellationToken);
            return con;
        }
        #endregion

        /// <summary>
        /// Builds the COPY statement in mapping order, and orderedColumnNames is a lazy query over
        /// the same mappings, so row values are later written in exactly this column order;
        /// mappings id and name give COPY t (id,name) FROM STDIN (FORMAT BINARY).
        /// </summary>
        private static string GetCommandText(string targetTableName, IList<ColumnToPropertyMapping> mappings, out IEnumerable<string> orderedColumnNames)
        {
            orderedColumnNames = mappings.Select(m => m.Column);
            string command = $"COPY {targetTableName} ({string.Join(",", orderedColumnNames)}) FROM STDIN (FORMAT BINARY)";
            return command;
        }
        private static IList<ColumnToPropertyMapping> GetGenericMappings<T>()
        {
            var properties = GetProperties<T>();
            // Default mappings pair each [Column] property's column name with the property's own
            // name.
            var mappings = properties.Select(p => new ColumnToPropertyMapping(p.GetCustomAttribute<ColumnAttribute>()!.Name, p.Name)).ToList();
            return mappings;
        }

        private static IList<ColumnToPropertyMapping> GetUniqueMappings<T>(IList<ColumnToPropertyMapping> mappings)
        {
            var properties = GetProperties<T>();
            // Drops null mappings and those whose property is not a [Column] property of T, then
            // keeps only the first mapping for each column, so (id→Id) followed by (id→Key) leaves
            // just (id→Id); this keeps the per-column dictionary keys unique.
            mappings = mappings
                .Where(m => m is not null && properties.Any(p => p.Name == m.Property))
                .GroupBy(m => m.Column)
                .Select(g => g.First())
                .ToList();
            return mappings;
        }

        private static Dictionary<string, Array> InitializeParameterValues<T>(IList<ColumnToPropertyMapping> mappings, int numberOfRows)
        {
            var parameterValues = new Dictionary<string, Array>(mappings.Count);
            var properties = GetProperties<T>().ToDictionary(p => p.Name);
            foreach (var mapping in mappings)
            {
                var property = properties[mapping.Property];
                // Creates one typed array per column, sized to the row count, so an int property
                // with three rows gets int[3].
                parameterValues[mapping.Column] = Array.CreateInstance(property.PropertyType, numberOfRows);
            }
            return parameterValues;
        }

        private static void FillParameterValues<T>(IList<ColumnToPropertyMapping> mappings, Dictionary<string, Array> parameterValues, IList<T> data)
        {
            var itemType = typeof(T);
            for (var i = 0; i != data.Count; ++i)
            {
                var item = data[i];
                foreach (var pair in parameterValues)
                {
                    // Finds the property for this column through its mapping and reads it by
                    // reflection into slot i, so the array index equals the row index in data.
                    var propertyName = mappings.FirstOrDefault(x => x.Column == pair.Key)?.Property;
                    if (!string.IsNullOrEmpty(propertyName))
                    {
                        var values = pair.Value;
                        object? itemPropertyValue = itemType.GetProperty(propertyName)!.GetValue(item);
                        values.SetValue(itemPropertyValue, i);
                    }
                }
            }
        }
        private static IEnumerable<PropertyInfo> GetProperties<T>()
        {
            return typeof(T).GetProperties().Where(p => p.GetCustomAttribute<ColumnAttribute>() is not null);
        }

        public async Task WriteAsync<T>(IDbConnection connection, string targetTableName, IList<T> data, IList<ColumnToPropertyMapping>? mappings = default)
        {
            if (string.IsNullOrEmpty(targetTableName))
            {
                throw new ArgumentNullException(nameof(targetTableName));
            }
            if (data == null)
            {
                throw new ArgumentNullException(nameof(data));
            }
            if (mappings == null)
            {
                mappings = GetGenericMappings<T>();
            }
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            if (connection is not NpgsqlConnection npgsqlConn)
            {
                throw new InvalidCastException(nameof(connection));
            }
            mappings = GetUniqueMappings<T>(mappings);
            var parameterValues = InitializeParameterValues<T>(mappings, data.Count);
            FillParameterValues(mappings, parameterValues, data);
            // Every array has data.Count as its length, so the first one gives the row count; an
            // empty list returns before any COPY starts.
            var dataLength = parameterValues.First().Value.Length;
            if (dataLength == 0)
                return;
            // Disposing the importer without reaching CompleteAsync cancels the import, so an
            // exception inside the loop commits no rows.
            using var writer = await npgsqlConn.BeginBinaryImportAsync(GetCommandText(targetTableName, mappings, out var orderedColumnNames));
            for (var i = 0; i != dataLength; ++i)
            {
                await writer.StartRowAsync();
                foreach (var columnName in orderedColumnNames)
                {
                    // Values go out in orderedColumnNames order, which matches the COPY column
                    // list.
                    await writer.WriteAsync(parameterValues[columnName].GetValue(i));
                }
            }
            await writer.CompleteAsync();
        }
        public async Task WriteTableAsync(IDbConnection connection, DataTable table, string? targetTableName = default, IList<ColumnToPropertyMapping>? mappings = default)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }
            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }
            if (connection is not NpgsqlConnection con)
            {
                throw new InvalidCastException(nameof(connection));
            }
            if (mappings == null)
            {
                // Without mappings, each DataTable column maps to a target column of the same
                // name, in table column order.
                mappings = [];
                foreach (DataColumn col in table.Columns)
                {
                    mappings.Add(new ColumnToPropertyMapping(col.ColumnName, col.ColumnName));
                }
            }
            // The target table defaults to the DataTable's own name; there is no duplicate
            // filtering or empty check here, so a table with zero rows still runs an empty COPY.
            using var writer = await con.BeginBinaryImportAsync(GetCommandText(targetTableName ?? table.TableName, mappings, out var _));
            for (int i = 0; i < table.Rows.Count; i++)
            {
                var row = table.Rows[i];
                await writer.StartRowAsync();
                foreach (var col in mappings)
                {
                    // Property names the source DataTable column and Column names the target, so
                    // values are read by source name in mapping order.
                    await writer.WriteAsync(row[col.Property]);
                }
            }
            await writer.CompleteAsync();
        }
    }

}
