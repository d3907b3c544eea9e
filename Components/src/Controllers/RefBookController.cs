/*
 * Serves reference books (lookup tables) over MVC: it lists them, renders full-page and picker
 * views, answers grid, autocomplete and tree data requests as JSON, and adds, updates and deletes
 * rows. Read paths build a client schema with GetSchema and pass it through CheckAccess, which may
 * also switch that schema to read-only; write paths check the raw stored description with
 * CheckWriteAccess instead. All data reads go through GetData, which merges the client's filter
 * groups and the grid's search into the store's filter lists. Saving runs in a fixed order:
 * resolve organisation and key, load the old row, check unique fields, convert submitted strings
 * into that row with FillRow, then insert or update and log the action.
 */
using System.CodeDom.Compiler;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Ardalis.Result;
using Components.HtmlHelpers;
using Components.Models;
using Components.Models.RefBook;
using Components.Utility;
using ComponentsCommon;
using ComponentsCommon.Models;
using ComponentsCommon.Resources;
using ComponentsCommon.Services.RefBook;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Components.Controllers;

/// <summary>
/// Контролер для роботи довідників
/// </summary>
[Route("[controller]/{action=Index}/{id?}")]
public partial class RefBookController : Controller
{
    private readonly ILogger<RefBookController> _logger;
    /// <summary>
    /// Source of book descriptions, live table schemas, rows and per-user preferred-row records;
    /// every action reads through it.
    /// </summary>
    private readonly IRefBookStore _store;
    /// <summary>
    /// Gives the caller's organisation context (current organisation, lookup by code) and records
    /// the audit log of row changes.
    /// </summary>
    private readonly Interfaces.IContextService _context;
    /// <summary>
    /// Feature switches; Index and Open answer 404 when their RefBook flag is off.
    /// </summary>
    private readonly ComponentsConfig _config;

    /// <summary>
    /// ctor
    /// </summary>
    /// <param name="logger"></param>
    /// <param name="store"></param>
    public RefBookController(ILogger<RefBookController> logger, IRefBookStore store, Interfaces.IContextService context, IOptions<ComponentsConfig> config)
    {
        _logger = logger;
        _store = store;
        _context = context;
        _config = config.Value;
    }

    /// <summary>
    /// Список довідників, фільтровано по Group
    /// </summary>
    /// <returns></returns>
    [Authorize]
    public ActionResult Index(string group = null, int id = 0)
    {
        // A disabled switch gives 404 rather than a redirect, so the page behaves as if it does
        // not exist.
        if (!_config.RefBook.Index)
        {
            return NotFound();
        }
        ViewData["Title"] = "Загальні довідники";
        // The model receives the whole description list together with the route's group and id.
        return View(new RefBookListModel(_store.GetZviSprDescList(), group, id));
    }

    /// <summary>
    /// Відкрити вказаний довідник
    /// </summary>
    /// <returns></returns>
    [Authorize]
    public async Task<IActionResult> Open(int id)
    {
        if (!_config.RefBook.Open)
        {
            return NotFound();
        }
        // GetSchema returns null for an unknown id and CheckAccess treats null as no access, so an
        // unknown book redirects to the index instead of throwing.
        RefBookDS desc = await GetSchema(id);
        if (!CheckAccess(desc))
        {
            return RedirectToAction("Index");
        }
        var ctx = await _context.Current(this);
        // The page is built for the current user and the context's current organisation, with
        // single-row selection.
        var model = new RefBookViewModel(User.GetUserId(), ctx.Org, new DictFieldBase() { idDict = id, selectMode = DataTablesSelect.single }, desc);
        // With client paging the whole table is loaded now, with no row range, sort or filter, and
        // embedded in the model; otherwise the grid fetches pages later through GetHbTab.
        if (desc.ClientPaging)
        {
            Tuple<IList<IDictionary<string, object>>, int?> dt = await GetData(id, null, null, null, null, null, model.UserCode, model.Org.Code);
            model.SetData(dt.Item1);
        }
        ViewData["Title"] = desc.caption;
        // A book with both parent and child fields configured is hierarchical and gets the tree
        // view instead of the grid.
        if (!string.IsNullOrEmpty(desc.FieldParent) && !string.IsNullOrEmpty(desc.FieldChild))
        {
            return View("OpenTree", model);
        }
        return View(model);
    }

