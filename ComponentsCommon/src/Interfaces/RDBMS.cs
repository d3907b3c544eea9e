/*
 * Database engine kinds; the later names are aliases that share a base member's value, so Postgres
 * equals PG.
 */
namespace ComponentsCommon.Interfaces;

public enum RDBMS
{
    NONE = 0,
    FB,
    ORA,
    MS,
    PG,
    ORA19,
    sqlite,
    None = NONE, Auto = NONE,
    ORA10 = ORA, Oracle = ORA, Oracle231 = ORA19, OracleManaged = ORA19,
    Mssql = MS, SQLServer = MS, SqlServer = MS,
    Postgres = PG, PostgreSql = PG, Postgre = PG, PgSql = PG, Pgsql = PG
}
