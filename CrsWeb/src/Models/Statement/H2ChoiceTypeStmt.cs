/*
 * Members H21 to H24 take the values 0 to 3 and are left out of the XML schema.
 */
#nullable disable
using System.Xml.Serialization;

namespace CrsWeb.Models.Statement;

[Serializable]
[System.Xml.Serialization.XmlType(IncludeInSchema = false)]
public enum H2ChoiceTypeStmt
{
    H21,

    H22,

    H23,

    H24,
}