    /// <summary>
    /// Відкриття довідника для вибору однієї позиції
    /// </summary>
    /// <returns></returns>
    public async Task<IActionResult> DictionaryField(DictFieldBase config)
    {
        // This action has no [Authorize], so anonymous callers get through only when the book's
        // AllowAnonymous lets CheckAccess pass.
        RefBookDS desc = await GetSchema(config.idDict);
        if (!CheckAccess(desc))
        {
            return this.AccessDenied();
        }
        try
        {
            //якщо для довідника задано альтернативний Url, переходимо по ньому
            if (!string.IsNullOrEmpty(desc.CustomUrl))
            {
                // Url.Content resolves an app-relative path and the result is lower-cased;
                // selectMode is always the first query parameter and each extra pair is
                // URL-encoded. Example: CustomUrl "~/Org/Pick", single mode, queryParams {a: "x
                // y"} gives "/org/pick?selectMode=single&a=x+y" when the app runs at the root.
                var url = new System.Text.StringBuilder(Url.Content(desc.CustomUrl).ToLower());
                url.Append("?selectMode=" + config.selectMode.ToString());
                if (config.queryParams != null)
                {
                    foreach (var param in config.queryParams)
                    {
                        url.Append($"&{System.Web.HttpUtility.UrlEncode(param.Key)}={System.Web.HttpUtility.UrlEncode(param.Value)}");
                    }
                }
                return Redirect(url.ToString());
            }
            var ctx = await _context.Current(this);
            // The caller may name an organisation by code; when the context has no such
            // organisation the current one is used instead.
            var model = new RefBookViewModel(User.GetUserId(), ctx.GetOrg(config.orgCode) ?? ctx.Org, config, desc);
            if (desc.ClientPaging)
            {
                // Preloaded data honours the caller's filter and date range, unlike Open which
                // loads everything.
                Tuple<IList<IDictionary<string, object>>, int?> dt = await GetData(config.idDict,
                    null, null, null, config.filter, null, model.UserCode, model.Org.Code, config.dbegin, config.dend);
                model.SetData(dt.Item1);
            }
            // View choice order: a custom view wins first, then the tree view, then the
            // preferred-rows view, then the default picker.
            if (!string.IsNullOrEmpty(desc.CustomView))
            {
                return PartialView(desc.CustomView, model);
            }
            if (!string.IsNullOrEmpty(desc.FieldParent) && !string.IsNullOrEmpty(desc.FieldChild))
            {
                return PartialView("DictionaryFieldTree", model);
            }
            if (!string.IsNullOrEmpty(desc.PreferRowsColName))
            {
                //записи, що позначені, як обрані користувачем - верхом
                return PartialView("DictionaryFieldPreferRows", model);
            }
            return PartialView(model);
        }
        catch (Exception ex)
        {
            // Any exception while building the picker is logged with the book id and returned as a
            // JSON error with code -1 rather than propagating.
            _logger.LogError(ex, "Помилка відкриття довідника для вибору {IdDict}", config.idDict);
            return new JsonResponse(-1, ValidationMessages.DefaultError);
        }
    }

    /// <summary>
    ///
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    public async Task<IActionResult> GetHbSchema(int num)
    {
        RefBookDS desc = await GetSchema(num);
        if (!CheckAccess(desc))
        {
            return this.AccessDenied();
        }
        // The schema has passed CheckAccess, so its ReadOnly flag already reflects the caller's
        // effective write rights.
        return new JsonResponse(desc);
    }

    /// <summary>
    ///
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    public async Task<IActionResult> GetHbTab(int num, DataTablesRequest state, RefBookFilterOperationList filter, int orgCode = 0, DateTime? dbegin = null, DateTime? dend = null, bool preferRows = false)
    {
        RefBookDS desc = await GetSchema(num);
        // Denied access or a missing grid state falls through to the empty response at the end.
        if (CheckAccess(desc) && state != null)
        {
            List<ZSprSort> sorts = null;
            RefBookFilterOperation and = null;
            // When the client sends no column list there is neither sorting nor search filtering,
            // but data is still loaded.
            if (state.columns != null) //запит-потрібен дані
            {
                if (state.order != null)
                {
                    sorts = new List<ZSprSort>();
                    foreach (var item in state.order)
                    {
                        // item.column is an index into state.columns. Example: order [{column: 2,
                        // dir: desc}] with columns[2].name "NAME" yields sort NAME descending.
                        sorts.Add(new ZSprSort() { Column = state.columns[item.column].name, Direction = item.dir == DataTablesOrdering.desc ? ZSprSortDirection.Desc : ZSprSortDirection.Asc });
                    }
                }
                // The global search value is the same on every iteration, so either all columns
                // take the global branch or all take the per-column branch, and the lazily created
                // operation gets one consistent operator. Global search ORs a Like over
                // string-typed fields only and ignores per-column values. Example: global "ab"
                // over NAME (string) and CODE (int) gives one OR group with NAME Like "ab".
                foreach (var col in state.columns.Where(col => col.searchable))
                {
                    if (!string.IsNullOrEmpty(state.search.value)) //користувач ввів значення для пошуку відразу над таблицею
                    {
                        //шукаємо в полі з таким ім'ям
                        RefBookDSField field = desc?.fields?.Find(x => x.name == col.name);
                        if (field?.format == RefBookDataType.String)
                        {
                            and ??= new RefBookFilterOperation() { Operator = ZSprFilterOperator.Or };
                            and.Items.Add(new RefBookFilterItem(col.name, OperType.Like, RefBookDataType.String) { TypedValue = state.search.value });
                        }
                    }
                    else if (!string.IsNullOrEmpty(col.search.value))//користувач налаштував пошук по певному стовпчику в таблиці
                    {
                        and ??= new RefBookFilterOperation() { Operator = ZSprFilterOperator.And };
                        // Per-column searches are combined with AND and always compared as
                        // strings, whatever the column type.
                        and.Items.Add(new RefBookFilterItem(col.name, OperType.Like, RefBookDataType.String) { TypedValue = col.search.value });
                    }
                }
            }

            int recordsTotal = 0;
            var ctx = await _context.Current(this);
            // A positive orgCode picks that organisation from the context; otherwise the current
            // one. An unknown code yields null and the empty response.
            var org = orgCode > 0 ? ctx.GetOrg(orgCode) : ctx.Org;
            if (org != null)
            {
                // The page is passed as the row range start to start+length; for example start 20,
                // length 10 requests rows 20 to 30 as the store interprets them.
                Tuple<IList<IDictionary<string, object>>, int?> tab = await GetData(num,
                state.start, state.start + state.length, sorts, filter, and, User.GetUserId(), org.Code, dbegin, dend, preferRows);

                // The store may not return a total; the grid is then told 0 records.
                if (tab.Item2.HasValue)
                {
                    recordsTotal = tab.Item2.Value;
                }
                return new JsonResponse(state.response(tab.Item1, recordsTotal, 0));
            }
        }
        return new JsonResponse(state.response(new List<object>(), 0, 0));
    }

