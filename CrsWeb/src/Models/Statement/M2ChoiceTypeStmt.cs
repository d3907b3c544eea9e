/*
 * M241 is 0 and M242 is 1, and both are left out of the XML schema.
 */
#nullable disable
using System.Xml.Serialization;

namespace CrsWeb.Models.Statement;

[Serializable]
[System.Xml.Serialization.XmlType(IncludeInSchema = false)]
public enum M2ChoiceTypeStmt
{
    M241,

    M242,
}
