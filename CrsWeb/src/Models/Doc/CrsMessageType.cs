using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Вид даних, що передаються
/// </summary>
[Serializable]
[XmlType]
public enum CrsMessageType
{
    /// <summary>
    /// Загальний стандарт звітності
    /// </summary>
    [XmlEnum("CRS")] CRS
}