    /// <summary>
    /// Автозаповнення в поле input
    /// </summary>
    /// <param name="num"></param>
    /// <param name="filter"></param>
    /// <param name="orgCode"></param>
    /// <param name="limit"></param>
    /// <returns></returns>
    [HttpPost]
    public async Task<IActionResult> GetHbTabAutoComplete(int num, RefBookFilterOperationList filter, long orgCode = 0, DateTime? dbegin = null, DateTime? dend = null, int? limit = 10, bool preferRows = false)
    {
        RefBookDS desc = await GetSchema(num);
        // Unlike GetHbTab a filter is required here, and failure returns an access-denied response
        // rather than an empty list.
        if (CheckAccess(desc) && filter != null)
        {
            var ctx = await _context.Current(this);
            var org = orgCode > 0 ? ctx.GetOrg(orgCode) : ctx.Org;
            if (org != null)
            {
                // Only an upper row bound is passed, so limit caps the number of suggestions (10
                // by default); a null limit passes no bound.
                Tuple<IList<IDictionary<string, object>>, int?> tab = await GetData(num, null, limit, null, filter, null, User.GetUserId(), org.Code, dbegin, dend, preferRows);
                return new JsonResponse(tab.Item1);
            }
        }
        return this.AccessDenied();
    }

    /// <summary>
    /// Дерево для полів з типом treeBootstrap
    /// </summary>
    /// <param name="num"></param>
    /// <param name="filter"></param>
    /// <param name="orgCode"></param>
    /// <param name="limit"></param>
    /// <returns></returns>
    [HttpPost]
    public async Task<IActionResult> GetHbTabTree(int num, RefBookFilterOperationList filter, long orgCode = 0, DateTime? dbegin = null, DateTime? dend = null, int? limit = null, bool preferRows = false)
    {
        RefBookDS desc = await GetSchema(num);
        // Only hierarchical books, with both parent and child fields set, are served; everything
        // else gets an empty object.
        if (CheckAccess(desc) && filter != null && !string.IsNullOrEmpty(desc.FieldParent) && !string.IsNullOrEmpty(desc.FieldChild))
        {
            var ctx = await _context.Current(this);
            var org = orgCode > 0 ? ctx.GetOrg(orgCode) : ctx.Org;
            if (org != null)
            {
                Tuple<IList<IDictionary<string, object>>, int?> tab = await GetData(num, null, limit, null, filter, null, User.GetUserId(), org.Code, dbegin, dend, preferRows);

                // Node labels come from the first visible column; the other columns travel only
                // inside each node's data.
                string fieldName = desc.fields.First(x => x.visible)?.name; //перший видимий стовбчик, інші ігнорим
                List<JsTreeParent> tree = [];
                foreach (IDictionary<string, object> row in tab.Item1)
                {
                    // The parent-field value becomes the node id and the child-field value becomes
                    // the node's parent; a null child value makes a root marked "#". Example: {ID:
                    // 5, PID: null, NAME: "A", HAS: 2} gives id "5", parent "#", text "A",
                    // children true.
                    tree.Add(new JsTreeParent()
                    {
                        id = row[desc.FieldParent].ToString(),
                        parent = row[desc.FieldChild] != null ? row[desc.FieldChild].ToString() : "#",
                        text = row[fieldName].ToString(),
                        children = Convert.ToInt32(row[desc.FieldHasChilds]) > 0,
                        data = row
                    });
                }
                return Json(tree);
            }
        }
        return Json(new { });
    }

    /// <summary>
    /// Додати запис в довідник
    /// </summary>
    /// <returns></returns>
    [Authorize, HttpPost]
    public async Task<IActionResult> AddHbRow(int num, Dictionary<string, string> jrow, long orgCode = 0)
    {

        // Both AddHbRow and UpdHbRow call Save, which picks insert or update from the primary key
        // value in jrow, not from the action that was called.
        return new JsonResponse(await Save(num, jrow, orgCode));
    }

