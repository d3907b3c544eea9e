/*
 * Writes rows into an Oracle table with OracleBulkCopy, either from a list of objects or from a
 * ready DataTable. For objects, the public properties that carry ColumnAttribute supply both the
 * default mappings and the values. WriteAsync filters the mappings, builds a DataTable whose
 * columns follow them, copies each element's property values into rows and bulk-copies that table.
 * Both methods finish all work synchronously before returning a completed task, and both accept
 * only an OracleConnection.
 */
using ComponentsCommon.Interfaces;
using Oracle.ManagedDataAccess.Client;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;

namespace CrsWeb.Data
{
    public class OraDbBulkWriter : IDbBulkWriter
    {
        /// <summary>
        /// Builds one mapping per ColumnAttribute-marked property, pairing the attribute's Name as
        /// the column with the property name; WriteAsync uses it only when the caller passes no
        /// mappings.
        /// </summary>
        private IList<ColumnToPropertyMapping> GetGenericMappings<T>()
        {
            var properties = GetProperties<T>();
            var genericMappings = properties
                .Select(p => new ColumnToPropertyMapping(
                    p.GetCustomAttribute<ColumnAttribute>().Name, p.Name))
                .ToList();
            return genericMappings;
        }

        /// <summary>
        /// Drops null mappings and those whose Property is not a ColumnAttribute-marked property of
        /// T, then keeps the first mapping for each column name; for example (ID→Id) and (ID→Key)
        /// reduce to (ID→Id). This keeps the property lookup and the DataTable column add in
        /// WriteAsync from meeting an unknown property or a duplicate column.
        /// </summary>
        private static IList<ColumnToPropertyMapping> GetUniqueMappings<T>(IList<ColumnToPropertyMapping> mappings)
        {
            var properties = GetProperties<T>();
            mappings = mappings
                .Where(m => m != null && properties.Any(p => p.Name == m.Property))
                .GroupBy(m => m.Column)
                .Select(g => g.First())
                .ToList();
            return mappings;
        }

        /// <summary>
        /// Only public properties with ColumnAttribute take part; any other property is never
        /// mapped or read. The query is lazy and is evaluated again on each enumeration.
        /// </summary>
        private static IEnumerable<PropertyInfo> GetProperties<T>()
        {
            return typeof(T).GetProperties()
                .Where(p => p.GetCustomAttribute<ColumnAttribute>() != null);
        }

        public Task WriteAsync<T>(IDbConnection connection, string targetTableName,
            IList<T> data, IList<ColumnToPropertyMapping> mappings = null)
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

            // OracleBulkCopy needs an OracleConnection, so any other IDbConnection is rejected
            // with an InvalidCastException that carries the parameter name.
            if (connection is not OracleConnection typedConnection)
            {
                throw new InvalidCastException(nameof(connection));
            }

            mappings = GetUniqueMappings<T>(mappings);
            var table = new DataTable();
            var properties = GetProperties<T>().ToDictionary(p => p.Name, p => p);
            foreach (var map in mappings)
            {
                var pi = properties[map.Property];
                // A DataTable column cannot have a Nullable<T> type, so an int? property yields an
                // int column; a null value is kept by leaving the cell unset.
                table.Columns.Add(map.Column, Nullable.GetUnderlyingType(pi.PropertyType) ?? pi.PropertyType);
            }

            var type = typeof(T);
            foreach (T element in data)
            {
                var row = table.NewRow();
                foreach (DataColumn col in table.Columns)
                {
                    // Each cell finds its property by scanning the mappings for the column name;
                    // after GetUniqueMappings column names are unique, so the match is the mapping
                    // that created the column.
                    string propName = mappings.FirstOrDefault(x => x.Column == col.ColumnName)?.Property;
                    if (!string.IsNullOrEmpty(propName))
                    {
                        object val = type.GetProperty(propName).GetValue(element);
                        // Null values and empty strings are both skipped, leaving the cell at
                        // DBNull, so an empty string reaches the database as null.
                        if (val != null)
                        {
                            if (val is string)
                            {
                                if (!string.IsNullOrEmpty(val as string))
                                {
                                    row[col.ColumnName] = val;
                                }
                            }
                            else
                            {
                                row[col.ColumnName] = val;
                            }
                        }
                    }
                }

                table.Rows.Add(row);
            }

            // Destination columns are mapped by name, one to one with the DataTable columns, so
            // the target table needs columns named exactly as the mapping Column values.
            using (OracleBulkCopy bulkCopy = new OracleBulkCopy(typedConnection))
            {
                bulkCopy.DestinationTableName = targetTableName;
                foreach (DataColumn col in table.Columns)
                {
                    bulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                }

                bulkCopy.WriteToServer(table);
            }

            // The copy has already completed synchronously; a finished task is returned to satisfy
            // the interface.
            return Task.FromResult(0);
        }

        /// <summary>
        /// The destination defaults to the table's TableName. With mappings, each map's Property
        /// names the source DataTable column and its Column the destination column; without them
        /// every DataTable column goes to a destination column of the same name. Mappings here are
        /// neither filtered nor checked against the table.
        /// </summary>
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

            using (OracleBulkCopy bulkCopy = new OracleBulkCopy(typedConnection))
            {
                bulkCopy.DestinationTableName = targetTableName ?? table.TableName;
                if (mappings != null)
                {
                    foreach (ColumnToPropertyMapping map in mappings)
                    {
                        bulkCopy.ColumnMappings.Add(map.Property, map.Column);
                    }
                }
                else
                {
                    foreach (DataColumn col in table.Columns)
                    {
                        bulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                    }
                }

                bulkCopy.WriteToServer(table);
            }

            return Task.FromResult(0);
        }
    }
}
