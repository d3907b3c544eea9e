/*
 * Contract for a store of pages and their per-language content. Pages are addressed by an integer
 * id, and their content is looked up by language id or by CultureInfo, or found by URL. Tree
 * queries take a root id that defaults to 0, plus optional filters. A subtree can be exported as
 * zipped XML or zipped SQL, returned as bytes.
 */
using ComponentsCommon.Interfaces;
using Components.Models;
using System.Globalization;

namespace Components.Services.Page;

public interface IPageStore
{
    Task<IEnumerable<KeyValuePair<int, string>>> GetLangs();
    Task<IEnumerable<KeyValuePair<int, string>>> GetPagesTypes();
    Task<bool> AddPage(PagesModel model);
    Task<bool> UpdatePage(PagesModel model);
    /// <summary>
    /// Moves a page under newParentId; newPreviousId is nullable, so a sibling position may be left
    /// out.
    /// </summary>
    Task<bool> UpdatePageParent(int pageId, int newParentId, int? newPreviousId);
    Task<bool> DeletePage(int page);
    Task<PagesModel> GetPage(int id);
    Task<bool> AddPageContent(PageDataModel model);
    Task<bool> UpdatePageContent(PageDataModel model);
    Task<PageDataModel> GetContentPageByUrl(string url, System.Globalization.CultureInfo culture, PageTypes type = PageTypes.Page);
    Task<string> GetContentPageUrl(int lang, int page);
    /// <summary>
    ///  Получить ссылку страницы по культуре
    /// </summary>
    Task<string> GetContentPageUrl(CultureInfo culture, int page);
    Task<PageDataModel> GetContentPage(int lang, int page);
    Task<PageDataModel> GetContentPage(CultureInfo culture, int page);
    Task<bool> FindByUrl(PageDataModel model);
    Task<IEnumerable<PageDataModel>> GetPageBreadcrumbs(int page, CultureInfo culture, PageTypes type = PageTypes.Page);
    Task<IEnumerable<PagesModel>> GetAllNodes(CultureInfo culture, int fromId = 0,
        bool? disabled = null,
        bool? showInMenu = null,
        bool addPageData = false,
        string? search = null
    );
    Task<List<JsTree>> PagesTree(CultureInfo culture,
        int rootId = 0,
        bool addPageData = false,
        string? search = null,
        bool? disabled = null
    );

    Task<byte[]> ExportXmlZip(int rootId = 0);
    /// <summary>
    /// dbKind defaults to default(RDBMS), the zero value of that enum.
    /// </summary>
    Task<byte[]> ExportSqlZip(int rootId = 0, RDBMS dbKind = default);
}
