/*
 * Lists three message type indicators, CRS701 to CRS703. Each carries the same code as both its
 * Description text and its XML name.
 */
using System.ComponentModel;
using System.Xml.Serialization;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Звітний період (рік, який звітується)
/// </summary>
[Serializable]
[XmlType]
public enum CrsMessageTypeIndic
{
    [Description("CRS701")]
    [XmlEnum("CRS701")] CRS701,
    [Description("CRS702")]
    [XmlEnum("CRS702")] CRS702,
    [Description("CRS703")]
    [XmlEnum("CRS703")] CRS703
}
