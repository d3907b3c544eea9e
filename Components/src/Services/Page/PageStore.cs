/*
 * Stores and reads a site's page tree and per-language page content through Dapper on an IDb
 * connection picked by name, and turns that data into a jsTree-style menu and into XML or SQL
 * export archives. Each method that opens a connection logs any exception and returns false, null
 * or an empty result instead. Hierarchical selections are written as CONNECT BY for Oracle and
 * recursive CTEs for PostgreSQL and SQL Server; other kinds throw NotSupportedException, which the
 * same catch logs. PagesTree builds on GetAllNodes and the recursive SubItems; the two zip exports
 * each run two table exports and hand both results to Packing.
 */
using Components.Models;
using ComponentsCommon.Interfaces;
using ComponentsCommon.Models;
using Microsoft.Extensions.Logging;
using Dapper;
using Microsoft.Extensions.Options;
using System.Data;
using System.Globalization;
using System.Text;
using System.Xml;
using static ComponentsCommon.Utility.Helpers;

#pragma warning disable CA1304
namespace Components.Services.Page;

/// <summary>
/// Implements IPageStore over two tables joined on PAGEDATA.PAGE = PAGES.ID: PAGES holds the tree
/// structure (PARENT, PREVIOUS, TP and the flags), and PAGEDATA holds content rows addressed by
/// PAGE and LANG.
/// </summary>
public class PageStore : IPageStore
{
	private readonly ILogger<PageStore> _logger;
	/// <summary>
	/// Database abstraction that supplies connections, parameter placeholders through Param, and
	/// the dialect flags IsDbOracle and DbKind that steer how every query here is built.
	/// </summary>
	private readonly IDb _db;
	/// <summary>
	/// Name passed to every ConnectAsync call; in the options constructor it also selects which
	/// registered IDb is used.
	/// </summary>
	private readonly string _connectionName;

	/// <summary>
	/// Reads the connection name from ComponentsConfig.Page.ConnectionString and takes the first
	/// registered IDb whose ContainsName accepts it; First throws InvalidOperationException when
	/// none does, so a bad name fails at construction rather than at the first query.
	/// </summary>
	public PageStore(ILogger<PageStore> logger, IEnumerable<IDb> dbs, IOptions<ComponentsConfig> config)
	{
		_logger = logger;
		_connectionName = config.Value.Page.ConnectionString;
		_db = dbs.First(d => d.ContainsName(_connectionName));
	}

	/// <summary>
	/// Builds the store from an explicit IDb and connection name, with no lookup among registered
	/// databases.
	/// </summary>
	public PageStore(ILogger<PageStore> logger, IDb db, string connectionName)
	{
		_logger = logger;
		_db = db;
		this._connectionName = connectionName;
	}

	/// <summary>
	/// Maps a culture to the LANG id used in PAGEDATA queries by exact culture name: "en-US" gives
	/// 2, while "uk-UA" and every other name, including neutral "en" or "en-GB", give 1.
	/// </summary>
	private static int GetLangId(CultureInfo culture)
	{
		return culture.Name switch
		{
			"en-US" => 2,
			"uk-UA" => 1,
			_ => 1
		};
	}

	/// <summary>
	/// Wraps text into an Oracle TO_CLOB(q'[...]') literal; a ]' sequence is split between two
	/// literals joined with ||.
	/// </summary>
	private static string ToOracleClob(string text)
	{
		// Example: "a]'b" becomes TO_CLOB(q'[a]]') || TO_CLOB(q'['b]'), whose two literals hold
		// "a]" and "'b", so the concatenation restores the text; text with no ]' comes out as a
		// single TO_CLOB(q'[...]').
		return "TO_CLOB(q'[" + text.Replace("]'", "]]') || TO_CLOB(q'['") + "]')";
	}

