/*
 * Builds a printable document string from a char code and named field values.
 */
namespace CrsWeb.Models.PrintTmpl;

public interface IPrintTmplMgr
{
    string FillDocForPrint(string charCode, Dictionary<string, object> printFields);
}
