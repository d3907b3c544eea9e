#nullable disable
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Вид пулу клієнтів
/// </summary>
[Serializable]
[XmlType]
public enum CrsAccountPoolReportType
{
    /// <summary>
    /// Потенційні клієнти юридичних осіб
    /// </summary>
    [XmlEnum("FATCA201")] FATCA201,

    /// <summary>
    /// Клієнти юридичних осіб
    /// </summary>
    [XmlEnum("FATCA202")] FATCA202,

    /// <summary>
    /// Потенційні клієнти фізичних осіб
    /// </summary>
    [XmlEnum("FATCA203")] FATCA203,

    /// <summary>
    /// Клієнти фізичних осіб
    /// </summary>
    [XmlEnum("FATCA204")] FATCA204,

    /// <summary>
    /// Потенційні клієнти юридичних осіб - резидентів держав, що беруть участь в обміні
    /// </summary>
    [XmlEnum("FATCA205")] FATCA205,

    /// <summary>
    /// Клієнти юридичних осіб - резиденти держав, що беруть участь в обміні
    /// </summary>
    [XmlEnum("FATCA206")] FATCA206
}
