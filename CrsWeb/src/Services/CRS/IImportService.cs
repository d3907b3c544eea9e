using Ardalis.Result;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Statement;
using Microsoft.AspNetCore.Http;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Turns uploaded Excel, XML and signed files into data models. It only builds models and does
    /// not take part in saving them.
    /// </summary>
    public interface IImportService
    {
        /// <summary>
        /// Получить модель AccountImport для формы добавления нового счета, с предзаполненными значениями из сущностей EntityImport и PersonImport
        /// </summary>
        /// <param name="model">данные из файла Excel</param>
        /// <param name="sendingCompanyIN">ЕДРПОУ организации-отправителя</param>
        /// <returns>результат выполнения метода и модель AccountImport</returns>
        Result<List<CrsAccountReportDataModel>> GetAccountsFromFile(DocExcelImport model, string sendingCompanyIN);

        /// <summary>
        /// Получить модель CrsReport для формы обновления заявления, с предзаполненными значениями из XML
        /// </summary>
        /// <param name="model">данные из файла XML</param>
        /// <param name="mainOrg">головная организация</param>
        /// <param name="userName">имя пользователя</param>
        /// <returns>результат выполнения метода и модель CrsReport</returns>
        Task<Result<CrsReportDataModel>> GetCrsReportFromFile(DocXmlImport model, BratavexContextOrg mainOrg, string userName);

        /// <summary>
        /// On success the Result holds the statement model together with the list of XML file names
        /// read from the upload.
        /// </summary>
        Task<Result<(DocStatementModel statementModel, List<string> xmlFileList)>> GetStatementFromFile(IFormFile file, string editor, string editorIpn, BratavexContext ctx);
        /// <summary>
        /// Builds the attachment against a statement model the caller already has, so that
        /// statement must be loaded first.
        /// </summary>
        Task<Result<DocAttachmentStmtModel>> GetAttachmentFromFile(IFormFile formFile, DocStatementModel statementModel, string editor, string editorIpn, BratavexContext ctx);
        /// <summary>
        /// Both parts of the tuple are nullable, so callers must check the decision model and the
        /// raw bytes even when the Result succeeds.
        /// </summary>
        Task<Result<(DocDecisionDataModel?, byte[]?)>> GetDecisionFromFile(IFormFile file, string editor);

        /// <summary>
        /// Получить ID головной организации по ЕДРПОУ
        /// </summary>
        /// <param name="edrpou"></param>
        /// <returns></returns>
        Task<long?> GetOrgCodeByEdrpou(string edrpou);
    }
}
