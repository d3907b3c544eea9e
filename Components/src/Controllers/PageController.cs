using Components.HtmlHelpers;
using Components.Models;
using Components.Services.Page;
using Components.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.AspNetCore.OutputCaching;
using Microsoft.Extensions.Options;

namespace Components.Controllers
{
    /// <summary>
    /// <para xml:lang="uk">Контролер роботи з сторінками контенту</para>
    /// <para xml:lang="en">Page content controller</para>
    /// </summary>
    [AllowAnonymous]
    public class PageController : Controller
    {
        private readonly IPageStore _store;
        private readonly ComponentsConfig _config;

        /// <summary>
        /// <para xml:lang="uk">Конструктор</para>
        /// <para xml:lang="en">Constructor</para>
        /// </summary>
        /// <param name="store">
        /// <para xml:lang="uk">Інтерфейс реалізації сховища контенту</para>
        /// <para xml:lang="en">Content storage implementation interface</para>
        /// </param>
        /// <param name="config">
        /// <para xml:lang="uk">Інтерфейс параметрів конфігурації</para>
        /// <para xml:lang="en">Configuration options interface</para>
        /// </param>
        public PageController(IPageStore store, IOptions<ComponentsConfig> config)
        {
            _store = store;
            _config = config.Value;
        }

        #region Authorization

        /// <summary>
        /// <para xml:lang="uk">Авторизація перед виконанням дії</para>
        /// <para xml:lang="en">Authorization before action execution</para>
        /// </summary>
        /// <param name="filterContext">
        /// <para xml:lang="uk">Контекст фільтру</para>
        /// <para xml:lang="en">Filter context</para>
        /// </param>
        public override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // The checks do not return early: when both apply, the redirect set second replaces
            // the NotFound result.
            if (string.IsNullOrEmpty(_config.Page.ConnectionString))
            {
                filterContext.Result = NotFound();
            }

            // Anonymous visitors are sent to the site root unless pages are configured to allow
            // anonymous access.
            if (!_config.Page.AllowAnonymous && !User.Identity.IsAuthenticated)
            {
                filterContext.Result = Redirect("/");
            }
        }

        #endregion

        ///<summary>
        ///<para xml:lang="uk">Показати вибrane поcилання</para> 
        ///<para xml:lang="en">Show selected page</para> 
        ///</summary> 
        ///<param name="url"> 
        ///<para xml:lang="uk">Адреса сторінки</para> 
        ///<para xml:lang="en">Page url</para> 
        ///</param> 
        [Route("[controller]/{url}")]
        public async Task<IActionResult> Topic(string url)
        {
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentUICulture;
            PageDataModel model = await _store.GetContentPageByUrl(url, culture, PageTypes.Page);

            // A Page value of -1 is treated the same as a missing page.
            if (model == null || model.Page == -1)
            {
                return NotFound();
            }

            if (_config.Page.Breadcrumbs)
            {
                List<Breadcrumbs> breadcrumbs = new List<Breadcrumbs>();
                
                // Заповнюємо хлібні крихти навігації по сторінці
                IEnumerable<PageDataModel> pages = await _store.GetPageBreadcrumbs(model.Page, culture, PageTypes.Page);

                foreach (PageDataModel page in pages)
                {
                    // додаємо посилання вертання на головну сторінку
                    if (page.Page == 0)
                    {
                        if (string.IsNullOrEmpty(_config.BreadcrumbsRoot))
                        {
                            breadcrumbs.Add(new Breadcrumbs(page.Title, Url.Content("~/")));
                        }
                    }
                    else
                    {
                        // Breadcrumb links use the /page/{url} form, which matches the Topic
                        // route.
                        breadcrumbs.Add(new Breadcrumbs(page.Title, Url.Content("~/page/" + page.Url)));
                    }
                }

                ViewData["Breadcrumbs"] = breadcrumbs;
            }

            return View(model);
        }