    /// <summary>
    /// Оновити запис в довіднику
    /// </summary>
    /// <returns></returns>
    [Authorize, HttpPost]
    public async Task<IActionResult> UpdHbRow(int num, Dictionary<string, string> jrow, long orgCode = 0)
    {
        return new JsonResponse(await Save(num, jrow, orgCode));
    }
    /// <summary>
    /// Видалити записи з довідника
    /// </summary>
    /// <returns></returns>
    [Authorize, HttpPost]
    public async Task<IActionResult> DelHbRow(int num, Dictionary<string, string>[] jrows, long orgCode = 0)
    {
        // Works on the raw stored description, not GetSchema, so write permission comes from
        // CheckWriteAccess's role rules and the stored ReadOnly flag.
        var desc = _store.GetZvitSprDescById(num);
        if (!CheckWriteAccess(desc))
        {
            return this.AccessDenied();
        }
        if (desc.ReadOnly)
        {
            return new JsonResponse(-1, ValidationMessages.ReadOnlyAccess);
        }
        if (desc.NoDelete)
        {
            return new JsonResponse(-1, ValidationMessages.NoDeleteAccess);
        }
        if (string.IsNullOrEmpty(desc.PrimaryKeyField))
        {
            _logger.LogError("Редагування скасовано. В довіднику {IdDict} не сконфігуровано первинний ключ!", num);
            return new JsonResponse(-1, ValidationMessages.OperationCanceled);
        }
        // Organisation scoping applies only when the book has an organisation field; otherwise 0
        // is passed to the store. Promo organisations may not delete.
        if (!string.IsNullOrEmpty(desc.FieldOrg))
        {
            var ctx = await _context.Current(this);
            var org = orgCode > 0 ? ctx.GetOrg(orgCode) : ctx.Org;
            if (org == null)
            {
                return this.AccessDenied();
            }
            if (org.IsPromo)
            {
                return this.AccessDenied();
            }
            orgCode = org.Code;
        }
        else
        {
            orgCode = 0;
        }
        long userId = User.GetUserId();
        // Rows are deleted one by one; a row without a parsable key is skipped silently, and the
        // first failed delete returns its result, leaving earlier deletions in place.
        foreach (var jrow in jrows)
        {
            if (jrow.TryGetValue(desc.PrimaryKeyField, out string value) && long.TryParse(value, out long code))
            {
                var result = await _store.DeleteRowAsync(code, num, userId, orgCode);
                if (!result.IsSuccess)
                {
                    return new JsonResponse(result);
                }
                // With preferred rows enabled, deleting a row also removes its value from every
                // user's preferences, not only the caller's.
                if (desc.PreferRows && jrow.TryGetValue(desc.PreferRowsColName, out string colValue) &&
                    !string.IsNullOrEmpty(colValue))
                {
                    //видалити це значення з обраних користувачебь
                    await _store.DeletePrefRowFromAllAsync(desc.IdDictionary, colValue);
                }

                // The submitted strings are copied into an object dictionary to match the log's
                // row type.
                var dbRow = new Dictionary<string, object>();
                foreach (var r in jrow)
                {
                    dbRow[r.Key] = r.Value;
                }
                RefBookLog(userId, desc, dbRow, RefBookLogEvent.DelHbRow);
            }
        }
        // Success is returned even when no row carried a usable key.
        return new JsonResponse(ValidationMessages.DefaultSuccess);
    }
    /// <summary>
    /// Додати записи зі списку в .PreferRows для поточного користувача
    /// </summary>
    [Authorize, HttpPost]
    public async Task<IActionResult> AddPreferRows(int num, List<string> values)
    {
        // A null list does nothing; each value is inserted separately for the current user.
        if (values != null)
        {
            long userId = User.GetUserId();
            foreach (var value in values)
            {
                await _store.InsertPrefRowAsync(userId, num, value);
            }
        }
        return new JsonResponse();
    }
    /// <summary>
    /// Видалити записи зі списку в .PreferRows для поточного користувача
    /// </summary>
    [Authorize, HttpPost]
    public async Task<IActionResult> DelPreferRow(int num, string value)
    {
        // Removes the value for the current user only, unlike the all-users removal done when a
        // row is deleted.
        await _store.DeletePrefRowAsync(User.GetUserId(), num, value);
        return new JsonResponse();
    }

    #region ============  PRIVATE  ==============

