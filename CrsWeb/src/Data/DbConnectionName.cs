/*
 * Names the two database connections: DefaultConnection is 0 and HintConnection is 1.
 */
#nullable disable
namespace CrsWeb.Data;

public enum DbConnectionName
{
    DefaultConnection = 0,
    HintConnection = 1
}