        /// <summary>
        /// <para xml:lang="uk">Частковий вміст сторінки</para>
        /// <para xml:lang="en">Partial page content</para>
        /// </summary>
        /// <param name="id">
        /// <para xml:lang="uk">Ідентифікатор сторінки</para>
        /// <para xml:lang="en">Page identifier</para>
        /// </param>
        [Route("[controller]/[action]/{id?}")]
        public async Task<IActionResult> PageContent(int id)
        {
            PageDataModel model = await _store.GetContentPage(System.Threading.Thread.CurrentThread.CurrentUICulture, id);

            return PartialView(model);
        }

        /// <summary>
        /// <para xml:lang="uk">Дерево підказок</para>
        /// <para xml:lang="en">Hint tree</para>
        /// </summary>
        [OutputCache(Duration = 10000)]
        [Route("[controller]/[action]/{id?}")]
        public async Task<IActionResult> HintPagesTree()
        {
            List<JsTree> model = await _store.PagesTree(System.Threading.Thread.CurrentThread.CurrentUICulture, _config.Page.HintId, false, null, false);

            return View(model);
        }

        /// <summary>
        /// <para xml:lang="uk">Дерево підказок у вигляді JSON</para>
        /// <para xml:lang="en">Hint tree in JSON format</para>
        /// </summary>
        /// <param name="search">
        /// <para xml:lang="uk">Значення пошука</para>
        /// <para xml:lang="en">Search value</para>
        /// </param>
        [OutputCache(Duration = 10000)]
        [Route("[controller]/[action]/{search?}")]
        public async Task<IActionResult> HintPagesTreeData(string search)
        {
            List<JsTree> model = await _store.PagesTree(System.Threading.Thread.CurrentThread.CurrentUICulture, _config.Page.HintId, false, search, false);

            return new JsonResponse(model);
        }

        /// <summary>
        /// <para xml:lang="uk">Часткове дерево підказок</para>
        /// <para xml:lang="en">Partial hint tree</para>
        /// </summary>
        /// <param name="id">
        /// <para xml:lang="uk">Ідентифікатор сторінки</para>
        /// <para xml:lang="en">Page identifier</para>
        /// </param>
        [Route("[controller]/[action]/{id?}")]
        public async Task<IActionResult> ShowHint(int id)
        {
            List<JsTree> model = await _store.PagesTree(System.Threading.Thread.CurrentThread.CurrentUICulture, id, false, null, false);

            return PartialView(model);
        }

        /// <summary>
        /// <para xml:lang="uk">Відображення підказки у вигляді окремої сторінки</para>
        /// <para xml:lang="en">The hint is displayed as a separate page</para>
        /// </summary>
        /// <param name="id">
        /// <para xml:lang="uk">Ідентифікатор сторінки</para>
        /// <para xml:lang="en">Page identifier</para>
        /// </param>
        [Route("[controller]/[action]/{id?}")]
        public async Task<IActionResult> Hint(string id)
        {
            PageDataModel model = await _store.GetContentPageByUrl(id, System.Threading.Thread.CurrentThread.CurrentUICulture, PageTypes.Unknown);

            if (model == null)
            {
                return NotFound();
            }

            return View(model);
        }

        /// <summary>
        /// <para xml:lang="uk">Перенаправлення на сторінку підказки</para>
        /// <para xml:lang="en">Redirect to hint page</para>
        /// </summary>
        /// <param name="selectedId">
        /// <para xml:lang="uk">Ідентифікатор сторінки, що обрана для перенаправлення</para>
        /// <para xml:lang="en">The identifier of the page that is selected for redirection</para>
        /// </param>
        [Route("[controller]/[action]/{selectedId?}")]
        public async Task<IActionResult> OpenHint(int? selectedId = null)
        {
            // With no id given, the configured hint root page is used.
            var url = await _store.GetContentPageUrl(System.Threading.Thread.CurrentThread.CurrentUICulture, selectedId ?? _config.Page.HintId);
            if (string.IsNullOrEmpty(url))
            {
                return NotFound();
            }

            // The redirect goes by page URL rather than numeric id, because Hint looks pages up by
            // URL.
            return RedirectToAction(nameof(Hint), new { id = url });
        }

        #region Editing

