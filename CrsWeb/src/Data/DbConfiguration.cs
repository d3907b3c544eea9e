namespace CrsWeb.Data;

/// <summary>
/// Db configuration class
/// </summary>
public class DbConfiguration
{
    /// <summary>
    /// Default Db connection string
    /// </summary>
    public ConnectionStrings ConnectionStrings { get; set; }

    /// <summary>
    /// Db Kind
    /// </summary>
    public ComponentsCommon.Interfaces.RDBMS DbKind { get; set; } = ComponentsCommon.Interfaces.RDBMS.PG;
}

/// <summary>
/// Connection strings class
/// </summary>
public class ConnectionStrings
{
    /// <summary>
    /// Default connection string
    /// </summary>
    public string DefaultConnection { get; set; }
}
