#nullable disable
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Вид власника рахунку
/// </summary>
[Serializable]
[XmlType]
public enum CrsAcctHolderType
{
    /// <summary>
    /// Фізична особа
    /// </summary>
    [XmlEnum("CRS101")] CRS101,

    /// <summary>
    /// Юридична особа
    /// </summary>
    [XmlEnum("CRS102")] CRS102,

    /// <summary>
    /// Невизначена особа
    /// </summary>
    [XmlEnum("CRS103")] CRS103,

    /// <summary>
    /// Null - вид не вказано
    /// </summary>
    Null
}