    /// <summary>
    /// Builds the client schema from the stored description plus the live table schema; the table
    /// schema is consulted only for fields with no declared data type. Returns null for an unknown
    /// id, which CheckAccess then treats as no access.
    /// </summary>
    private async Task<RefBookDS> GetSchema(int sprId)
    {
        ZvitSprDesc desc = _store.GetZvitSprDescById(sprId);
        if (desc == null)
        {
            return null;
        }

        // Column types are looked up below with the field name upper-cased.
        IDictionary<string, Type> schema = await _store.GetSprTableSchemaAsync(desc);
        var ret = new RefBookDS()
        {
            num = desc.IdDictionary,
            parentNum = desc.IdParentDictionary,
            name = desc.TableNameDictionary,
            caption = desc.NameDictionary,
            PrimaryKeyField = desc.PrimaryKeyField,
            ReadOnly = desc.ReadOnly,
            NoAdd = desc.NoAdd,
            NoDelete = desc.NoDelete,
            ConfirmDeleteMsg = desc.ConfirmDeleteMsg,
            ConfirmDeleteBtn = desc.ConfirmDeleteBtn,
            PreferRowsColName = desc.PreferRowsColName,
            FieldUser = !string.IsNullOrEmpty(desc.FieldUser),
            FieldOrg = !string.IsNullOrEmpty(desc.FieldOrg),
            LevelCount = desc.LevelCount,
            FieldParent = desc.Field_Parent,
            FieldChild = desc.Field_Child,
            FieldHasChilds = desc.Field_HasChilds,
            ClientPaging = desc.ClientPaging,
            AllowAnonymous = desc.AllowAnonymous,
            UserRoles = desc.UserRoles,
            UserWriteRoles = desc.UserWriteRoles,
            CustomUrl = desc.CustomUrl,
            CustomView = desc.CustomView,
            SubtitleForSelect = desc.SubtitleForSelect,
            group = desc.Group,
            groupName = desc.GroupName
        };
        // Fields are emitted in FieldList order, each with its name upper-cased.
        foreach (ZvitSprField zf in desc.FieldList)
        {
            // editable compares the upper-cased field name with PrimaryKeyField exactly as stored,
            // so the key field counts as non-editable only when that comparison matches.
            var fld = new RefBookDSField
            {
                maxLength = zf.MaxLength,
                minValue = zf.MinValue,
                maxValue = zf.MaxValue,
                render = zf.Render,
                displayPriority = zf.DisplayPriority,
                defaultValue = zf.DefaultValue,
                inputMask = zf.InputMask,
                dropdownFilter = zf.DropdownFilter,
                name = zf.Name.ToUpper(),
                title = zf.Caption,
                regExp = zf.RegExp,
                regExpMsg = zf.RegExpMsg,
                orderable = true,
                searchable = true,
                visible = zf.VisibleInGrid,
                editable = zf.Name.ToUpper() != desc.PrimaryKeyField && !zf.ReadOnly,
                required = !zf.DontRequired,
                unique = zf.IsUnique,
                rel = zf.DictionaryRef,
                source = zf.DictionarySource,
                onlyFromSource = zf.OnlyFromSourceDictionary,
                group = zf.Group,
                groupName = zf.GroupName
            };
            //вказано тип для поля
            if (zf.DataType.HasValue)
            {
                // A declared DbType wins over the table's column type. Signed and unsigned
                // integers map to Int, Decimal, Double and Single to Float, Date and DateTime to
                // their own formats, and anything else, for example DbType.Guid, to String.
                switch (zf.DataType.Value)
                {
                    case DbType.Boolean:
                        fld.format = RefBookDataType.Bool;
                        break;

                    case DbType.Byte:
                    case DbType.Int16:
                    case DbType.Int32:
                    case DbType.Int64:
                    case DbType.SByte:
                    case DbType.UInt16:
                    case DbType.UInt32:
                    case DbType.UInt64:
                        fld.format = RefBookDataType.Int;
                        break;

                    case DbType.Decimal:
                    case DbType.Double:
                    case DbType.Single:
                        fld.format = RefBookDataType.Float;
                        break;

                    case DbType.Date:
                        fld.format = RefBookDataType.Date;
                        break;

                    case DbType.DateTime:
                        fld.format = RefBookDataType.DateTime;
                        break;

                    default:
                        fld.format = RefBookDataType.String;
                        break;
                }
            }
            else
            {
                //взяти тип з табиці
                schema.TryGetValue(zf.Name.ToUpper(), out Type colType);
                // A column missing from the table schema leaves colType null, and
                // Type.GetTypeCode(null) is TypeCode.Empty, so it maps to String. A table DateTime
                // maps to Date; the DateTime format comes only from a declared DbType.DateTime.
                switch (Type.GetTypeCode(colType))
                {
                    case TypeCode.Boolean:
                        fld.format = RefBookDataType.Bool;
                        break;

                    case TypeCode.SByte:
                    case TypeCode.Byte:
                    case TypeCode.Int16:
                    case TypeCode.UInt16:
                    case TypeCode.Int32:
                    case TypeCode.UInt32:
                    case TypeCode.Int64:
                    case TypeCode.UInt64:
                        fld.format = RefBookDataType.Int;
                        break;

                    case TypeCode.Single:
                    case TypeCode.Double:
                    case TypeCode.Decimal:
                        fld.format = RefBookDataType.Float;
                        break;

                    case TypeCode.DateTime:
                        fld.format = RefBookDataType.Date;
                        break;

                    default:
                        fld.format = RefBookDataType.String;
                        break;
                }
            }
            ret.fields.Add(fld);
        }
        return ret;
    }

