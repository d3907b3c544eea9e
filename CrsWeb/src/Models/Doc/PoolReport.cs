using ComponentsCommon.Validation.Attributes;
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Агрегований звіт щодо кількості рахунків і залишку на депозитних рахунках.
/// </summary>
[Serializable]
[XmlType]
public class PoolReport
{
    /// <summary>
    ///Ідентифікатор запису у XML-файлі
    /// </summary>
    public DocSpec DocSpec { get; set; }
    /// <summary>
    ///Кількість рахунків
    ///Визначає кількість рахунків, включених до звіту.
    /// </summary>
    [XmlElement(DataType = "integer")]
    public string AccountCount { get; set; }
    /// <summary>
    /// Тип звіту
    /// </summary>
    public CrsAccountPoolReportType AccountPoolReportType { get; set; }
    /// <summary>
    /// Сума грошових коштів
    /// </summary>
    public Amount PoolBalance { get; set; } = null;
}
