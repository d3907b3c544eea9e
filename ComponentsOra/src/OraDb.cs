/*
 * Builds named Oracle connection strings from configuration or from a single supplied string,
 * opens connections by name, and bulk-loads rows through OracleBulkCopy. Construction fills a
 * name-to-connection-string dictionary that every ConnectAsync overload reads, and a null or empty
 * name falls back to the first entry the dictionary enumerates. WriteAsync turns a list of objects
 * into a DataTable from properties carrying ColumnAttribute, filtered and deduplicated by
 * GetUniqueMappings, then bulk copies it. WriteTableAsync bulk copies a caller-built DataTable
 * directly. Connections are returned already open, and the caller disposes them.
 */
using ComponentsCommon.Interfaces;
using Microsoft.Extensions.Configuration;
using Oracle.ManagedDataAccess.Client;
using System.Collections;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;

namespace ComponentsOra;

/// <summary>
///     Compatible with Oracle 19 and 10+ RDBMS
/// </summary>
/// <typeparam name="TConnectionName"></typeparam>
public class OraDb<TConnectionName> : IDb
    where TConnectionName : System.Enum
{
    /// <summary>
    /// Keyed by enum member name, so a lookup works with either an enum value's ToString or a plain
    /// string.
    /// </summary>
    private readonly Dictionary<string, string> _connectionStrings = new();
    private readonly bool _useHourOffsetForUnsupportedTimezone;
    private readonly bool _keepAlive;

    public OraDb(IConfiguration config, Action<TConnectionName, OracleConnectionStringBuilder>? manage = null)
    {
        // Each enum member is looked up by name among the configured connection strings, and
        // members with a missing or empty string are skipped. The dictionary may therefore hold
        // fewer entries than the enum has members, or none, and with none the first-entry fallback
        // throws. Members sharing a numeric value produce the same name, and Add then throws.
        foreach (TConnectionName connectionName in Enum.GetValues(typeof(TConnectionName)))
        {
            var connectionString = config.GetConnectionString(connectionName.ToString());
            if (!string.IsNullOrEmpty(connectionString))
            {
                var builder = new OracleConnectionStringBuilder(connectionString);
                // The callback gets the parsed builder before it is serialized back, so each
                // connection's settings can be altered before the string is stored.
                manage?.Invoke(connectionName, builder);
                _connectionStrings.Add(connectionName.ToString(), builder.ConnectionString);
            }
        }
        _useHourOffsetForUnsupportedTimezone = config.GetValue("OraDb:UseHourOffsetForUnsupportedTimezone", false);
        _keepAlive = config.GetValue("OraDb:KeepAlive", false);
        // The configuration key OraDb:ORA19 defaults to true, so only an explicit false selects
        // ORA10.
        DbKind = config.GetValue("OraDb:ORA19", true)? RDBMS.ORA19: RDBMS.ORA10;
    }

    /// <summary>
    /// Holds one connection under the given name, and the time-zone and keep-alive flags stay
    /// false. Any dbKind other than ORA19 is stored as ORA10.
    /// </summary>
    public OraDb(string connectionString, TConnectionName connectionName, RDBMS dbKind = RDBMS.ORA19)
    {
        var builder = new OracleConnectionStringBuilder(connectionString);
        _connectionStrings = new()
            {
                { connectionName.ToString(), builder.ConnectionString }
            };
        DbKind = dbKind== RDBMS.ORA19? RDBMS.ORA19: RDBMS.ORA10;
    }

    public RDBMS DbKind { get; }

    public bool ContainsName(string name) => _connectionStrings.ContainsKey(name);

    /// <summary>
    /// A name not in the dictionary yields a null connection string from GetValueOrDefault.
    /// Matching uses only the member name, so an Enum of another type with the same member name
    /// selects the same entry.
    /// </summary>
    public async Task<IDbConnection> ConnectAsync(Enum? name = null)
    {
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

    
    /// <summary>
    /// Every property returned by GetProperties carries a ColumnAttribute, so the forced
    /// dereference holds; a null attribute Name falls back to the property name.
    /// </summary>
    private static IList<ColumnToPropertyMapping> GetGenericMappings<T>()
    {
        var properties = GetProperties<T>();
        // For example, [Column("CUST_ID")] on Id maps column CUST_ID to property Id, while a bare
        // [Column] on Name maps Name to Name.
        List<ColumnToPropertyMapping> list = [.. properties.Select(p => new ColumnToPropertyMapping(p.GetCustomAttribute<ColumnAttribute>()!.Name ?? p.Name, p.Name))];
        return list;
    }

    private static IList<ColumnToPropertyMapping> GetUniqueMappings<T>(IList<ColumnToPropertyMapping> mappings)
    {
        var properties = GetProperties<T>();
        // Drops null mappings and any whose Property is not a ColumnAttribute property of T, then
        // keeps the first mapping per column; for example, (ID, Id) followed by (ID, Code) leaves
        // only (ID, Id). This lets the dictionary lookup in WriteAsync succeed and adds each
        // DataTable column only once.
        mappings = mappings.Where(m => m != null && properties.Any(p => p.Name == m.Property))
            .GroupBy(m => m.Column)
            .Select(g => g.First()).ToList();
        return mappings;
    }

    private static IEnumerable<PropertyInfo> GetProperties<T>()
    {
        // The parameterless GetProperties returns public instance properties, and only those with
        // ColumnAttribute are kept.
        return typeof(T).GetProperties().Where(p => p.GetCustomAttribute<ColumnAttribute>() != null);
    }

    public Task WriteAsync<T>(IDbConnection connection, string targetTableName, IList<T> data,
        IList<ColumnToPropertyMapping> mappings = null!)
    {
        if (string.IsNullOrEmpty(targetTableName))
        {
            throw new ArgumentNullException(nameof(targetTableName));
        }

        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }

        // Caller mappings also pass through GetUniqueMappings below, so one that names a property
        // without ColumnAttribute is dropped.
        mappings ??= GetGenericMappings<T>();

        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }
        if (connection is not OracleConnection con)
        {
            throw new InvalidCastException(nameof(connection));
        }

        mappings = GetUniqueMappings<T>(mappings);

        DataTable table = new();
        var propertyDict = GetProperties<T>().ToDictionary(p => p.Name);
        foreach (var item in mappings)
        {
            PropertyInfo property = propertyDict[item.Property!];
            // DataTable columns cannot be Nullable<T>, so int? becomes an int column and nulls are
            // held as DBNull.
            table.Columns.Add(item.Column, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
        }

        var destinationProperties = typeof(T);
        foreach (var item in data)
        {
            DataRow row = table.NewRow();
            foreach (DataColumn col in table.Columns)
            {
                // Mappings are unique per column, so this finds the mapping that created the
                // column.
                var prop = mappings!.FirstOrDefault(x => x.Column == col.ColumnName)?.Property;
                if (!string.IsNullOrEmpty(prop))
                {
                    var cellValue = destinationProperties.GetProperty(prop!)!.GetValue(item);
                    // Null values and empty strings are left unassigned, so the cell keeps its
                    // default DBNull and the database receives NULL.
                    if (cellValue != null)
                    {
                        if (cellValue is string)
                        {
                            if (!string.IsNullOrEmpty(cellValue as string))
                            {
                                row[col.ColumnName] = cellValue;
                            }
                        }
                        else
                        {
                            row[col.ColumnName] = cellValue;
                        }
                    }
                }
            }
            table.Rows.Add(row);
        }

        // Each DataTable column maps to a destination column of the same name, so every mapping's
        // Column must match a column in the target table.
        using (OracleBulkCopy bulk_copy = new(con))
        {
            bulk_copy.DestinationTableName = targetTableName;
            foreach (DataColumn col in table.Columns)
            {
                bulk_copy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
            }
            // The copy runs synchronously, and the returned task is already complete.
            bulk_copy.WriteToServer(table);
        }

        return Task.FromResult(0);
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
        using OracleBulkCopy bulk_copy = new(con);
        // A null targetTableName falls back to the DataTable's own TableName.
        bulk_copy.DestinationTableName = targetTableName ?? table.TableName;
        if (mappings != null)
        {
            foreach (var mapping in mappings)
            {
                // Here Property names a source column in the DataTable and Column names the
                // destination; for example, (Property "Id", Column "CUST_ID") copies table column
                // Id into CUST_ID.
                bulk_copy.ColumnMappings.Add(mapping.Property, mapping.Column);
            }
        }
        else
        {
            foreach (DataColumn col in table.Columns)
            {
                bulk_copy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
            }
        }
        bulk_copy.WriteToServer(table);

        return Task.FromResult(0);
    }

}
