// Stands in for the ISqlAdapter interface of the Dapper.Contrib package (not served):
// the contract a database dialect adapter (ComponentsCommon OraAdapter) implements. Only the members the adapter implements.
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

public partial interface ISqlAdapter
{
    long Insert(IDbConnection connection, IDbTransaction transaction, int? commandTimeout, string tableName, string columnList, string parameterList, IEnumerable<PropertyInfo> keyProperties, object entityToInsert);

    Task<long> InsertAsync(IDbConnection connection, IDbTransaction transaction, int? commandTimeout, string tableName, string columnList, string parameterList, IEnumerable<PropertyInfo> keyProperties, object entityToInsert);

    void AppendColumnName(StringBuilder sb, string columnName);

    void AppendColumnNameEqualsValue(StringBuilder sb, string columnName);
}