        // Ролі, яким дозволено редагувати сторінки і підказки
        private static readonly string[] EditRoles = ["Admin", "Developer", "ContentUser"];

        /// <summary>
        /// <para xml:lang="uk">Форма редагування сторінки (id не вказано - нова сторінка)</para>
        /// <para xml:lang="en">Page edit form (no id - a new page)</para>
        /// </summary>
        [HttpGet]
        [Route("[controller]/[action]/{id?}")]
        public async Task<IActionResult> Edit(int id = -1, int parent = 0, PageTypes tp = PageTypes.Page, int lang = (int)Langs.Uk)
        {
            if (!User.IsInAnyRole(EditRoles))
            {
                return this.AccessDenied();
            }
            PagesModel model = id >= 0 ? await _store.GetPage(id) : new PagesModel { Parent = parent, Tp = (int)tp };
            if (model == null)
            {
                return NotFound();
            }
            model.PageData = (id >= 0 ? await _store.GetContentPage(lang, id) : null) ?? new PageDataModel { Page = model.Id, Lang = lang };
            ViewData["Langs"] = await _store.GetLangs();
            ViewData["PagesTypes"] = await _store.GetPagesTypes();
            return View(model);
        }

        /// <summary>
        /// <para xml:lang="uk">Зберегти сторінку і її вміст мовою PageData.Lang</para>
        /// <para xml:lang="en">Save a page and its content in the PageData.Lang language</para>
        /// </summary>
        [HttpPost]
        [Route("[controller]/[action]/{id?}")]
        public async Task<IActionResult> Edit(PagesModel model)
        {
            if (!User.IsInAnyRole(EditRoles))
            {
                return this.AccessDenied();
            }
            if (!ModelState.IsValid || model.PageData == null)
            {
                return new JsonResponse(ModelState);
            }
            PageDataModel data = model.PageData;
            data.Page = model.Id;
            if (await _store.FindByUrl(data))
            {
                return new JsonResponse(-1, "Сторінка з таким посиланням вже існує");
            }
            bool saved = model.Id < 0 ? await _store.AddPage(model) : await _store.UpdatePage(model);
            if (saved)
            {
                long userId = User.GetUserId();
                data.Page = model.Id;
                data.UserIdMode = userId;
                if (await _store.GetContentPage(data.Lang, model.Id) == null)
                {
                    data.UserIdCreate = userId;
                    saved = await _store.AddPageContent(data);
                }
                else
                {
                    saved = await _store.UpdatePageContent(data);
                }
            }
            return saved ? new JsonResponse((object)model.Id) : new JsonResponse(-1, "Помилка збереження сторінки");
        }

        /// <summary>
        /// <para xml:lang="uk">Видалити сторінку</para>
        /// <para xml:lang="en">Delete a page</para>
        /// </summary>
        [HttpPost]
        [Route("[controller]/[action]/{id}")]
        public async Task<IActionResult> Delete(int id)
        {
            if (!User.IsInAnyRole(EditRoles))
            {
                return this.AccessDenied();
            }
            return await _store.DeletePage(id) ? new JsonResponse() : new JsonResponse(-1, "Помилка видалення сторінки");
        }

        /// <summary>
        /// <para xml:lang="uk">Експорт сторінок від вузла id: архів XML або SQL-скриптів (для СУБД dbKind)</para>
        /// <para xml:lang="en">Export the pages from node id: a zip of XML or of SQL scripts (for dbKind)</para>
        /// </summary>
        [HttpGet]
        [Route("[controller]/[action]/{id?}")]
        public async Task<IActionResult> Export(int id = 0, bool sql = false, ComponentsCommon.Interfaces.RDBMS dbKind = ComponentsCommon.Interfaces.RDBMS.Auto)
        {
            if (!User.IsInAnyRole(EditRoles))
            {
                return this.AccessDenied();
            }
            byte[] zip = sql ? await _store.ExportSqlZip(id, dbKind) : await _store.ExportXmlZip(id);
            return File(zip, "application/zip", sql ? "pages-sql.zip" : "pages-xml.zip");
        }

        #endregion
    }
}
