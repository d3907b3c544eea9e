namespace CrsWeb.Models;

/// <summary>
/// CrsWeb is an alias of EttnWeb, so both share the value 5. BratavexCash has no explicit value, so it
/// takes 4.
/// </summary>
public enum SiteType
{
    Bratavex = 1,
    ArmESW = 2,
    BratavexLite = 3,
    BratavexCash,
    EttnWeb = 5,
    CrsWeb = EttnWeb,
}
