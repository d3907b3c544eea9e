/*
 * Fourteen file formats, numbered in declaration order from Xls, which is 0.
 */
namespace ComponentsCommon.Validation.FileTypes
{
  public enum FileTypeKind
  {
    Xls,
    Xlsx,
    Doc,
    Docx,
    Zip,
    Pdf,
    Xml,
    Png,
    Jpeg,
    Csv,
    Json,
    Rtf,
    Txt,
    Dbf
  }
}
