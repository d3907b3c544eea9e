using Ardalis.Result;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Validation against XSD schemas. Each method returns error pairs. ValidateXmlByXSD also sets
    /// isInternational from the file itself, so callers should read that out value instead of
    /// passing one in.
    /// </summary>
    public interface IXmlService
    {
        /// <summary>
        /// Валидация xml по xsd схеме
        /// Файл xml код 402, 403, 413 - Внутренний
        /// Файл xml код 701, 703 - Международный
        /// </summary>
        /// <param name="xmlBytesArray">xml-массив</param>
        /// <param name="isInternational">true если международный, false если внутренний</param>
        /// <returns>список строк ошибок (если валидация не пройдена); null если валидация пройдена</returns>
        List<KeyValuePair<string, string>> ValidateXmlByXSD(byte[] xmlBytesArray, out bool isInternational);

        /// <summary>
        /// Валидация вложения Документа первичной статистической информации (код 402, 404) по xsd схеме
        /// </summary>
        /// <param name="reportingGroupXmlBytesArray">массив данных xml для вложения Документа первичной статистической информации</param>
        /// <returns>Список строк ошибок (если валидация не пройдена); null если валидация пройдена</returns>
        List<KeyValuePair<string, string>> ValidateXmlReportingGroupByXSD(byte[] reportingGroupXmlBytesArray);

        /// <summary>
        /// Валидация xml по xsd схеме
        /// Header + StatementFinInfo
        /// </summary>
        /// <param name="xmlBytesArray">xml-массив</param>
        /// <returns>список строк ошибок (если валидация не пройдена); null если валидация пройдена</returns>
        List<KeyValuePair<string, string>> ValidateStatementXmlByXSD(byte[] xmlBytesArray);

        /// <summary>
        /// Валидация xml по xsd схеме
        /// Header + AttachmentFinInfo
        /// </summary>
        /// <param name="xmlBytesArray">xml-массив</param>
        /// <returns>список строк ошибок (если валидация не пройдена); null если валидация пройдена</returns>
        List<KeyValuePair<string, string>> ValidateAttachmentXmlByXSD(byte[] xmlBytesArray);

        /// <summary>
        /// Валидация xml по xsd схеме
        /// Регистрационный файл на решение
        /// </summary>
        /// <param name="xmlBytesArray"></param>
        /// <returns></returns>
        List<KeyValuePair<string, string>> ValidateDecisionXmlByXSD(byte[] xmlBytesArray);
    }
}
