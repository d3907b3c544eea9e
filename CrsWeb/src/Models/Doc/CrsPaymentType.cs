using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// This enum has no Null member, so the default value 0 is CRS501. An unset field therefore
/// serialises as CRS501, not as empty.
/// </summary>
[Serializable]
[XmlType]
public enum CrsPaymentType
{
    /// <summary>
    /// Дивіденди: Загальноприйняті розподіли прибутку, виплати відповідно до дивідендної політики, акумулювання прибутку
    /// </summary>
    [XmlEnum("CRS501")] CRS501,

    /// <summary>
    /// Відсотки: Загальноприйняті відсотки за кредитами, облігаціями або вкладами на поточному рахунку
    /// </summary>
    [XmlEnum("CRS502")] CRS502,

    /// <summary>
    /// Валовий виторг від продажу або погашення фінансових активів
    /// </summary>
    [XmlEnum("CRS503")] CRS503,

    /// <summary>
    /// Витрати, отримані у загальноприйнятому порядку від банків або брокерів
    /// </summary>
    [XmlEnum("CRS504")] CRS504
}
