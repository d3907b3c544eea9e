/*
 * Members H11 to H13 take the values 0 to 2 and are left out of the XML schema.
 */
#nullable disable
using System.Xml.Serialization;

namespace CrsWeb.Models.Statement;

[Serializable]
[System.Xml.Serialization.XmlType(IncludeInSchema = false)]
public enum H1ChoiceTypeStmt
{
    H11,

    H12,

    H13,
}
