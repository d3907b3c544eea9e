namespace ComponentsCommon.Models;

/// <summary>
/// Результат генерации файла документа
/// </summary>
public class DocFileResult
{
    /// <summary>
    /// Данные файла
    /// </summary>
    public byte[] FileData { get; set; }

    /// <summary>
    /// Имя файла
    /// </summary>
    public string FileName { get; set; }

    /// <summary>
    /// MIME-тип файла
    /// </summary>
    public string ContentType { get; set; }

    /// <summary>
    /// Конструктор
    /// </summary>
    public DocFileResult() { }

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="fileData">Данные файла</param>
    /// <param name="fileName">Имя файла</param>
    /// <param name="contentType">MIME-тип файла</param>
    public DocFileResult(byte[] fileData, string fileName, string contentType = null)
    {
        // The array reference is stored as given, not copied, so later changes by the caller show
        // through.
        FileData = fileData;
        FileName = fileName;
        // ContentType stays null when omitted, so readers cannot rely on it being set.
        ContentType = contentType;
    }
}
