/*
 * Builds Oracle-style SQL pieces and performs inserts for callers of the ISqlAdapter contract,
 * with ':' as the bind prefix. Insert and InsertAsync take the column and parameter lists as given
 * and build an INSERT statement from them. They add a RETURNING ... INTO clause for the key
 * properties, run the statement through Dapper and copy the values the database writes back onto
 * the entity's key properties. The Append helpers emit bare column names and :name placeholders,
 * so other SQL lines up with the same parameter names. Creating an adapter changes Dapper's static
 * type map for bool.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Dapper;

public class OraAdapter : ISqlAdapter
{
    /// <summary>
    /// Async form of Insert with the same statement, parameters and result. columnList and
    /// parameterList are pasted in verbatim, so they must already be in :name form and agree in
    /// count and order.
    /// </summary>
    public async Task<long> InsertAsync(IDbConnection connection, IDbTransaction transaction, int? commandTimeout, string tableName, string columnList, string parameterList, IEnumerable<PropertyInfo> keyProperties, object entityToInsert)
    {
        var sb = new StringBuilder();
        sb.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2})", tableName, columnList, parameterList);

        // Return the key by assigning the corresponding property in the object - by product is that it supports compound primary keys
        var arrayProperties = keyProperties as PropertyInfo[] ?? keyProperties.ToArray();
        // With no key properties the statement ends after VALUES, nothing is read back, and the
        // method returns 0.
        if (arrayProperties.Any())
        {
            // Example: keys Id and Code give " RETURNING Id, Code INTO :Id, :Code". The first loop
            // lists the columns and the second lists the matching binds, and the first flag puts
            // commas only between items.
            sb.Append(" RETURNING ");
            var first = true;
            foreach (var property in arrayProperties)
            {
                if (!first)
                    sb.Append(", ");
                first = false;
                sb.Append(property.Name);
            }

            sb.Append(" INTO ");
            first = true;
            foreach (PropertyInfo property in arrayProperties)
            {
                if (!first)
                    sb.Append(", ");
                first = false;
                sb.Append(":");
                sb.Append(property.Name);
            }
        }

        // Seeding from the entity supplies values for the :name placeholders in parameterList.
        // Each key is then registered under its property name as InputOutput, matching the INTO
        // binds, so Oracle can write the generated value back into it.
        var dp = new DynamicParameters(entityToInsert);
        foreach (PropertyInfo property in arrayProperties)
        {
            // The DbType comes from the property's CLR type, so the output slot has a concrete
            // type. The type handler Dapper may report is discarded.
            dp.Add(property.Name, dbType: Dapper.SqlMapper.LookupDbType(property.PropertyType, null, true, out SqlMapper.ITypeHandler _), direction: ParameterDirection.InputOutput);
        }

        await connection.ExecuteAsync(sb.ToString(), dp, transaction: transaction, commandTimeout: commandTimeout);

        // Each key's parameter is found by a case-insensitive name match, and its value is written
        // onto the entity. The first non-zero key becomes the return value: if the first key
        // converts to 0, the next key's value is used. A value Convert.ToInt64 cannot handle
        // throws after earlier keys were already assigned.
        long id = 0;
        foreach (var p in arrayProperties)
        {
            object value = null;
            foreach (var kv in dp.ParameterNames)
            {
                if (string.Compare(kv, p.Name, true) == 0)
                {
                    value = dp.Get<dynamic>(kv);
                    break;
                }
            }

            p.SetValue(entityToInsert, value, null);
            if (id == 0)
                id = Convert.ToInt64(value); //NOTE: will only return the first inserted Id for multi-row inserts
        }

        return id;
    }
    /// <summary>
    /// AddTypeMap changes Dapper's static map, so every Dapper call in the process sends bool as
    /// Int32, not only this adapter's calls. The change is repeated each time an adapter is
    /// constructed.
    /// </summary>
    public OraAdapter()
    {
        SqlMapper.AddTypeMap(typeof(bool), DbType.Int32);
    }

    /// <summary>
    /// Oracle's named-bind prefix, the same one the Append methods and the INTO clause emit.
    /// </summary>
    public string ParamsSymbol => ":";

    /// <summary>
    /// Synchronous twin of InsertAsync: same statement, parameter setup and key read-back. Only the
    /// lowercase keywords and the blocking Execute call differ.
    /// </summary>
    public long Insert(IDbConnection connection, IDbTransaction transaction, int? commandTimeout, string tableName, string columnList, string parameterList, IEnumerable<PropertyInfo> keyProperties, object entityToInsert)
    {
        var sb = new StringBuilder();
        sb.AppendFormat("insert into {0} ({1}) values ({2})", tableName, columnList, parameterList);

        // Return the key by assigning the corresponding property in the object - by product is that it supports compound primary keys
        var arrayProperties = keyProperties as PropertyInfo[] ?? keyProperties.ToArray();
        if (arrayProperties.Any())
        {
            sb.Append(" RETURNING ");
            var first = true;
            foreach (var property in arrayProperties)
            {
                if (!first)
                    sb.Append(", ");
                first = false;
                sb.Append(property.Name);
            }

            sb.Append(" INTO ");
            first = true;
            foreach (PropertyInfo property in arrayProperties)
            {
                if (!first)
                    sb.Append(", ");
                first = false;
                sb.Append(":");
                sb.Append(property.Name);
            }
        }

        var dp = new DynamicParameters(entityToInsert);
        foreach (PropertyInfo property in arrayProperties)
        {
            dp.Add(property.Name, dbType: Dapper.SqlMapper.LookupDbType(property.PropertyType, null, true, out SqlMapper.ITypeHandler _), direction: ParameterDirection.InputOutput);
        }

        connection.Execute(sb.ToString(), dp, transaction: transaction, commandTimeout: commandTimeout);

        long id = 0;
        foreach (var p in arrayProperties)
        {
            object value = null;
            foreach (var kv in dp.ParameterNames)
            {
                if (string.Compare(kv, p.Name, true) == 0)
                {
                    value = dp.Get<dynamic>(kv);
                    break;
                }
            }

            p.SetValue(entityToInsert, value, null);
            if (id == 0)
                id = Convert.ToInt64(value); //NOTE: will only return the first inserted Id for mult-row inserts
        }

        return id;
    }

    /// <summary>
    /// The name is written unquoted, so Oracle folds it to upper case and it must be a valid plain
    /// identifier.
    /// </summary>
    public void AppendColumnName(StringBuilder sb, string columnName)
    {
        sb.AppendFormat("{0}", columnName);
    }

    /// <summary>
    /// Emits "Name = :Name", reusing the column name as the bind name, so the parameter object must
    /// have a member with that name.
    /// </summary>
    public void AppendColumnNameEqualsValue(StringBuilder sb, string columnName)
    {
        sb.AppendFormat("{0} = :{1}", columnName, columnName);
    }

    /// <summary>
    /// Emits ":Name" as a placeholder, matching ParamsSymbol.
    /// </summary>
    public void AppendParamName(StringBuilder sb, string paramName)
    {
        sb.AppendFormat(":{0}", paramName);
    }
}
