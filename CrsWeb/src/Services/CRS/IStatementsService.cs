using Ardalis.Result;
using CrsWeb.Models.Statements;
using CrsWeb.Models.Docs;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// List queries over statements, scoped by user and main organisation.
    /// </summary>
    public interface IStatementsService
    {
        /// <summary>
        /// Получить список документов
        /// </summary>
        /// <param name="filter">фильтр</param>
        /// <param name="mainOrgCode">код головной организации</param>
        /// <returns>список документов</returns>
        Task<List<StatementsViewModel>> GetDocsAsync(DocsFilter filter, long mainOrgCode, long userId);

        /// <summary>
        /// Получить список документов для импорта Attachments
        /// </summary>
        /// <param name="year">год</param>
        /// <param name="month">месяц</param>
        /// <param name="orgMainCode">головной код организации</param>
        /// <returns>список документов</returns>
        Task<List<AttachmentXmlImportStatements>?> GetStatementsForAttachmentImport(int year, int month, long orgMainCode);
    }
}
