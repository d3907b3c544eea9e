using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Тип імені
/// </summary>
[Serializable]
[XmlType]
public enum CrsNameType
{
    /// <summary>
    /// Null takes the value 0 and has no XmlEnum, so a default name type is Null rather than
    /// OECD201. OECD201 is 1 and OECD208 is 8.
    /// </summary>
    Null,

    /// <summary>
    /// юридичне ім’я (особи)
    /// </summary>
    [XmlEnum("OECD201")] OECD201,

    /// <summary>
    /// ім’я на законних засадах
    /// </summary>
    [XmlEnum("OECD202")] OECD202,

    /// <summary>
    /// зареєстроване ім’я, під яким особа веде свою діяльність
    /// </summary>
    [XmlEnum("OECD203")] OECD203,

    /// <summary>
    /// схвалене державою (реєстраційний орган)
    /// </summary>
    [XmlEnum("OECD204")] OECD204,

    /// <summary>
    /// ідентифікаційне ім’я
    /// </summary>
    [XmlEnum("OECD205")] OECD205,

    /// <summary>
    /// перелічені у національній реєстрації юридичних осіб
    /// </summary>
    [XmlEnum("OECD206")] OECD206,

    /// <summary>
    /// ім’я юридичної особи (грубо)
    /// </summary>
    [XmlEnum("OECD207")] OECD207,

    /// <summary>
    /// попередній законний орган
    /// </summary>
    [XmlEnum("OECD208")] OECD208
}
