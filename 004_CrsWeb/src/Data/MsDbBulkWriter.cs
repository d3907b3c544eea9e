using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ComponentsCommon.Interfaces;
using Microsoft.Data.SqlClient;

namespace CrsWeb.Data;

/// <summary>
/// SQL Server implementation of IDbBulkWriter using SqlBulkCopy.
/// </summary>
public class MsDbBulkWriter : IDbBulkWriter
{
    public Task WriteAsync<T>(IDbConnection connection, string targetTableName, IList<T> data, IList<ColumnToPropertyMapping> mappings = null)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Copies every row of table into targetTableName, or into table.TableName when none is given.
    /// </summary>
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

        // SqlBulkCopy needs a SqlConnection, so any other IDbConnection is rejected.
        if (!(connection is SqlConnection sqlConnection))
        {
            throw new InvalidCastException(nameof(connection));
        }

        using (var bulk = new SqlBulkCopy(sqlConnection))
        {
            bulk.DestinationTableName = targetTableName ?? table.TableName;

            // With mappings, only the mapped columns are copied, from Property in the source table
            // to Column in the target.
            if (mappings != null)
            {
                foreach (var mapping in mappings)
                {
                    bulk.ColumnMappings.Add(mapping.Property, mapping.Column);
                }
            }
            else
            {
                // Without mappings, columns are matched by identical name, so each source column
                // must exist in the target.
                foreach (DataColumn dataColumn in table.Columns)
                {
                    bulk.ColumnMappings.Add(dataColumn.ColumnName, dataColumn.ColumnName);
                }
            }
            await bulk.WriteToServerAsync(table);
        }
    }
}
