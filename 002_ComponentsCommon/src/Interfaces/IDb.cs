using System.Data.Common;
using System.Linq.Expressions;
using ComponentsCommon.Models;

namespace ComponentsCommon.Interfaces
{
    /// <summary>
    /// Список поддерживаемых RDBMS
    /// </summary>
    public enum RDBMS
    {
        /// <summary>
        /// Microsoft SQL Server для Windows
        /// </summary>
        MS,
        /// <summary>
        /// Oracle
        /// </summary>
        ORA,
        /// <summary>
        /// PostgreSQL
        /// </summary>
        PG
    }

    public static class DbExtension
    {
        /// <summary>
        /// Параметр для запросов
        /// </summary>
        /// <param name="db">Ссылка на IDb</param>
        /// <param name="name">Имя параметра без префиксов</param>
        /// <returns>Имя параметра с учетом RDBMS</returns>
        public static string Param(this IDb db, string name)
            => (db.DbKind == RDBMS.MS ? "@" : ":") + name;

        /// <summary>
        /// Условие вхождения в множество для RDBMS
        /// </summary>
        /// <param name="db">Ссылка на IDb</param>
        /// <param name="name">Имя параметра</param>
        /// <returns>Подзапрос условия входения для RDBMS</returns>
        public static string InParam(this IDb db, string name)
            => db.DbKind == RDBMS.PG ? $"= ANY({Param(db, name)})" : $"IN {Param(db, name)}";

        /// <summary>
        /// Секция RETURNING для вставки с возвращением ключевого значения
        /// </summary>
        /// <param name="db">Ссылка на IDb</param>
        /// <param name="param">Имя параметра, содержащего ключевое значение</param>
        /// <returns>Секция RETURNING для RDBMS</returns>
        public static string Returning(this IDb db, string param)
        {
            if (db.DbKind == RDBMS.MS)
            {
                // This branch reads the new key with SCOPE_IDENTITY into the parameter after the
                // insert. The leading semicolon ends the insert and starts a second statement.
                return $"; SET {Param(db, param)} = SCOPE_IDENTITY();";
            }
            else
            {
                // The same name is used twice: bare as the returned column, and prefixed as the
                // bind target in the Oracle INTO clause.
                return $" RETURNING {param}" + (db.IsDbOracle ? $" INTO {Param(db, param)}" : "");
            }
        }
    }

    public class ColumnToPropertyMapping
    {
        public ColumnToPropertyMapping(string column, string property)
        {
            Column = column;
            Property = property;
        }

        public string Column { get; set; }

        public string Property { get; set; }
    }
}