    /// <summary>
    /// Returns read permission and, as a side effect, may set ReadOnly on the schema passed in, so
    /// callers must run it before reading ReadOnly. GetSchema builds a fresh schema each time, so
    /// the change stays within one request.
    /// </summary>
    private bool CheckAccess(RefBookDS desc)
    {
        if (desc != null)
        {
            bool canRead = true;
            // Anonymous callers may read only books that allow anonymous access.
            if (!User.Identity.IsAuthenticated && !desc.AllowAnonymous)
            {
                canRead = false;
            }
            // A null or empty role list means no role restriction; otherwise any one listed role
            // suffices.
            if (canRead && desc.UserRoles?.Length > 0)
            {
                //перевіряємо наявність ролі
                if (!User.IsInAnyRole(desc.UserRoles))
                {
                    canRead = false;
                }
            }
            // Anonymous readers are always made read-only; authenticated users are made read-only
            // when write roles exist and they hold none; without write roles the stored flag is
            // kept. Example: UserWriteRoles ["editor"], user with only "viewer" gives canRead true
            // and ReadOnly true.
            if (canRead && !desc.ReadOnly)
            {
                if (!User.Identity.IsAuthenticated)
                {
                    //читати можна, але зміни- ні, якщо доступ не анонімний
                    desc.ReadOnly = true;
                }
                else if (desc.UserWriteRoles?.Length > 0)
                {
                    //перевіряємо наявність ролі
                    desc.ReadOnly = !User.IsInAnyRole(desc.UserWriteRoles);
                }
            }
            return canRead;
        }
        return false;
    }

