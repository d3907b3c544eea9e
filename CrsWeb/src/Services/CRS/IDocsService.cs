using Ardalis.Result;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Lists and bulk operations over many reports. The report list and the organisation lists are
    /// scoped by the user id and, where given, by the main organisation code.
    /// </summary>
    public interface IDocsService
    {
        /// <summary>
        /// Получить список документов
        /// </summary>
        /// <param name="filter">фильтр</param>
        /// <param name="mainOrgCode">код головной организации</param>
        /// <returns>список отчетов</returns>
        Task<List<DocsViewModel>> GetDocsAsync(DocsFilter filter, long mainOrgCode, long userId);

        /// <summary>
        /// Получить список организаций фильтра
        /// </summary>
        /// <param name="userId">код пользователя</param>
        /// <returns>список организаций</returns>
        Task<List<OrgViewModel>> GetUserOrgsAsync(long userId, long mainOrgCode);

        /// <summary>
        /// Получить список головных организаций фильтра
        /// </summary>
        /// <param name="userId">код пользователя</param>
        /// <returns>список организаций</returns>
        Task<List<OrgViewModel>> GetUserMainOrgsAsync(long userId);

        /// <summary>
        /// Копирует заявления с выбранного года в выбранный
        /// </summary>
        /// <param name="id"></param>
        /// <param name="editorName"></param>
        /// <param name="editorIpn"></param>
        /// <param name="year"></param>
        /// <returns>результаты выполнения метода</returns>
        Task<Result<long>> CopyAsync(long id, string editorName, string editorIpn, int year);


        /// <summary>
        /// удаление документов (обработчик массового удаления)
        /// </summary>
        /// <param name="ids">ID отчетов</param>
        /// <returns>результат выполнения</returns>
        Task<Result> DeleteAsync(List<long> ids);

        /// <summary>
        /// Параметры отчетов для проверки доступа
        /// </summary>
        /// <param name="ids">ID отчетов</param>
        /// <returns></returns>
        Task<Result<List<DocInfoForAccessCheck>>> GetReportsDataForAccessCheckAsync(IEnumerable<long> ids);
    }
}
