/*
 * Database kinds numbered 3 to 5, each with a readable Description name.
 */
using System.ComponentModel;

namespace CrsWeb.Models.ServerSetup;

public enum DBTypes
{
    [Description("MS SQL")]MS = 3,
    [Description("PostgreSQL")] PG = 4,
    [Description("Oracle")] ORA19 = 5,
}