    /// <summary>
    /// Write roles take precedence; without them the read roles also grant writing; with neither,
    /// any caller passes this check. Authentication is not checked here, since the calling actions
    /// carry [Authorize]. Example: no write roles and UserRoles ["viewer"] lets a viewer write. A
    /// null description is refused.
    /// </summary>
    private bool CheckWriteAccess(ZvitSprDesc desc)
    {
        if (desc != null)
        {
            if (desc.UserWriteRoles?.Length > 0)
            {
                //перевіряємо наявність ролі
                if (User.IsInAnyRole(desc.UserWriteRoles))
                {
                    return true;
                }
                return false;
            }
            else if (desc.UserRoles?.Length > 0)
            {
                //перевіряємо наявність ролі
                if (User.IsInAnyRole(desc.UserRoles))
                {
                    return true;
                }
                return false;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Produces zero, one or two filter lists for the store: client groups first, then the grid's
    /// column search. It returns null when neither adds anything.
    /// </summary>
    private async Task<Tuple<IList<IDictionary<string, object>>, int?>> GetData(int sprId, int? firstRow, int? lastRow,
        List<ZSprSort> sorts,
        RefBookFilterOperationList filter, RefBookFilterOperation columnFilter,
        long idUser, long idOrg, DateTime? dbegin = null, DateTime? dend = null, bool preferRows = false)
    {
        List<ZSprFilterOperationList> filterOpers = null;
        if (filter?.Groups?.Count > 0)
        {
            ZSprFilterOperationList and = null;
            // Empty groups are dropped; the rest share one list combined with filter.Operator
            // while each keeps its own operator. Example: groups [{Or, [a, b]}, {And, []}] give
            // one list holding a single Or operation over a and b.
            foreach (var oper in filter.Groups.Where(oper => oper?.Items?.Count > 0))
            {
                and ??= new ZSprFilterOperationList() { Operator = filter.Operator };
                and.Add(new ZSprFilterOperation() { Operator = oper.Operator, Items = oper.Items.Select(x => x.ZSprFilter).ToList() });
            }
            if (and != null)
            {
                filterOpers = [and];
            }
        }
        // The grid's search becomes a separate list with a single operation, kept apart from the
        // client groups.
        if (columnFilter?.Items?.Count > 0)
        {
            filterOpers ??= new List<ZSprFilterOperationList>();
            filterOpers.Add(new ZSprFilterOperationList()
            {
                    new ZSprFilterOperation() { Operator = columnFilter.Operator, Items = columnFilter.Items.Select(x => x.ZSprFilter).ToList() }
            });
        }
        return await _store.GetSprAsync(sprId,
                    firstRow, lastRow, sorts, filterOpers,
                    idUser, idOrg, dbegin, dend, preferRows);
    }

    /// <summary>
    /// Queries rows whose unique fields equal the submitted values, then compares each returned
    /// record field by field. A match on a record with a different key yields an error naming that
    /// field; a match on the record being edited is ignored. For inserts the key is 0, so any match
    /// on a record with a nonzero key counts.
    /// </summary>
    private async Task<Result> ChekUnique(ZvitSprDesc desc, Dictionary<string, string> newRow, long newKeyValue, long userCode, long orgCode)
    {
        List<ZvitSprField> uniqFields = desc.FieldList.Where(f => f.IsUnique).ToList();
        if (uniqFields.Count > 0)
        {
            // A unique field absent from the submission is queried with a null value.
            var filterItems = uniqFields.Select(uf => new ZSprFilterItem { Column = uf.Name, Operation = OperType.Equals, Value = newRow.GetValueOrDefault(uf.Name) }).ToList();
            IList<IDictionary<string, object>> duplRecords =
                      await _store.GetSprAsync(desc.IdDictionary, filterItems, null, userCode, orgCode);
            if (duplRecords.Count > 0)
            {
                string errorMessage = null;
                foreach (var rec in duplRecords)
                {
                    // A record with no key value counts as key 0.
                    var keyValue = Convert.ToInt64(rec[desc.PrimaryKeyField] ?? 0);
                    foreach (ZvitSprField uf in uniqFields)
                    {
                        // The comparison uses the submitted string as sent, before FillRow trims
                        // it. Example: editing key 7 with CODE "A1" when records 7 and 9 both hold
                        // "A1"; record 9 triggers FieldMustBeUnique.
                        if (rec[uf.Name]?.ToString() == newRow.GetValueOrDefault(uf.Name))
                        {
                            if (keyValue != newKeyValue)
                            {
                                errorMessage = string.Format(ValidationMessages.FieldMustBeUnique, uf.Caption);
                                break;
                            }
                            //else знайдений запис, що ми редагуємо
                        }
                    }
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        return Result.Error(errorMessage);
                    }
                }
            }
        }
        return Result.Success();
    }
    /// <summary>
    /// Source-generated regex matching a "&lt;" and the nearest "&gt;" on the same line. Example:
    /// "a&lt;b&gt;c" matches, while "a &lt; b" has no closing "&gt;" and does not.
    /// </summary>
    [GeneratedRegex("<.*?>")]
    private static partial Regex TagRegex();
    
    /// <summary>
    /// Writes converted values into oldRow in place and stops at the first failing field, possibly
    /// leaving the row partly changed; Save then discards it. Every listed field is written, so a
    /// field missing from newRow is set to null.
    /// </summary>
    private async Task<Result> FillRow(ZvitSprDesc desc, long keyValue, IDictionary<string, string> newRow, IDictionary<string, object> oldRow)
    {
        IDictionary<string, Type> schema = await _store.GetSprTableSchemaAsync(desc);
        foreach (ZvitSprField fld in desc.FieldList)
        {
            // On insert (key 0) the primary key is skipped, so it is left out of the inserted row.
            if (keyValue == 0 && string.Compare(fld.Name, desc.PrimaryKeyField, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                //при додаванні ПК генерується автоматично
                continue;
            }
            // Field and column names are matched case-insensitively; fields with no matching
            // column are skipped and keep whatever the row already held.
            Type fldType = schema.FirstOrDefault(f => string.Compare(f.Key, fld.Name, StringComparison.InvariantCultureIgnoreCase) == 0).Value;
            if (fldType == null)
            {
                //колонка полю вказана неправильно!
                continue;
            }
            newRow.TryGetValue(fld.Name, out string newVal);
            // Tag, length and pattern checks run only on non-empty input. An empty string is kept
            // for text columns and stored as null for other types below.
            if (!string.IsNullOrEmpty(newVal))
            {
                //виправляємо зайві пробіли з обох сторін
                newVal = newVal.Trim();
                //перевіряємо спочатку, чи немає тегів в рядку
                if (TagRegex().IsMatch(newVal))
                {
                    return Result.Error(string.Format(ValidationMessages.FieldIncorrFormat, fld.Caption));
                }
                // MaxLength is stored as text and applies only when it parses to a positive
                // integer; length is checked after trimming. Example: MaxLength "5" and input "
                // abcdef " trims to six characters and fails.
                if (!string.IsNullOrEmpty(fld.MaxLength) && int.TryParse(fld.MaxLength, out int maxLen) && maxLen > 0)
                {
                    //перевіряємо довжину
                    if (maxLen < newVal.Length)
                    {
                        return Result.Error(string.Format(ValidationMessages.FieldMaxLength, fld.Caption, fld.MaxLength));
                    }
                }
                // The field pattern runs against the trimmed value and matches anywhere unless the
                // pattern itself is anchored.
                if (!string.IsNullOrEmpty(fld.RegExp) && !Regex.IsMatch(newVal, fld.RegExp))
                {
                    //перевіряємо регулярним виразом
                    return Result.Error(string.Format(ValidationMessages.FieldIncorrFormat, fld.Caption));
                }

            }
            //перетворюємо string в відповідний формат
            try
            {
                // An empty string is kept only for string columns; for other types it becomes
                // null. Example: "" for an int column gives null, "12" gives 12, "1.5" for a
                // double column gives 1.5 under invariant culture.
                if (newVal == null || (newVal.Length == 0 && fldType != typeof(string)))
                {
                    oldRow[fld.Name] = null;
                }
                else
                {
                    oldRow[fld.Name] = Convert.ChangeType(newVal, fldType, CultureInfo.InvariantCulture);
                }
            }
            catch (Exception ex) when (ex is InvalidCastException or FormatException or OverflowException)
            {
                //невідповідність типу
                return Result.Error(string.Format(ValidationMessages.FieldIncorrType, fld.Caption));
            }
        }
        return Result.Success();
    }
    /// <summary>
    /// Отримати запис який оновлюватиметься
    /// Для збільшення швидкодії отримаємо запис з таблиці
    /// </summary>
    /// <param name="desc"></param>
    /// <param name="keyValue"></param>
    /// <param name="userCode"></param>
    /// <param name="orgCode"></param>
    /// <returns></returns>
    private async Task<Result<IDictionary<string, object>>> GetOldRow(ZvitSprDesc desc, long keyValue, long userCode, long orgCode)
    {
        IDictionary<string, object> row;
        if (keyValue > 0)
        {
            IList<IDictionary<string, object>> rows = await _store.GetSprAsync(desc.IdDictionary, [new ZSprFilterItem() { Column = desc.PrimaryKeyField, Value = keyValue }], null, userCode, orgCode);
            if (rows.Count > 0)
            {
                row = rows.First();
            }
            else
            {
                _logger.LogWarning("Редагування скасовано. В довіднику {IdDict} відсутній запис зі значенням первинного ключа {KeyValue}", desc.IdDictionary, keyValue);
                return Result.Error(ValidationMessages.OperationCanceled);
            }
        }
        else
        {
            row = new Dictionary<string, object>();
        }
        return Result.Success(row);
    }
    /// <summary>
    /// Базова процедура для запису
    /// </summary>
    /// <returns></returns>
    private async Task<Result<IDictionary<string, object>>> Save(int idDict, Dictionary<string, string> newRow, long orgCode)
    {
        ZvitSprDesc desc = _store.GetZvitSprDescById(idDict);
        // CheckWriteAccess refuses a null description, so an unknown id ends here before any
        // member access.
        if (!CheckWriteAccess(desc))
        {
            return Result.Error(ValidationMessages.AccessDenied);
        }
        // This is the stored ReadOnly flag, not the per-user value CheckAccess derives for the
        // grid.
        if (desc.ReadOnly)
        {
            return Result.Error(ValidationMessages.ReadOnlyAccess);
        }
        if (string.IsNullOrEmpty(desc.PrimaryKeyField))
        {
            _logger.LogError("Редагування скасовано. В довіднику {IdDict} не сконфігуровано первинний ключ!", desc.IdDictionary);
            return Result.Error(ValidationMessages.OperationCanceled);
        }
        // Organisation resolution matches DelHbRow: it applies only to books with an organisation
        // field, refuses unknown and promo organisations, and otherwise scopes to 0.
        if (!string.IsNullOrEmpty(desc.FieldOrg))
        {
            var ctx = await _context.Current(this);
            var org = orgCode > 0 ? ctx.GetOrg(orgCode) : ctx.Org;
            if (org == null)
            {
                return Result.Error(ValidationMessages.AccessDenied);
            }
            if (org.IsPromo)
            {
                return Result.Error(ValidationMessages.AccessDenied);
            }
            orgCode = org.Code;
        }
        else
        {
            orgCode = 0;
        }
        //значення первинного ключа для редагування
        long keyValue = 0;
        // A missing or empty key means insert; a key that is not a whole number is rejected before
        // anything is read.
        if (newRow.TryGetValue(desc.PrimaryKeyField, out string key) && !string.IsNullOrEmpty(key))
        {
            if (!long.TryParse(key, out keyValue))
            {
                return Result.Error(ValidationMessages.InvalidInputParameters);
            }
        }
        //додавати нові записи в цей довідник заборонено
        if (keyValue == 0 && desc.NoAdd)
        {
            return Result.Error(ValidationMessages.NoAddAccess);
        }
        long userId = User.GetUserId();
        // The old row is loaded first so FillRow overwrites only listed fields, and columns
        // outside FieldList keep their stored values on update.
        Result<IDictionary<string, object>> oldRow = await GetOldRow(desc, keyValue, userId, orgCode);
        if (!oldRow.IsSuccess)
        {
            return oldRow;
        }
        IDictionary<string, object> row = oldRow.Value;

        // Uniqueness is checked on the raw submitted strings before conversion.
        Result result = await ChekUnique(desc, newRow, keyValue, userId, orgCode);
        if (!result.IsSuccess) return result;

        result = await FillRow(desc, keyValue, newRow, row);
        if (!result.IsSuccess) return result;

        // The store's result is returned as is, and the action is logged only on success.
        if (keyValue > 0)
        {
            //редагування
            Result<IDictionary<string, object>> save = await _store.UpdateRowAsync(keyValue, idDict, row, userId, orgCode);
            if (save.IsSuccess)
            {
                RefBookLog(userId, desc, row, RefBookLogEvent.UpdHbRow);
            }
            return save;
        }
        else
        {
            //додавання
            Result<IDictionary<string, object>> save = await _store.InsertRowAsync(idDict, row, userId, orgCode);
            if (save.IsSuccess)
            {
                RefBookLog(userId, desc, row, RefBookLogEvent.AddHbRow);
            }
            return save;
        }
    }

    /// <summary>
    /// Forwards an audit entry with the client IP. Only exceptions thrown while starting the call
    /// are caught and logged, giving a completed task; failures carried by the returned task are
    /// not handled here.
    /// </summary>
    private Task RefBookLog(long userId, ZvitSprDesc desc, IDictionary<string, object> row, RefBookLogEvent logEvent)
    {
        try
        {
            return _context.RefBookLog(userId, this.GetClientIp(), desc, row, logEvent);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при реєстрації дії користувача при роботі з довідником {IdDict}", desc.IdDictionary);
        }
        return Task.CompletedTask;
    }
    #endregion
}
