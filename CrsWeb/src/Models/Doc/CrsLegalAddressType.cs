using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Тип адреси
/// </summary>
[Serializable]
[XmlType]
public enum CrsLegalAddressType
{
    /// <summary>
    /// Null - не використовуємо
    /// </summary>
    Null,

    /// <summary>
    /// Адреса бізнесу (Business)
    /// </summary>
    [XmlEnum("OECD301")] OECD301,

    /// <summary>
    /// Фактична адреса проживання (Residential or Business)
    /// </summary>
    [XmlEnum("OECD302")] OECD302,

    /// <summary>
    /// Місце постійного проживання (Residence - Residential) Псевдонім - Адреса проживання
    /// </summary>
    [XmlEnum("OECD303")] OECD303,

    /// <summary>
    /// Адреса для листування (Registered Office)
    /// </summary>
    [XmlEnum("OECD304")] OECD304,

    /// <summary>
    /// Поштова адреса проживання (Residential) у випадку, якщо шаблон поштової адреси не співпадає зі стандартним шаблоном адреси структурованого формату
    /// </summary>
    [XmlEnum("OECD305")] OECD305
}
