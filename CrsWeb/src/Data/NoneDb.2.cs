/*
 * Implements IDb with no database behind it. DbKind reports None, ContainsName is false for every
 * name, and each connect and write method throws NotSupportedException as soon as it is called.
 */
using System.Data;
using ComponentsCommon.Interfaces;

namespace CrsWeb.Data
{
    public class NoneDb : IDb
    {
        public RDBMS DbKind => RDBMS.None;

        public Task<IDbConnection> ConnectAsync(Enum? name = null)
        {
            throw new NotSupportedException();
        }

        public Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, Enum? name = null)
        {
            throw new NotSupportedException();
        }

        public Task<IDbConnection> ConnectAsync(string name)
        {
            throw new NotSupportedException();
        }

        public Task<IDbConnection> ConnectAsync(CancellationToken cancellationToken, string name)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns false without checking its input, so a caller that tests the name first never
        /// reaches the throwing methods.
        /// </summary>
        public bool ContainsName(string name) => false;

        public Task WriteAsync<T>(IDbConnection connection, string targetTableName, IList<T> data, IList<ColumnToPropertyMapping>? mappings = null)
        {
            throw new NotSupportedException();
        }

        public Task WriteTableAsync(IDbConnection connection, DataTable table, string? targetTableName = null, IList<ColumnToPropertyMapping>? mappings = null)
        {
            throw new NotSupportedException();
        }
    }
}
