using System.ComponentModel;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Numbering starts at 1, so the default value 0 matches no member.
/// </summary>
public enum DocStan
{
    [Description("Звітний")] HZ = 1,
    [Description("Звітний новий")] HZN = 2,
    [Description("Уточнюючий")] HZU = 3,
    /// <summary>
    /// Another name of HZU.
    /// </summary>
    [Description("Уточнюючий")] Z = HZU
}
