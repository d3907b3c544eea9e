/*
 * Provides the same connection handling as OraDb, but writes rows with a parameterized INSERT
 * executed once per row instead of a bulk copy. Connection strings are stored by enum member name,
 * and the ConnectAsync overloads open a connection by name, falling back to the first stored
 * entry. WriteAsync copies every public property of T into a DataTable and hands it to
 * WriteTableAsync. WriteTableAsync builds one INSERT statement from the table's columns and
 * rebinds parameter values for each row.
 */
using ComponentsCommon.Interfaces;
using Microsoft.Extensions.Configuration;
using Oracle.ManagedDataAccess.Client;
using Oracle.ManagedDataAccess.Types;
using System.Data;
using System.Reflection;
using System.Text;

namespace ComponentsOra;

/// <summary>
/// Extended implementation of the <see cref="IDb" /> interface for Oracle database operations.
/// </summary>
/// <typeparam name="TConnectionName">Enum type defining connection names in configuration</typeparam>
/// <remarks>
/// Compatible with Oracle 19 and 10+.
/// This class provides an alternative implementation of bulk operations compared to
/// the standard <see cref="OraDb{TConnectionName}" />, using parameterized insert commands
/// instead of OracleBulkCopy for writing data, providing broader compatibility.
/// </remarks>
public class OraDbExt<TConnectionName> : IDb
    where TConnectionName : System.Enum
{
    private readonly Dictionary<string, string> _connectionStrings = new();
    private readonly bool _useHourOffsetForUnsupportedTimezone;
    private readonly bool _keepAlive;

    /// <summary>
    /// Only enum members with a non-empty configured connection string are stored, after the
    /// optional callback edits each builder. Unlike OraDb, no OraDb:ORA19 key is read.
    /// </summary>
    public OraDbExt(IConfiguration config, Action<TConnectionName, OracleConnectionStringBuilder>? manage = null)
    {
        foreach (TConnectionName connectionName in Enum.GetValues(typeof(TConnectionName)))
        {
            var connectionString = config.GetConnectionString(connectionName.ToString());
            if (!string.IsNullOrEmpty(connectionString))
            {
                var builder = new OracleConnectionStringBuilder(connectionString);
                manage?.Invoke(connectionName, builder);
                _connectionStrings.Add(connectionName.ToString(), builder.ConnectionString);
            }
        }
        _useHourOffsetForUnsupportedTimezone = config.GetValue("OraDb:UseHourOffsetForUnsupportedTimezone", false);
        _keepAlive = config.GetValue("OraDb:KeepAlive", false);
    }

    /// <summary>
    /// Stores a single entry, and the time-zone and keep-alive flags stay false.
    /// </summary>
    public OraDbExt(string connectionString, TConnectionName connectionName)
    {
        var builder = new OracleConnectionStringBuilder(connectionString);
        _connectionStrings = new()
            {
                { connectionName.ToString(), builder.ConnectionString }
            };
    }
    /// <summary>
    /// Always reports ORA19, whatever server is connected.
    /// </summary>
    public RDBMS DbKind => RDBMS.ORA19;

    public bool ContainsName(string name) => _connectionStrings.ContainsKey(name);

    public async Task<IDbConnection> ConnectAsync(Enum? name = null)
    {
        // An unknown name gives a null connection string. A null name uses the first stored entry,
        // and that throws if nothing was configured.
        var connectionString = name != null ? _connectionStrings!.GetValueOrDefault(name.ToString()!)! : _connectionStrings!.First().Value;
        OracleConnection con = new(connectionString);
        con.UseHourOffsetForUnsupportedTimezone = _useHourOffsetForUnsupportedTimezone;
        con.KeepAlive = _keepAlive;

        await con.OpenAsync();
        return con;
    }
    public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, Enum? name = null)
    {
        var connectionString = name != null ? _connectionStrings!.GetValueOrDefault(name.ToString()!)! : _connectionStrings!.First().Value;
        OracleConnection con = new(connectionString);
        con.UseHourOffsetForUnsupportedTimezone = _useHourOffsetForUnsupportedTimezone;
        con.KeepAlive = _keepAlive;

        await con.OpenAsync(cancellationToken);
        return con;
    }
    public async Task<IDbConnection> ConnectAsync(string name)
    {
        var connectionString = !string.IsNullOrEmpty(name) ? _connectionStrings!.GetValueOrDefault(name)! : _connectionStrings!.First().Value;
        OracleConnection con = new(connectionString);
        con.UseHourOffsetForUnsupportedTimezone = _useHourOffsetForUnsupportedTimezone;
        con.KeepAlive = _keepAlive;

        await con.OpenAsync();
        return con;
    }
    public async Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, string name)
    {
        var connectionString = !string.IsNullOrEmpty(name) ? _connectionStrings!.GetValueOrDefault(name)! : _connectionStrings!.First().Value;
        OracleConnection con = new(connectionString);
        con.UseHourOffsetForUnsupportedTimezone = _useHourOffsetForUnsupportedTimezone;
        con.KeepAlive = _keepAlive;

        await con.OpenAsync(cancellationToken);
        return con;
    }

    private static void AddObjectToDataTable<T>(DataTable table, T obj)
    {
        DataRow row = table.NewRow();
        // Every public property whose name matches a column is copied, and null becomes DBNull so
        // the row accepts it whatever the column type.
        foreach (var prop in typeof(T).GetProperties())
        {
            if (table.Columns.Contains(prop.Name))
                row[prop.Name] = prop.GetValue(obj) ?? DBNull.Value;
        }

        table.Rows.Add(row);
    }

    public async Task WriteAsync<T>(IDbConnection connection, string targetTableName, IList<T> data, IList<ColumnToPropertyMapping>? mappings = null)
    {
        DataTable table = new DataTable()
        {
            TableName = targetTableName,
        };
        // Unlike OraDb, all public properties become columns, with no ColumnAttribute filtering or
        // renaming, so column names are the property names.
        PropertyInfo[] properties = typeof(T).GetProperties();
        foreach (var item in properties)
        {
            // Nullable<T> properties use their underlying type because DataTable columns cannot be
            // Nullable.
            table.Columns.Add(item.Name, Nullable.GetUnderlyingType(item.PropertyType) ?? item.PropertyType);
        }
        foreach (T item in data)
        {
            AddObjectToDataTable(table, item);
        }
        // The table's TableName was set to targetTableName, and that is the name the INSERT text
        // uses.
        await WriteTableAsync(connection, table, targetTableName, mappings);
    }

    public Task WriteTableAsync(IDbConnection connection, DataTable table, string? targetTableName = null, IList<ColumnToPropertyMapping>? mappings = null)
    {
        if (table == null)
        {
            throw new ArgumentNullException(nameof(table));
        }
        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }
        if (connection is not OracleConnection con)
        {
            throw new InvalidCastException(nameof(connection));
        }
        // The command is reused for every row, and only its parameter collection changes.
        using (var cmd = con.CreateCommand())
        {
            StringBuilder sql = new StringBuilder();
            StringBuilder val = new StringBuilder();
            sql.Append("insert into ");
            sql.Append(table.TableName);
            sql.Append(" (");
            bool isAppend = false;
            foreach (DataColumn col in table.Columns)
            {
                if (isAppend)
                {
                    sql.Append(", ");
                    val.Append(", ");
                }
                else
                {
                    isAppend = true;
                }
                // Names go into the SQL text as written and unquoted, so table and column names
                // must be valid Oracle identifiers; only values travel as parameters. For columns
                // ID and NAME on table T, the text becomes "insert into T (ID, NAME) values( :ID,
                // :NAME)".
                sql.Append(col.ColumnName);
                val.Append(":");
                val.Append(col.ColumnName);
            }
            sql.Append(") values( ");
            sql.Append(val);
            sql.Append(")");

            cmd.CommandText = sql.ToString();
            foreach (DataRow dr in table.Rows)
            {
                // Clearing and rebuilding for each row keeps exactly one parameter per column.
                // Parameters are added in column order, which matches the placeholder order, so
                // they line up whether bound by position or by name.
                cmd.Parameters.Clear();

                foreach (DataColumn col in table.Columns)
                {
                    var param = cmd.CreateParameter();
                    param.ParameterName = col.ColumnName;
                    param.Value = dr[col.ColumnName];
                    cmd.Parameters.Add(param);
                }
                // Each row is one round trip, and with zero rows nothing executes. An exception
                // stops the loop after the earlier rows have already been sent.
                cmd.ExecuteNonQuery();
            }

        }
        // All the work above is synchronous, so the task is already complete.
        return Task.FromResult(0);
    }

}
