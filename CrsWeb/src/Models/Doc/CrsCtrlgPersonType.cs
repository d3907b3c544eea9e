#nullable disable
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Вид особи, що контролює контрагента
/// </summary>
[Serializable]
[XmlType]
public enum CrsCtrlgPersonType
{
    /// <summary>
    /// Null is the first member, so it is the default value 0 and has no XmlEnum mapping. Every
    /// real code is shifted by one: CRS801 is 1 and CRS813 is 13. Inserting a member before the end
    /// renumbers every later code wherever the numeric value is kept.
    /// </summary>
    Null,

    /// <summary>
    /// Виконавчий орган організації
    /// або керуючий організацією
    /// </summary>
    [XmlEnum("CRS801")] CRS801,

    /// <summary>
    /// Учасник або акціонер організації
    /// </summary>
    [XmlEnum("CRS802")] CRS802,

    /// <summary>
    /// Контроль через трансферти прибутків або активів
    /// </summary>
    [XmlEnum("CRS803")] CRS803,

    /// <summary>
    /// Контроль будь-яким іншим способом
    /// </summary>
    [XmlEnum("CRS804")] CRS804,

    /// <summary>
    /// Засновник трасту
    /// </summary>
    [XmlEnum("CRS805")] CRS805,

    /// <summary>
    /// Фідуціарій/довірчий управитель/опікун
    /// трасту
    /// </summary>
    [XmlEnum("CRS806")] CRS806,

    /// <summary>
    /// Захисник трасту
    /// </summary>
    [XmlEnum("CRS807")] CRS807,

    /// <summary>
    /// Бенефіціар
    /// </summary>
    [XmlEnum("CRS808")] CRS808,

    /// <summary>
    /// Бенефіціар (Безпосередній бенефіціарний
    /// власник)
    /// </summary>
    [XmlEnum("CRS809")] CRS809,

    /// <summary>
    /// Засновник правового утворення
    /// </summary>
    [XmlEnum("CRS810")] CRS810,

    /// <summary>
    /// Знак залишку безвідкличного права
    /// </summary>
    [XmlEnum("CRS811")] CRS811,

    /// <summary>
    /// Член фонду, який є бенефіціаром або
    /// знаходиться під заборгованістю перед
    /// фондом
    /// </summary>
    [XmlEnum("CRS812")] CRS812,

    /// <summary>
    /// Контрольна особа з оподатковуваною
    /// часткою
    /// </summary>
    [XmlEnum("CRS813")] CRS813
}
