/*
 * Implements IDbBulkWriter without doing any writing: both methods throw NotImplementedException,
 * so a bulk write routed through this class fails at the moment it is called.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;
using ComponentsCommon.Interfaces;

namespace CrsWeb.Data;

public class NoneDbBulkWriter : IDbBulkWriter
{
    public Task WriteAsync<T>(IDbConnection connection, string targetTableName, IList<T> data, IList<ColumnToPropertyMapping> mappings = null)
    {
        throw new NotImplementedException();
    }

    public Task WriteTableAsync(IDbConnection connection, DataTable table, string targetTableName = null, IList<ColumnToPropertyMapping> mappings = null)
    {
        throw new NotImplementedException();
    }
}
