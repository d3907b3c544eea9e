using System.Data;

namespace ComponentsCommon.Interfaces;

/// <summary>
/// Provides an asynchronous API for inserting many records into a database table with a single batch operation.
/// </summary>
public interface IDbBulkWriter
{
    /// <summary>
    /// Inserts multiple records into the specified table with a single batch operation.
    /// </summary>
    /// <typeparam name="T">A model class type that will be written to the database table.</typeparam>
    /// <param name="connection">Database connection.</param>
    /// <param name="targetTableName">Database table name.</param>
    /// <param name="data">A collection of records to be written.</param>
    /// <param name="mappings">
    /// Maps table columns to the properties of the model that will be written.
    /// Use this property when model properties and database table columns do
    /// not have the same name.
    /// </param>
    Task WriteAsync<T>(IDbConnection connection, string targetTableName, IList<T> data, IList<ColumnToPropertyMapping>? mappings = default(IList<ColumnToPropertyMapping>));

    /// <summary>
    /// Inserts multiple records into the specified table with a single batch operation.
    /// </summary>
    /// <param name="connection">Database connection.</param>
    /// <param name="table">A data to be inserted.</param>
    /// <param name="targetTableName">Database table name. Defaults to the name or <see cref="DataTable.TableName"/>.</param>
    /// <param name="mappings">
    /// Maps table columns to <see cref="DataRow"/> columns.
    /// Use this property when rows and database table columns do
    /// not have the same name.
    /// </param>
    Task WriteTableAsync(IDbConnection connection, DataTable table, string? targetTableName = default(string), IList<ColumnToPropertyMapping>? mappings = default(IList<ColumnToPropertyMapping>));
}
