/*
 * Turns a list of objects, or a ready DataTable, into a SQL Server bulk insert. WriteAsync
 * reflects over the Column-attributed properties of T and builds a DataTable whose columns are
 * named after those properties, with one row per item. It then hands that table and
 * property-to-column mappings to WriteTableAsync, which streams it through SqlBulkCopy on the
 * given connection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;
using System.Threading.Tasks;
using ComponentsCommon.Interfaces;
using Microsoft.Data.SqlClient;

namespace ComponentsMs;

public partial class MsDb<TConnectionName>
{
    /// <summary>
    /// Copies the Column-attributed properties of each item (or the given mappings) through
    /// WriteTableAsync.
    /// </summary>
    public Task WriteAsync<T>(IDbConnection connection, string targetTableName, IList<T> data, IList<ColumnToPropertyMapping> mappings = null)
    {
        // An empty name is rejected the same way as null, with ArgumentNullException.
        if (string.IsNullOrEmpty(targetTableName))
        {
            throw new ArgumentNullException(nameof(targetTableName));
        }
        if (data == null)
        {
            throw new ArgumentNullException(nameof(data));
        }
        var properties = typeof(T).GetProperties().Where(p => p.GetCustomAttribute<ColumnAttribute>() is not null).ToList();
        // Default mappings pair each property's Column attribute name with its property name;
        // caller-given mappings are kept as passed and only filtered below.
        mappings ??= properties.Select(p => new ColumnToPropertyMapping(p.GetCustomAttribute<ColumnAttribute>()!.Name, p.Name)).ToList();
        var table = new DataTable(targetTableName);
        foreach (var property in properties)
        {
            // Nullable<T> is unwrapped because a DataTable column holds the underlying type and
            // stores missing values as DBNull.
            table.Columns.Add(property.Name, Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType);
        }
        foreach (var item in data)
        {
            // Values are taken in the same property order as the columns added above, so each
            // array lines up with the table's columns.
            table.Rows.Add(properties.Select(p => p.GetValue(item) ?? DBNull.Value).ToArray());
        }
        // Mappings whose property has no table column, such as one without a Column attribute, are
        // dropped before the copy.
        return WriteTableAsync(connection, table, targetTableName, mappings.Where(m => table.Columns.Contains(m.Property)).ToList());
    }

    public async Task WriteTableAsync(IDbConnection connection, DataTable table, string targetTableName = null, IList<ColumnToPropertyMapping> mappings = null)
    {
        if (table == null)
        {
            throw new ArgumentNullException(nameof(table));
        }

        if (connection == null)
        {
            throw new ArgumentNullException(nameof(connection));
        }

        if (!(connection is SqlConnection sqlConnection))
        {
            // Any IDbConnection other than SqlConnection fails here.
            throw new InvalidCastException(nameof(connection));
        }

        using (var bulk = new SqlBulkCopy(sqlConnection))
        {
            // An explicit target name wins over the table's own name.
            bulk.DestinationTableName = targetTableName ?? table.TableName;

            if (mappings != null)
            {
                foreach (var mapping in mappings)
                {
                    bulk.ColumnMappings.Add(mapping.Property, mapping.Column);
                }
            }
            else
            {
                foreach (DataColumn dataColumn in table.Columns)
                {
                    // Without mappings, each source column goes to a destination column of the
                    // same name.
                    bulk.ColumnMappings.Add(dataColumn.ColumnName, dataColumn.ColumnName);
                }
            }
            await bulk.WriteToServerAsync(table);
        }
    }
}
