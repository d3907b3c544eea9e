/*
 * Writes a DataTable into an Oracle table by first deleting every row of the target table and then
 * running one parameterized insert per DataTable row, all on the caller's connection. The generic
 * object-list write always throws NotSupportedException.
 */
using ComponentsCommon.Interfaces;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Text;

namespace CrsWeb.Data
{
    public class OraDbBulkWriterExt : IDbBulkWriter
    {
        public Task WriteAsync<T>(IDbConnection connection, string targetTableName,
            IList<T> data, IList<ColumnToPropertyMapping> mappings = null)
        {
            throw new NotSupportedException();
        }

        public Task WriteTableAsync(IDbConnection connection, DataTable table,
            string targetTableName = null, IList<ColumnToPropertyMapping> mappings = null)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (connection is not OracleConnection typedConnection)
            {
                throw new InvalidCastException(nameof(connection));
            }

            // One command object serves both the delete and the inserts, its text being replaced
            // between them; no transaction is started here, so the delete and the inserts are
            // grouped only by whatever transaction the caller already holds.
            using (OracleCommand cmd = typedConnection.CreateCommand())
            {
                StringBuilder sb = new StringBuilder();
                StringBuilder paramNames = new StringBuilder();

                cmd.CommandText = "delete from " + (targetTableName ?? table.TableName);
                cmd.ExecuteNonQuery();

                sb.Append("insert into ");
                sb.Append(targetTableName ?? table.TableName);
                sb.Append(" (");
                // isFirst becomes true after the first column, so a comma is placed before every
                // later column; columns A and B on table T give "insert into T (A, B) values( :A,
                // :B)".
                bool isFirst = false;
                foreach (DataColumn column in table.Columns)
                {
                    if (isFirst)
                    {
                        sb.Append(", ");
                        paramNames.Append(", ");
                    }
                    else
                    {
                        isFirst = true;
                    }

                    sb.Append(column.ColumnName);
                    paramNames.Append(":");
                    paramNames.Append(column.ColumnName);
                }

                sb.Append(") values( ");
                sb.Append(paramNames);
                sb.Append(")");

                cmd.CommandText = sb.ToString();
                foreach (DataRow row in table.Rows)
                {
                    // Parameters are rebuilt for each row, each named after its column to bind the
                    // matching :name placeholder and holding that row's cell value, DBNull for an
                    // empty cell.
                    cmd.Parameters.Clear();
                    foreach (DataColumn column in table.Columns)
                    {
                        var param = cmd.CreateParameter();
                        param.ParameterName = column.ColumnName;
                        param.Value = row[column.ColumnName];
                        cmd.Parameters.Add(param);
                    }

                    cmd.ExecuteNonQuery();
                }
            }

            return Task.FromResult(0);
        }
    }
}