	public async Task<IEnumerable<KeyValuePair<int, string>>> GetLangs()
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// Columns are aliased to Key and Value so Dapper can fill each KeyValuePair; a
				// failed query yields an empty list after logging.
				return await con.QueryAsync<KeyValuePair<int, string>>("SELECT Id as \"Key\", Lang as Value FROM LANGS");
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при отриманні довідника мов");
		}

		return [];
	}

	public async Task<IEnumerable<KeyValuePair<int, string>>> GetPagesTypes()
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// Same pattern as GetLangs over PAGESTYPE, returning type ids with their names, or
				// an empty list on failure.
				return await con.QueryAsync<KeyValuePair<int, string>>("SELECT Id as \"Key\", Name as Value FROM PAGESTYPE");
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при отриманні довідника типів сторінок");
		}
		return [];
	}

	public async Task<bool> AddPage(PagesModel model)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// The model's properties become parameters; Disabled and ShowInMenu are added
				// again as the integers 1 or 0 for the flag columns, and Id is registered as an
				// Int32 output parameter.
				var param = new DynamicParameters(model);
				param.Add("Disabled", (model.Disabled ? 1 : 0));
				param.Add("ShowInMenu", (model.ShowInMenu ? 1 : 0));
				param.Add("Id", null, DbType.Int32, ParameterDirection.Output);

				// PREVIOUS is not part of this insert; the clause produced by _db.Returning("Id")
				// is what fills the Id output parameter read back below.
				await con.ExecuteAsync($@"INSERT INTO PAGES 
                           (PARENT, TP, DISABLED, SHOWINMENU) 
                           VALUES({_db.Param("Parent")}, 
                            {_db.Param("Tp")}, 
                            {_db.Param("Disabled")}, 
                            {_db.Param("ShowInMenu")})
                           {_db.Returning("Id")}", param);

				// Writes the new key back into the caller's model, so after a true result model.Id
				// holds the inserted row's ID.
				model.Id = param.Get<int>("Id");
				return true;
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка створенні нової сторінки");
		}

		return false;
	}

	public async Task<bool> UpdatePage(PagesModel model)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				var param = new DynamicParameters(model);
				param.Add("Disabled", (model.Disabled ? 1 : 0));
				param.Add("ShowInMenu", (model.ShowInMenu ? 1 : 0));

				// Rewrites PARENT, TP and both flags of the row with model.Id but leaves PREVIOUS
				// alone; the affected-row count is ignored, so an Id with no row still returns
				// true.
				await con.ExecuteAsync($@"UPDATE PAGES 
                           SET PARENT = {_db.Param("Parent")}, 
                               TP = {_db.Param("Tp")}, 
                               DISABLED = {_db.Param("Disabled")}, 
                               SHOWINMENU = {_db.Param("ShowInMenu")} 
                           WHERE ID = {_db.Param("Id")}", param);
				return true;
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка оновлення сторінки");
		}

		return false;
	}

	public async Task<bool> UpdatePageParent(int pageId, int newParentId, int? newPreviousId)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// Moves a page by setting PARENT and PREVIOUS together; a null newPreviousId
				// stores NULL in PREVIOUS. The anonymous object's member names must match the
				// placeholder names.
				await con.ExecuteAsync($@"UPDATE PAGES SET 
						PARENT = {_db.Param("newParentId")}, 
						PREVIOUS = {_db.Param("newPreviousId")}
						WHERE ID = {_db.Param("pageId")}", new { pageId, newParentId, newPreviousId });
				return true;
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка оновлення сторінки");
		}

		return false;
	}

	public async Task<bool> DeletePage(int page)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// Removes only the PAGES row with this ID; no PAGEDATA statement is issued here,
				// and true is returned whether or not a row existed.
				await con.ExecuteAsync(@"delete from PAGES 
                           where ID = " + _db.Param("page"), new { page });
				return true;
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка оновлення сторінки");
		}

		return false;
	}

	public async Task<PagesModel?> GetPage(int id)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// SELECT * is mapped to PagesModel by column name; a missing ID and a failed query
				// both give null.
				return await con.QueryFirstOrDefaultAsync<PagesModel>(@"SELECT * FROM PAGES where ID = " + _db.Param("id"), new { id });
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при отриманні сторінки");
		}

		return null;
	}

	public async Task<bool> AddPageContent(PageDataModel model)
	{
		try
		{
			// Both timestamps get the same local DateTime.Now value before connecting, so they are
			// set on the caller's model even when the insert later fails.
			model.DateCreate = DateTime.Now;
			model.DateMode = model.DateCreate;
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// Disabled is added as 1 or 0 for the DISABLED column; every other placeholder is
				// filled from the model property of the same name.
				var param = new DynamicParameters(model);
				param.Add("Disabled", (model.Disabled ? 1 : 0));
				await con.ExecuteAsync($@"INSERT INTO PAGEDATA 
                           (PAGE, LANG, NAME, TITLE, DESCRIPTIONS, 
                            KEYWORDS, URL, CONTENT, DISABLED, 
                            DATECREATE, DATEMODE, USERIDCREATE, USERIDMODE) 
                           values
                           ({_db.Param("Page")}, {_db.Param("Lang")}, 
                            {_db.Param("Name")}, {_db.Param("Title")}, 
                            {_db.Param("Descriptions")}, {_db.Param("Keywords")}, 
                            {_db.Param("Url")}, {_db.Param("Content")}, {_db.Param("Disabled")}, 
                            {_db.Param("DateCreate")}, {_db.Param("DateMode")}, 
                            {_db.Param("UserIdCreate")}, {_db.Param("UserIdMode")})", param);
				return true;
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка створенні нової сторінки");
		}

		return false;
	}

	public async Task<bool> UpdatePageContent(PageDataModel model)
	{
		try
		{
			// Only the modification time is refreshed; DATECREATE and USERIDCREATE are not in the
			// SET list, so they keep their insert values.
			model.DateMode = DateTime.Now;
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				var param = new DynamicParameters(model);
				param.Add("Disabled", (model.Disabled ? 1 : 0));
				// Rows are addressed by the pair PAGE and LANG, so this updates one page's content
				// in one language; a pair with no row changes nothing and still returns true.
				await con.ExecuteAsync($@"UPDATE PAGEDATA 
                           SET NAME = {_db.Param("Name")}, 
                               TITLE = {_db.Param("Title")}, 
                               DESCRIPTIONS = {_db.Param("Descriptions")}, 
                               KEYWORDS = {_db.Param("Keywords")}, 
                               URL = {_db.Param("Url")}, 
                               CONTENT = {_db.Param("Content")}, 
                               DISABLED = {_db.Param("Disabled")}, 
                               DATEMODE = {_db.Param("DateMode")}, 
                               USERIDMODE = {_db.Param("UserIdMode")}  
                           WHERE PAGE = {_db.Param("Page")} 
                             AND LANG = {_db.Param("Lang")}", param);
				return true;
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка оновлення сторінки");
		}

		return false;
	}

	public async Task<PageDataModel?> GetContentPageByUrl(string url, CultureInfo culture, PageTypes type = PageTypes.Page)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// The culture becomes the LANG id through GetLangId, so any culture other than
				// en-US reads language 1.
				var lang = GetLangId(culture);
				// Disabled pages are excluded through ps.DISABLED, while the content row's own
				// DISABLED is not checked. A type whose value is 0 makes the TP test true for
				// every row; any other value must equal TP. When several pages share the URL in
				// that language, ORDER BY PAGE makes the lowest page id win.
				return await con.QueryFirstOrDefaultAsync<PageDataModel>($@"SELECT p.* 
                          FROM PAGEDATA p
                          INNER JOIN PAGES ps on p.PAGE = ps.ID
                          WHERE p.LANG = {_db.Param("lang")} 
                            AND URL={_db.Param("url")} 
                            AND ps.DISABLED = 0 
                            AND ({_db.Param("type")} = 0 OR TP = {_db.Param("type")}) 
                          ORDER BY PAGE", new { url, lang, type });
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при отриманні сторінки");
		}

		return null;
	}

	public async Task<string?> GetContentPageUrl(int lang, int page)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// Returns the URL of one page in one language, or null when no content row exists;
				// no DISABLED filter is applied.
				return await con.QueryFirstOrDefaultAsync<string>(@"SELECT p.URL 
                          FROM PAGEDATA p
                          WHERE p.PAGE = " + _db.Param("page") + @" 
                          AND p.LANG = " + _db.Param("lang"), new { page, lang });
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при отриманні сторінки");
		}

		return null;
	}

	public Task<string?> GetContentPageUrl(CultureInfo culture, int page)
	{
		// Resolves the culture with GetLangId and defers to the integer overload, whose try block
		// covers both.
		int lang = GetLangId(culture);
		return GetContentPageUrl(lang, page);
	}

	public async Task<PageDataModel?> GetContentPage(int lang, int page)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// Loads the full content row for a page and language regardless of either disabled
				// flag; QueryFirstOrDefault yields null when there is none.
				return await con.QueryFirstOrDefaultAsync<PageDataModel>(@"SELECT p.* 
                          FROM PAGEDATA p
                          WHERE p.PAGE = " + _db.Param("page") + @" 
                          AND p.LANG = " + _db.Param("lang"), new { page, lang });
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при отриманні сторінки");
		}

		return null;
	}

	public Task<PageDataModel?> GetContentPage(CultureInfo culture, int page)
	{
		int lang = GetLangId(culture);
		return GetContentPage(lang, page);
	}

	public async Task<bool> FindByUrl(PageDataModel model)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				// Counts content rows of other pages that already use model.Url, in any language,
				// since LANG is not filtered. Example: Url "about" on Page 5 clashes if page 8 has
				// "about" in any language, but not if only page 5 has it.
				var result = await con.QuerySingleOrDefaultAsync<int?>(@"SELECT COUNT(*) FROM PAGEDATA 
                           WHERE URL = " + _db.Param("Url") + @" 
                           AND PAGE <> " + _db.Param("Page"), model);
				// A null count compares as false, so it and a zero both mean the URL is free; an
				// exception also returns false.
				return result > 0;
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при отриманні сторінки");
		}

		return false;
	}

	public async Task<IEnumerable<PageDataModel>> GetPageBreadcrumbs(int page, CultureInfo culture, PageTypes type = PageTypes.Page)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				var lang = GetLangId(culture);
				// Base set: enabled pages with a URL in the requested language and a matching
				// type, where a type of 0 matches all. The select stops at URL, so the returned
				// PageDataModel rows carry only ID, PARENT, TP, DISABLED, PAGE, TITLE and URL.
				var sql = $@"SELECT P.ID, 
                                         P.PARENT, 
                                         P.TP,
                                         P.DISABLED,
                                         PD.PAGE, 
                                         PD.TITLE, 
                                         PD.URL 
                                  FROM PAGES P
                                  INNER JOIN PAGEDATA PD ON P.ID = PD.PAGE AND PD.LANG = {_db.Param("lang")}
                                  WHERE P.DISABLED = 0 AND PD.URL IS NOT NULL AND ({_db.Param("type")} = 0 OR P.TP = {_db.Param("type")})";

				string query;
				// The chain is walked upward from page: Oracle through CONNECT BY PRIOR P.PARENT =
				// P.ID, the CTEs by joining base.ID to cte.PARENT. In the CTE forms an ancestor
				// missing from base, for example one that is disabled or has no URL in this
				// language, ends the walk there. Rows are ordered by ID, not by depth: for page 7
				// under 3 under 1 they come back 1, 3, 7.
				if (_db.IsDbOracle)
					query = sql + @"
                          START WITH P.ID = " + _db.Param("page") + @"
                          CONNECT BY PRIOR P.PARENT = P.ID
                          ORDER BY P.ID";
				else if (_db.DbKind == RDBMS.Pgsql)
					query = $@"WITH RECURSIVE base AS (
                                  {sql}
                               ),
                               cte AS (
                                    SELECT base.* FROM base WHERE base.ID = {_db.Param("page")}
                                    UNION ALL
                                    SELECT base.* FROM base JOIN cte ON base.ID = cte.PARENT
                               )
                               SELECT cte.* FROM cte
                               ORDER BY cte.ID;";
				else if (_db.DbKind == RDBMS.SQLServer)
					query = $@"WITH base AS (
                                  {sql}
                               ),
                               cte AS (
                                    SELECT base.* FROM base WHERE base.ID = {_db.Param("page")}
                                    UNION ALL
                                    SELECT base.* FROM base JOIN cte ON base.ID = cte.PARENT
                               )
                               SELECT cte.* FROM cte
                               ORDER BY cte.ID;";
				else
					throw new NotSupportedException($"Ієрархічна вибірка для СУБД {_db.DbKind} не реалізована");

				// Dapper maps the selected columns onto PageDataModel by name; an unsupported
				// database kind throws inside the try and ends as an empty result.
				return  await con.QueryAsync<PageDataModel>(query, new { page, lang, type });
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при отриманні інформація для побудови шляху до сторінки");
		}

		return [];
	}

	public async Task<IEnumerable<PagesModel>> GetAllNodes(CultureInfo culture, int fromId = 0,
		bool? disabled = null, bool? showInMenu = null,
		bool addPageData = false, string? search = null)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				var lang = GetLangId(culture);
				// fromId and lang are always bound; the optional filters below add their own
				// parameters only when they are used.
				var param = new DynamicParameters(new { fromId, lang });
				var sql = @"SELECT P.ID
                                       ,P.PARENT
                                       ,P.TP
                                       ,P.DISABLED
                                       ,P.SHOWINMENU
                                       ,P.PREVIOUS
                                       ,PD.PAGE
                                       ,PD.TITLE
                                       ,PD.URL
                                " + (addPageData ? @"
                                       ,PD.DATECREATE
                                       ,PD.DATEMODE
                                       ,PD.USERIDCREATE
                                       ,PD.USERIDMODE
                                " : "") + @"
                                FROM PAGES P 
                                INNER JOIN PAGEDATA PD ON P.ID = PD.PAGE AND PD.LANG = " + _db.Param("lang") + @"
                                WHERE 1=1";
				// A null flag means no filter; true and false are compared as 1 and 0.
				if (disabled != null)
				{
					sql += @" AND P.DISABLED = " + _db.Param("disabled");
					param.Add("disabled", (disabled.Value ? 1 : 0));
				}

				if (showInMenu != null)
				{
					sql += @" AND P.SHOWINMENU = " + _db.Param("showInMenu");
					param.Add("showInMenu", (showInMenu.Value ? 1 : 0));
				}

				if (!string.IsNullOrEmpty(search))
				{
					// The root stays, so that the tree of the found pages has its root.
					sql += @" AND (P.ID = " + _db.Param("fromId") + @" OR UPPER(PD.TITLE) LIKE UPPER(" + _db.Param("search") + @"))";
					// The term is wrapped in % for a substring match, and both sides go through
					// UPPER so letter case is ignored.
					param.Add("search", "%" + search + "%");
				}

				string? query = null;
				// A positive fromId restricts the rows to that node and its descendants by walking
				// downward, through PRIOR P.ID = P.PARENT on Oracle or base.PARENT = cte.ID in the
				// CTEs; the filters already in sql apply to the rows of that walk.
				if (fromId > 0)
				{
					if (_db.IsDbOracle)
						query = sql + @"
                                   START WITH P.ID = " + _db.Param("fromId") + @"
                                   CONNECT BY PRIOR P.ID = P.PARENT
                                   ORDER BY P.ID";
					else if (_db.DbKind == RDBMS.Pgsql)
						query = $@"WITH RECURSIVE base AS (
                                  {sql}
                               ),
                               cte AS (
                                    SELECT base.* FROM base WHERE base.ID = {_db.Param("fromId")}
                                    UNION ALL
                                    SELECT base.* FROM base JOIN cte ON base.PARENT = cte.ID
                               )
                               SELECT cte.* FROM cte
                               ORDER BY cte.ID;";
					else if (_db.DbKind == RDBMS.SQLServer)
						query = $@"WITH base AS (
                                  {sql}
                               ),
                               cte AS (
                                    SELECT base.* FROM base WHERE base.ID = {_db.Param("fromId")}
                                    UNION ALL
                                    SELECT base.* FROM base JOIN cte ON base.PARENT = cte.ID
                               )
                               SELECT cte.* FROM cte
                               ORDER BY cte.ID;";
					else
						throw new NotSupportedException($"Ієрархічна вибірка для СУБД {_db.DbKind} не реалізована");
				}
				else
				{
					// With fromId 0 or less the whole filtered list is returned flat, ordered by
					// ID; query is null here, and null + string yields just the string.
					query += sql + $" ORDER BY ID";
				}

				// Multi-mapping splits each row at the PAGE column: the columns before it fill
				// PagesModel, while PAGE and those after it fill PageDataModel, which is attached
				// as p.PageData. PD.PAGE must therefore stay the first PAGEDATA column in the
				// select list.
				return await con.QueryAsync<PagesModel, PageDataModel, PagesModel>(query,
					(p, pd) =>
					{
						p.PageData = pd;
						return p;
					}, param, splitOn: "PAGE");
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при побудові дерева сторінок");
		}

		return [];
	}

	/// <summary>
	/// Опрацювання елемента меню
	/// </summary>
	/// <param name="item">Елемент дерева</param>
	/// <param name="list">Всі пункти меню</param>
	/// <param name="el">Поточний елемент</param>
	private void SubItems(ref List<JsTree>? item, ICollection<PagesModel> list, PagesModel el, bool addPageData)
	{
		// Adds a JsTree node for each page whose Parent equals el.Id and recurses into each one;
		// item is created only when the first such child is found, so a node without children
		// keeps a null list.
		foreach (var e in list.Where(x => x.Parent == el.Id))
		{
			if (item == null)
			{
				item = new List<JsTree>();
			}
			List<JsTree>? submenu = null;
			// The node id is the content row's Page value, and data-previous carries Previous as
			// text, or null when there is none.
			var menuItem = new JsTree
			{
				id = e.PageData.Page.ToString(),
				text = e.PageData.Title,
				li_attr = new Dictionary<string, string>
				{
					{ "data-previous", e.Previous?.ToString() }
				}
			};

			// With addPageData the whole PageDataModel goes to data, and the node is flagged
			// data-disabled when either the page or its content is disabled; otherwise data is
			// only the URL.
			if (addPageData)
			{
				menuItem.data = e.PageData;
				if (e.Disabled || e.PageData.Disabled)
				{
					menuItem.li_attr.Add("data-disabled", "true");
				}
			}
			else
			{
				menuItem.data = e.PageData.Url;
			}

			// Inside the loop this count is at least one, so the recursive call runs for every
			// child; it leaves submenu null when that child has no children of its own.
			if (list.Where(x => x.Parent == el.Id).Count() > 0)
			{
				SubItems(ref submenu, list, e, addPageData);
			}

			menuItem!.children = submenu;

			// A node whose children are null or empty gets the file icon, so leaves are drawn
			// differently from branches.
			if (menuItem.children == null ||
			    menuItem.children.Count == 0) menuItem.icon = "fa fa-file-text-o fa-file-lines";

			item.Add(menuItem);
		}
	}

	public async Task<List<JsTree>> PagesTree(CultureInfo culture, int rootId = 0, bool addPageData = false, string? search = null, bool? disabled = null)
	{
		var trees = new List<JsTree>();
		// showInMenu is not passed, so menu visibility does not filter this tree, while disabled
		// and search do.
		var model = await GetAllNodes(culture, rootId, disabled,  addPageData: addPageData, search: search);
		var pagesModels = model as PagesModel[] ?? model.ToArray();
		// No rows, including after a failed and logged query, yields an empty list rather than an
		// error.
		if (pagesModels.Length  == 0)
		{
			return Enumerable.Empty<JsTree>().ToList();
		}
		// The root must be among the loaded rows with Id equal to rootId; with rootId 0 that needs
		// a page whose ID is 0. If it is absent, for instance filtered out by disabled, the result
		// is empty. SingleOrDefault throws if two rows share that Id, and this method has no catch
		// of its own.
		var mainPage = pagesModels.SingleOrDefault(x => x.Id == rootId);
		if (mainPage == null)
		{
			return Enumerable.Empty<JsTree>().ToList();
		}

		List<JsTree>? submenu = null;
		// The root node opens expanded and, unlike child nodes, carries no li_attr and so no
		// data-previous or data-disabled attribute.
		var menuItem = new JsTree
		{
			id = mainPage.PageData.Page.ToString(),
			text = mainPage.PageData.Title,
			state = new JsTreeState()
			{
				opened = true
			}
		};

		if (addPageData)
			menuItem.data = mainPage.PageData;
		else
			menuItem.data = mainPage.PageData.Url;

		if (pagesModels.Count(x => x.Parent == mainPage.Id) > 0)
		{
			SubItems(ref submenu, pagesModels, mainPage, addPageData);
		}

		menuItem!.children = submenu;

		if (menuItem.children == null ||
		    menuItem.children.Count == 0) menuItem.icon = "fa fa-file-text-o fa-file-lines";

		// The list holds at most one top-level node, the root, with the rest of the tree under its
		// children.
		trees.Add(menuItem);
		return trees;
	}

	public async Task<byte[]> ExportXmlZip(int rootId = 0)
	{
		// The two exports run one after the other, each on its own connection; either may be null
		// after a logged failure, and that null is passed on as FileData.
		var pages = await ExportPagesXml(rootId);
		var pageData = await ExportPageDataXml(rootId);

		// Packing, from the statically imported Helpers, combines both named files into the
		// returned bytes.
		var result = Packing(new List<DocFileResult>
		{
			new()
			{
				ContentType = "application/xml", FileData = pages,
				FileName = "PAGES.xml"
			},
			new()
			{
				ContentType = "application/xml", FileData = pageData,
				FileName = "PAGEDATA.xml"
			},
		});
		return result;
	}

	public async Task<byte[]> ExportSqlZip(int rootId = 0, RDBMS dbKind = RDBMS.Auto)
	{
		// dbKind selects the SQL dialect of the generated script, while the selection queries
		// still use the dialect of the connected database.
		var pages = await ExportPagesSql(rootId, dbKind);
		var pageData = await ExportPageDataSql(rootId, dbKind);

		var result = Packing(new List<DocFileResult>
		{
			new()
			{
				ContentType = "text/plain", FileData = pages,
				FileName = "PAGES.sql"
			},
			new()
			{
				ContentType = "text/plain", FileData = pageData,
				FileName = "PAGEDATA.sql"
			},
		});

		return result;
	}

	/// <summary>
	/// Експорт таблиці PAGES в Xml
	/// </summary>
	/// <param name="rootId">0 - весь веб-сайт, 0 > від певного вузла </param>
	/// <returns>Текст</returns>
	private async Task<byte[]?> ExportPagesXml(int rootId = 0)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				using (var s = new MemoryStream())
				{
					// Without a rootId the whole table is exported ordered by ID; with one, only
					// that node and its descendants, walked downward as in GetAllNodes.
					var sql = "SELECT * FROM PAGES p";
					var param = new DynamicParameters();
					string query;
					if (rootId > 0)
					{	
						param.Add("rootId", rootId);
						if (_db.IsDbOracle)
							query = sql + @"
                                   START WITH P.ID = " + _db.Param("rootId") + @"
                                   CONNECT BY PRIOR P.ID = P.PARENT
                                   ORDER BY P.ID";
						else if (_db.DbKind == RDBMS.Pgsql)
							query = $@"WITH RECURSIVE base AS (
                                  {sql}
                               ),
                               cte AS (
                                    SELECT base.* FROM base WHERE base.ID = {_db.Param("rootId")}
                                    UNION ALL
                                    SELECT base.* FROM base JOIN cte ON base.PARENT = cte.ID
                               )
                               SELECT cte.* FROM cte
                               ORDER BY cte.ID;";
						else if (_db.DbKind == RDBMS.SQLServer)
							query = $@"WITH base AS (
                                  {sql}
                               ),
                               cte AS (
                                    SELECT base.* FROM base WHERE base.ID = {_db.Param("rootId")}
                                    UNION ALL
                                    SELECT base.* FROM base JOIN cte ON base.PARENT = cte.ID
                               )
                               SELECT cte.* FROM cte
                               ORDER BY cte.ID;";
						else
							throw new NotSupportedException($"Ієрархічна вибірка для СУБД {_db.DbKind} не реалізована");
					}
					else
					{
						query = sql + $" ORDER BY ID";
					}

					var dt = new System.Data.DataTable();
					// DataTable.Load takes column names and types from the reader, so the XML
					// mirrors the columns the database actually returned.
					dt.Load(await con.ExecuteReaderAsync(query, param));
					dt.TableName = "PAGES";
					// Column names are upper-cased so the XML uses the same names whichever
					// provider returned them, for example lower-case names from PostgreSQL.
					for (var i = 0; i < dt.Columns.Count; i++)
					{
						dt.Columns[i].ColumnName = dt.Columns[i].ColumnName.ToUpper();
					}

					// WriteSchema embeds the column schema in the XML so the data can be read back
					// with its types.
					dt.WriteXml(s, XmlWriteMode.WriteSchema);

					return s.ToArray();
				}
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при експрті таблиці PAGES в xml");
		}

		return null;
	}
	
	/// <summary>
	/// Експорт таблиці PAGEDATA в Xml
	/// </summary>
	/// <param name="rootId">0 - весь веб-сайт, 0 > від певного вузла </param>
	/// <returns>Текст</returns>
	private async Task<byte[]?> ExportPageDataXml(int rootId = 0)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				using (var s = new MemoryStream())
				{
					string? query = null;
					// Only pd.* is selected; PAGES is joined to limit and order the rows.
					var sql = "SELECT pd.* FROM PAGEDATA pd JOIN PAGES p ON p.ID = pd.PAGE";
					var param = new DynamicParameters();
					if (rootId > 0)
					{
						param.Add("rootId", rootId);
						// Oracle collects the descendant IDs in a CONNECT BY subquery and filters
						// with IN; the CTE forms walk PAGES and join the recursive set back to p.
						if (_db.IsDbOracle)
							query = sql + @"
                                   WHERE P.ID IN (SELECT ID FROM PAGES
                                   START WITH ID = " + _db.Param("rootId") + @"
                                   CONNECT BY PRIOR ID = PARENT)
                                   ORDER BY P.ID";
						else if (_db.DbKind == RDBMS.Pgsql)
							query = $@"WITH RECURSIVE cte AS (
                                    SELECT ID, PARENT FROM PAGES WHERE ID = {_db.Param("rootId")}
                                    UNION ALL
                                    SELECT pg.ID, pg.PARENT FROM PAGES pg JOIN cte ON pg.PARENT = cte.ID
                               )
                               {sql}
                               JOIN cte ON cte.ID = p.ID
                               ORDER BY p.ID;";
						else if (_db.DbKind == RDBMS.SQLServer)
							query = $@"WITH cte AS (
                                    SELECT ID, PARENT FROM PAGES WHERE ID = {_db.Param("rootId")}
                                    UNION ALL
                                    SELECT pg.ID, pg.PARENT FROM PAGES pg JOIN cte ON pg.PARENT = cte.ID
                               )
                               {sql}
                               JOIN cte ON cte.ID = p.ID
                               ORDER BY p.ID;";
						else
							throw new NotSupportedException($"Ієрархічна вибірка для СУБД {_db.DbKind} не реалізована");
					}
					else
					{
						// The whole-site export orders by page; query is null before +=, which
						// leaves just the text of sql.
						query += sql + $" ORDER BY pd.PAGE";
					}

					var dt = new System.Data.DataTable();
					dt.Load(await con.ExecuteReaderAsync(query, param));
					dt.TableName = "PAGEDATA";
					for (var i = 0; i < dt.Columns.Count; i++)
					{
						dt.Columns[i].ColumnName = dt.Columns[i].ColumnName.ToUpper();
					}

					dt.WriteXml(s, XmlWriteMode.WriteSchema);

					return s.ToArray();
				}
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при експрті таблиці PAGEDATA в xml");
		}

		return null;
	}

	/// <summary>
	/// Експорт таблиці PAGES в Sql
	/// </summary>
	/// <param name="rootId">0 - весь веб-сайт, 0 > від певного вузла </param>
	/// <returns>Текст</returns>
	private async Task<byte[]?> ExportPagesSql(int rootId = 0, RDBMS dbKind = RDBMS.Auto)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				string? query = null;
				string? sql = "SELECT * FROM PAGES p";
				var param = new DynamicParameters();
				if (rootId > 0)
				{	
					param.Add("rootId", rootId);
					// Same branch selection as ExportPagesXml, chosen by the connected database
					// rather than by dbKind.
					if (_db.IsDbOracle)
						query = sql + @"
                                   START WITH P.ID = " + _db.Param("rootId") + @"
                                   CONNECT BY PRIOR P.ID = P.PARENT
                                   ORDER BY P.ID";
					else if (_db.DbKind == RDBMS.Pgsql)
						query = $@"WITH RECURSIVE base AS (
                                  {sql}
                               ),
                               cte AS (
                                    SELECT base.* FROM base WHERE base.ID = {_db.Param("rootId")}
                                    UNION ALL
                                    SELECT base.* FROM base JOIN cte ON base.PARENT = cte.ID
                               )
                               SELECT cte.* FROM cte
                               ORDER BY cte.ID;";
					else if (_db.DbKind == RDBMS.SQLServer)
						query = $@"WITH base AS (
                                  {sql}
                               ),
                               cte AS (
                                    SELECT base.* FROM base WHERE base.ID = {_db.Param("rootId")}
                                    UNION ALL
                                    SELECT base.* FROM base JOIN cte ON base.PARENT = cte.ID
                               )
                               SELECT cte.* FROM cte
                               ORDER BY cte.ID;";
					else
						throw new NotSupportedException($"Ієрархічна вибірка для СУБД {_db.DbKind} не реалізована");
				}
				else
				{
					query = sql + $" ORDER BY ID";
				}

				// Rows map to PagesModel by column name and go into a list so the synthetic root
				// can be prepended and Parent rewritten in place.
				List<PagesModel>? pages = (await con.QueryAsync<PagesModel>(query, param)).AsList();

				var result = new StringBuilder();
				
				// Auto resolves to the connected database's kind before the SQL Server check.
				if (dbKind == RDBMS.Auto)
					dbKind = _db.DbKind;
				if (dbKind == RDBMS.SQLServer)
				{
				    // IDENTITY_INSERT is turned on so that the explicit Id values can be inserted
				    // on SQL Server. It is keyed on the target dbKind, as the PAGEDATA script is.
				    result.AppendLine("SET IDENTITY_INSERT Pages ON;");
				}
				
				// For a branch export a synthetic root row (Id 0, Parent -1, Tp 1) is placed
				// first. The real branch root, recognised by its Id, is then
				// re-parented to 0, so the script forms a complete tree on its own.
				if (rootId != 0)
					pages = pages.Prepend(new PagesModel()
					{
						Id = 0,
						Parent = -1,
						Tp = 1
					}).ToList();
				for (var i = 0; i < pages.Count; i++)
				{
					var pagesModel = pages[i];
					// The branch root is recognised by its Id, whatever its position in the list.
					if (rootId != 0 && pagesModel.Id == rootId)
					{
						pagesModel.Parent = 0;
					}
					// Each row becomes one literal INSERT with numbers inlined; a null Previous is
					// written as null and the two flags as 1 or 0. Example: Id 12, Parent 5, no
					// Previous, Tp 1, enabled and shown gives values (12,5,null,1,0,1).
					result.AppendLine(
						$@"Insert into PAGES (Id,Parent,Previous,Tp,Disabled,ShowInMenu) values ({pagesModel.Id},{pagesModel.Parent},{(pagesModel.Previous == null ? "null" : (object)pagesModel.Previous.Value)},{pagesModel.Tp},{(pagesModel.Disabled ? 1 : 0)},{(pagesModel.ShowInMenu ? 1 : 0)});");
				}
				
				// Turned off again after the inserts so the session goes back to generated ids.
				if (dbKind == RDBMS.SQLServer)
				{
				    result.AppendLine("SET IDENTITY_INSERT Pages OFF;");
				}

				// The script is returned as UTF-8 bytes; on any failure null is returned after
				// logging.
				return System.Text.Encoding.UTF8.GetBytes(result.ToString());
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при експрті таблиці PAGE в sql");
		}

		return null;
	}

	/// <summary>
	/// Експорт таблиці PAGEDATA в Sql
	/// </summary>
	/// <param name="rootId">0 - весь веб-сайт, 0 > від певного вузла </param>
	/// <returns>Текст</returns>
	private async Task<byte[]?> ExportPageDataSql(int rootId = 0, RDBMS dbKind = RDBMS.Auto)
	{
		try
		{
			using (var con = await _db.ConnectAsync(_connectionName))
			{
				string? query = null;
				// Only PAGEDATA columns are selected. For a branch the hierarchy is walked over
				// PAGES alone and the content rows are joined to it.
				var sql = "SELECT pd.* FROM PAGEDATA pd JOIN PAGES p ON p.ID = pd.PAGE";
				var param = new DynamicParameters();
				if (rootId > 0)
				{	
					param.Add("rootId", rootId);
					if (_db.IsDbOracle)
						query = sql + @"
                                   WHERE P.ID IN (SELECT ID FROM PAGES
                                   START WITH ID = " + _db.Param("rootId") + @"
                                   CONNECT BY PRIOR ID = PARENT)
                                   ORDER BY P.ID";
					else if (_db.DbKind == RDBMS.Pgsql)
						query = $@"WITH RECURSIVE cte AS (
                                    SELECT ID, PARENT FROM PAGES WHERE ID = {_db.Param("rootId")}
                                    UNION ALL
                                    SELECT pg.ID, pg.PARENT FROM PAGES pg JOIN cte ON pg.PARENT = cte.ID
                               )
                               {sql}
                               JOIN cte ON cte.ID = p.ID
                               ORDER BY p.ID;";
					else if (_db.DbKind == RDBMS.SQLServer)
						query = $@"WITH cte AS (
                                    SELECT ID, PARENT FROM PAGES WHERE ID = {_db.Param("rootId")}
                                    UNION ALL
                                    SELECT pg.ID, pg.PARENT FROM PAGES pg JOIN cte ON pg.PARENT = cte.ID
                               )
                               {sql}
                               JOIN cte ON cte.ID = p.ID
                               ORDER BY p.ID;";
					else
						throw new NotSupportedException($"Ієрархічна вибірка для СУБД {_db.DbKind} не реалізована");
				}
				else
				{
					query += sql + $" ORDER BY pd.PAGE";
				}

				// Rows map to PageDataModel by column name.
				var pageDataList = await con.QueryAsync<PageDataModel>(query, param);
				
				var result = new StringBuilder();
				
				// For a branch export a placeholder content row for page 0 in LANG 1 with URL main
				// is put first, matching the synthetic PAGES root with Id 0.
				if (rootId != 0)
					pageDataList = pageDataList.Prepend(new PageDataModel()
					{
						Page = 0,
						Lang = 1,
						Title = "Головна сторінка",
						Url = "main"
					});
				
				// Auto means the script targets the same kind of database as the connection.
				if (dbKind == RDBMS.Auto)
				{
					dbKind = _db.DbKind;
				}

				// переведення в Oracle
				if (dbKind == RDBMS.Oracle || dbKind == RDBMS.OracleManaged)
				{
					// Each row is written as one INSERT; Content becomes a concatenation of
					// TO_CLOB literals, or null when empty, and both dates go through TO_DATE with
					// a matching format.
					foreach (var pageData in pageDataList)
					{
						var AllClobs = new StringBuilder();
						if (!string.IsNullOrEmpty(pageData.Content))
						{
							// Content longer than 200 characters is cut into 200-character pieces,
							// each wrapped by ToOracleClob and joined with ||. Example: 450
							// characters give clobCount = ceil(450 / 200) = 3, with pieces 0–199,
							// 200–399 and 400–449.
							var clobLength = 200;
							if (pageData.Content.Length > clobLength)
							{
								var clobCount = (int)Math.Ceiling((decimal)pageData.Content.Length / (decimal)clobLength);
								for (var i = 0; i < clobCount; i++)
								{
									string clob;
									if (i == clobCount - 1)
									{
										// The last piece takes the remainder, which may be shorter
										// than 200, through Substring with only a start index.
										clob = pageData.Content.Substring(i * clobLength);
									}
									else
									{
										clob = pageData.Content.Substring(i * clobLength, clobLength);
									}

									if (i == 0)
									{
										// Inside q'[...]' a single quote needs no doubling; only a
										// ]' sequence is split between two literals.
										AllClobs.Append(ToOracleClob(clob));
									}
									else
									{
										AllClobs.Append($@"
 || {ToOracleClob(clob)}");
									}
								}
							}
							else
							{
								AllClobs.Append(ToOracleClob(pageData.Content));
							}
						}

						// Name, Descriptions and Keywords become null when empty; Title and Url
						// are always quoted, so a null Title is written as ''. Single quotes are
						// doubled in these plain literals, and AllClobs is inlined unquoted
						// because it already holds TO_CLOB expressions.
						result.AppendLine(
							$@"Insert into PAGEDATA (Page,Lang,Name,Title,Descriptions,Keywords,Url,Content,Disabled,DateCreate,DateMode,UserIdMode,UserIdCreate) values ({pageData.Page},{pageData.Lang},{(!string.IsNullOrEmpty(pageData.Name) ? "'" + pageData.Name.Replace("'", "''") + "'" : "null")},'{pageData.Title?.Replace("'", "''")}',{(!string.IsNullOrEmpty(pageData.Descriptions) ? "'" + pageData.Descriptions.Replace("'", "''") + "'" : "null")},{(!string.IsNullOrEmpty(pageData.Keywords) ? "'" + pageData.Keywords.Replace("'", "''") + "'" : "null")},'{pageData.Url?.Replace("'", "''")}', {(!string.IsNullOrEmpty(AllClobs.ToString()) ? (object)AllClobs : "null")},{(pageData.Disabled ? "1" : "0")},TO_DATE('{pageData.DateCreate:yyyy-MM-dd HH:mm:ss}', 'YYYY-MM-DD HH24:MI:SS'),TO_DATE('{pageData.DateMode:yyyy-MM-dd HH:mm:ss}', 'YYYY-MM-DD HH24:MI:SS'),{pageData.UserIdMode},{pageData.UserIdCreate});");
					}
				}
				// переведення в Pg
				else if (dbKind == RDBMS.Pgsql)
				{
					// PostgreSQL gets Content as one quoted literal with doubled quotes, and both
					// dates as plain 'yyyy-MM-dd HH:mm:ss' strings.
					foreach (var pageData in pageDataList)
					{
						result.AppendLine(
							$@"Insert into PAGEDATA (Page,Lang,Name,Title,Descriptions,Keywords,Url,Content,Disabled,DateCreate,DateMode,UserIdMode,UserIdCreate) values ({pageData.Page},{pageData.Lang},{(!string.IsNullOrEmpty(pageData.Name) ? "'" + pageData.Name.Replace("'", "''") + "'" : "null")},'{pageData.Title?.Replace("'", "''")}',{(!string.IsNullOrEmpty(pageData.Descriptions) ? "'" + pageData.Descriptions.Replace("'", "''") + "'" : "null")},{(!string.IsNullOrEmpty(pageData.Keywords) ? "'" + pageData.Keywords.Replace("'", "''") + "'" : "null")},'{pageData.Url?.Replace("'", "''")}', {(string.IsNullOrEmpty(pageData.Content) ? "null" : "'" + pageData.Content.Replace("'", "''") + "'")},{(pageData.Disabled ? "1" : "0")},'{pageData.DateCreate:yyyy-MM-dd HH:mm:ss}','{pageData.DateMode:yyyy-MM-dd HH:mm:ss}',{pageData.UserIdMode},{pageData.UserIdCreate});");
					}
				}
				// переведення в Sql Server
				else if (dbKind == RDBMS.SQLServer)
				{
					// The SQL Server output has the same form as the PostgreSQL one apart from the
					// N prefix on text literals.
					foreach (var pageData in pageDataList)
					{
						// The N prefix writes every text column as a Unicode literal on SQL Server.
						result.AppendLine(
							$@"Insert into PAGEDATA (Page,Lang,Name,Title,Descriptions,Keywords,Url,Content,Disabled,DateCreate,DateMode,UserIdMode,UserIdCreate) values ({pageData.Page},{pageData.Lang},{(!string.IsNullOrEmpty(pageData.Name) ? "N'" + pageData.Name.Replace("'", "''") + "'" : "null")},N'{pageData.Title?.Replace("'", "''")}',{(!string.IsNullOrEmpty(pageData.Descriptions) ? "N'" + pageData.Descriptions.Replace("'", "''") + "'" : "null")},{(!string.IsNullOrEmpty(pageData.Keywords) ? "N'" + pageData.Keywords.Replace("'", "''") + "'" : "null")},N'{pageData.Url?.Replace("'", "''")}', {(string.IsNullOrEmpty(pageData.Content) ? "null" : "N'" + pageData.Content.Replace("'", "''") + "'")},{(pageData.Disabled ? "1" : "0")},'{pageData.DateCreate:yyyy-MM-dd HH:mm:ss}','{pageData.DateMode:yyyy-MM-dd HH:mm:ss}',{pageData.UserIdMode},{pageData.UserIdCreate});");
					}
				}

				// A dbKind outside the three handled branches produces an empty script, returned
				// as zero bytes rather than null.
				return System.Text.Encoding.UTF8.GetBytes(result.ToString());
			}
		}
		catch (Exception e)
		{
			_logger.LogError(e, "Помилка при експрті таблиці PAGEDATA в sql");
		}

		return null;
	}
}
