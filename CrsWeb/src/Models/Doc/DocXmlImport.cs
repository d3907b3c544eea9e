using ComponentsCommon.Validation.Attributes;
using ComponentsCommon.Validation.FileTypes;
using Microsoft.AspNetCore.Http;
using System.ComponentModel;

namespace CrsWeb.Models.Doc;

/// <summary>
/// Унаслідуйте IExceptMethods якщо потрібно, щоб клас був не валідуємий (IgnoreAllPropertiesForValidateAttribute не працюватиме)
/// </summary>
public class DocXmlImport
{
    /// <summary>
    /// Only XML uploads pass; no size limit attribute is set here, unlike the Excel import.
    /// </summary>
    [DisplayName("Файл")]
    [RequiredLocalized]
    [FileType(FileTypeKind.Xml)]
    public IFormFile File { get; set; }
}
