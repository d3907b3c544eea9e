using System.ComponentModel;
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Документ, що передається
/// </summary>
[Serializable]
[XmlType]
public enum CrsDocTypeIndic
{
    /// <summary>
    /// Повторне подання даних
    /// </summary>
    [Description("OECD0 - Повторне подання даних")]
    [XmlEnum("OECD0")] OECD0,

    /// <summary>
    /// Нові дані
    /// </summary>
    [Description("OECD1 - Нові дані")]
    [XmlEnum("OECD1")] OECD1,

    /// <summary>
    /// Скориговані дані
    /// </summary>
    [Description("OECD2 - Скориговані дані")]
    [XmlEnum("OECD2")] OECD2,

    /// <summary>
    /// Видалення даних
    /// </summary>
    [Description("OECD3 - Видалення даних")]
    [XmlEnum("OECD3")] OECD3
}
