/*
 * Writes data into a PostgreSQL table through Npgsql's binary COPY import. For object lists,
 * WriteAsync derives or filters mappings from ColumnAttribute properties,
 * InitializeParameterValues creates one typed array per column and FillParameterValues fills them
 * from each element, then the rows are streamed in the order of the COPY column list.
 * WriteTableAsync streams an existing DataTable directly, reading each mapping's Property as the
 * source column. Both require an NpgsqlConnection and await the import.
 */
using ComponentsCommon.Interfaces;
using Npgsql;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Reflection;

namespace CrsWeb.Data
{
    public class PgDbBulkWriter : IDbBulkWriter
    {
        /// <summary>
        /// The COPY column list and orderedColumnNames come from the same mappings in the same
        /// order, so values written per row in that order land in the right columns; names go into
        /// the text unquoted. Table t with columns id and name gives "COPY t (id,name) FROM STDIN
        /// (FORMAT BINARY)".
        /// </summary>
        private static string GetCommandText(string targetTableName,
            IList<ColumnToPropertyMapping> mappings, out IEnumerable<string> orderedColumnNames)
        {
            orderedColumnNames = mappings.Select(m => m.Column);
            string commandText = $"COPY {targetTableName} ({string.Join(",", orderedColumnNames)}) FROM STDIN (FORMAT BINARY)";
            return commandText;
        }

        private IList<ColumnToPropertyMapping> GetGenericMappings<T>()
        {
            var properties = GetProperties<T>();
            var genericMappings = properties
                .Select(p => new ColumnToPropertyMapping(
                    p.GetCustomAttribute<ColumnAttribute>().Name, p.Name))
                .ToList();
            return genericMappings;
        }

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
        /// Creates one array per destination column, sized to the row count and typed with the
        /// property's own type, so a nullable property keeps a nullable element type that can hold
        /// null. Keys are column names, made unique by GetUniqueMappings.
        /// </summary>
        private static Dictionary<string, Array> InitializeParameterValues<T>(
            IList<ColumnToPropertyMapping> mappings, int numberOfRows)
        {
            var parameterValues = new Dictionary<string, Array>(mappings.Count);
            var properties = GetProperties<T>().ToDictionary(p => p.Name, p => p);
            foreach (var map in mappings)
            {
                var pi = properties[map.Property];
                parameterValues[map.Column] = Array.CreateInstance(pi.PropertyType, numberOfRows);
            }

            return parameterValues;
        }

        /// <summary>
        /// Index i in every array holds element i's value, so the arrays line up by row; each
        /// array's property is found through the mapping whose Column equals its dictionary key.
        /// </summary>
        private static void FillParameterValues<T>(IList<ColumnToPropertyMapping> mappings,
            Dictionary<string, Array> parameterValues, IList<T> data)
        {
            var type = typeof(T);
            for (int i = 0; i < data.Count; i++)
            {
                T element = data[i];
                foreach (var pair in parameterValues)
                {
                    string propName = mappings.FirstOrDefault(x => x.Column == pair.Key)?.Property;
                    if (!string.IsNullOrEmpty(propName))
                    {
                        var propValues = pair.Value;
                        object val = type.GetProperty(propName).GetValue(element);
                        propValues.SetValue(val, i);
                    }
                }
            }
        }

        private static IEnumerable<PropertyInfo> GetProperties<T>()
        {
            return typeof(T).GetProperties()
                .Where(p => p.GetCustomAttribute<ColumnAttribute>() != null);
        }

        public async Task WriteAsync<T>(IDbConnection connection, string targetTableName,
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

            if (connection is not NpgsqlConnection typedConnection)
            {
                throw new InvalidCastException(nameof(connection));
            }

            mappings = GetUniqueMappings<T>(mappings);
            var parameterValues = InitializeParameterValues<T>(mappings, data.Count);
            FillParameterValues<T>(mappings, parameterValues, data);
            // Every array was created with data.Count elements, so the first array's length is the
            // row count; with zero rows no import is started.
            int dataLength = parameterValues.First().Value.Length;
            if (dataLength == 0)
            {
                return;
            }

            using (NpgsqlBinaryImporter writer = typedConnection.BeginBinaryImport(
                GetCommandText(targetTableName, mappings, out var orderedColumnNames)))
            {
                for (int i = 0; i < dataLength; i++)
                {
                    // Each row is opened with StartRowAsync and then receives one value per COPY
                    // column, taken from the arrays in the command's column order.
                    await writer.StartRowAsync();
                    foreach (var columnName in orderedColumnNames)
                    {
                        await writer.WriteAsync(parameterValues[columnName].GetValue(i));
                    }
                }

                // CompleteAsync commits the imported rows; disposing the importer without it
                // cancels the COPY.
                await writer.CompleteAsync();
            }
        }

        public async Task WriteTableAsync(IDbConnection connection, DataTable table, string targetTableName = null,
            IList<ColumnToPropertyMapping> mappings = null)
        {
            if (table == null)
            {
                throw new ArgumentNullException(nameof(table));
            }

            if (connection == null)
            {
                throw new ArgumentNullException(nameof(connection));
            }

            if (connection is not NpgsqlConnection typedConnection)
            {
                throw new InvalidCastException(nameof(connection));
            }

            // Without mappings, each DataTable column is copied to a destination column of the
            // same name, in the DataTable's column order.
            if (mappings == null)
            {
                mappings = new List<ColumnToPropertyMapping>();
                foreach (DataColumn column in table.Columns)
                {
                    mappings.Add(new ColumnToPropertyMapping(column.ColumnName, column.ColumnName));
                }
            }

            using (NpgsqlBinaryImporter writer = typedConnection.BeginBinaryImport(
                GetCommandText(targetTableName ?? table.TableName, mappings, out var orderedColumnNames)))
            {
                for (int i = 0; i < table.Rows.Count; i++)
                {
                    DataRow row = table.Rows[i];
                    await writer.StartRowAsync();
                    foreach (var map in mappings)
                    {
                        // The value is read from the DataTable column named by Property and
                        // written in mapping order, which matches the COPY column list built from
                        // each Column; columns p and q mapped to x and y give "COPY t (x,y)" and
                        // the values row["p"], row["q"].
                        await writer.WriteAsync(row[map.Property]);
                    }
                }

                await writer.CompleteAsync();
            }
        }
    }
}
