/*
 * Loads descriptions of lookup dictionaries from dictionaries.config when the store is
 * constructed. It uses them to read and change rows of the described tables through connections
 * picked from the injected IDb instances. Every read overload of GetSprAsync ends in the
 * list-of-filters version, which builds a main SELECT plus a matching COUNT query and hands
 * paging, filter and sort clauses to the GS helpers per database kind. Two concurrent dictionaries
 * keep column schemas by table name and unfiltered rows by dictionary id for the instance's
 * lifetime. The favourite-row methods write PREFROWS entries that the read query joins.
 */
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using ComponentsCommon.Resources;
using Dapper;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace ComponentsCommon.Services.RefBook;

/// <summary>
/// Apart from the two caches, every method works on locals and opens and disposes its own
/// connection per call, and the description list is only read after construction.
/// </summary>
public class RefBookStore : IRefBookStore
{

    private readonly ILogger<RefBookStore> _logger;
    /// <summary>
    /// GetDb chooses among these: an empty connection name selects the last one, and any other name
    /// selects the first whose ContainsName accepts it.
    /// </summary>
    private readonly IEnumerable<IDb> _dbs;
    /// <summary>
    /// Filled once in the constructor and afterwards only read. Lookups by id or table name scan it
    /// in order, so with duplicate ids or table names the first entry wins. It is empty, or holds
    /// only the entries parsed before the failure, when loading throws.
    /// </summary>
    private readonly List<ZvitSprDesc> _descList;
    /// <summary>
    /// Keyed by the upper-cased table name from the config; each value maps upper-cased column
    /// names to the CLR types the provider reports. Entries are never removed, so a table altered
    /// while the process runs keeps its old schema here.
    /// </summary>
    private readonly ConcurrentDictionary<string, Dictionary<string, Type>> _schemaList;
    /// <summary>
    /// Keyed by dictionary id and filled only by GetSprAsync(int, bool) when caching is requested
    /// and the result is non-empty. Entries are never removed, and callers receive the cached list
    /// instance itself.
    /// </summary>
    private readonly ConcurrentDictionary<int, IList<IDictionary<string, object>>> _cacheList;
    /// <summary>
    /// Set from the root attribute connection during loading. Write methods and GetSprValueAsync
    /// fall back to it when a dictionary names no connection of its own, and reads use it after
    /// _readonlyConnectionName.
    /// </summary>
    private string _connectionName;
    /// <summary>
    /// Set from the root attribute readonly_connection. Only GetSprTableSchemaAsync and the main
    /// GetSprAsync prefer it over _connectionName, so writes never go through it.
    /// </summary>
    private string _readonlyConnectionName;

    public RefBookStore(ILogger<RefBookStore> logger, IEnumerable<IDb> dbs)
    {
        _logger = logger;
        _dbs = dbs;
        // Runs after _logger is assigned because its catch block logs. Besides returning the list,
        // it sets _connectionName and _readonlyConnectionName, so both are fixed before any public
        // method can run.
        _descList = LoadSprList();
        _schemaList = new ConcurrentDictionary<string, Dictionary<string, Type>>();
        _cacheList = new ConcurrentDictionary<int, IList<IDictionary<string, object>>>();
    }

    /// <summary>
    /// Enumerable.First throws InvalidOperationException when no provider accepts the name, and
    /// Last throws when _dbs is empty. Callers with a try block log that, while
    /// GetSprTableSchemaAsync passes it on to its caller.
    /// </summary>
    private IDb GetDb(string name)
    {
        return string.IsNullOrEmpty(name) ? _dbs.Last() : _dbs.First(d => d.ContainsName(name));
    }

    /// <summary>
    /// Parses dictionaries.config into one ZvitSprDesc per dict element, each with its ZvitSprField
    /// list and optional reference or source settings. The attributes id, name, table and key_field
    /// on dict, and name on each field, are required: a missing one throws NullReferenceException
    /// and a non-numeric id throws FormatException. Any exception ends parsing and is logged, and
    /// the list built so far is returned.
    /// </summary>
    private List<ZvitSprDesc> LoadSprList()
    {
        List<ZvitSprDesc> retList = [];
        try
        {
            XmlDocument doc = new();
            // A relative path, so the file is looked up in the process's current working
            // directory.
            doc.Load("dictionaries.config");
            // Both root attributes are optional; when one is absent its field stays null and the
            // ?? chains in the callers skip it.
            if (doc.DocumentElement?.Attributes["connection"] != null)
            {
                _connectionName = doc.DocumentElement.Attributes["connection"].Value;
            }
            if (doc.DocumentElement?.Attributes["readonly_connection"] != null)
            {
                _readonlyConnectionName = doc.DocumentElement.Attributes["readonly_connection"].Value;
            }
            // The // axis selects dict elements at any depth, in document order, which also
            // becomes the order of the list.
            XmlNodeList nodes = doc.SelectNodes("//dict");
            foreach (XmlNode node in nodes)
            {
                // The table name is upper-cased here, so _schemaList keys are upper-case and
                // GetZvitSprDescByName matches whatever case the caller uses. The field list
                // starts empty and is filled below.
                ZvitSprDesc sprDesc = new(int.Parse(node.Attributes["id"].Value), node.Attributes["name"].Value,
                                          node.Attributes["table"].Value.ToUpper(), [], node.Attributes["key_field"].Value);
                if (node.Attributes["parentid"] != null)
                {
                    // A parentid that is not an integer is ignored and leaves IdParentDictionary
                    // untouched.
                    if (int.TryParse(node.Attributes["parentid"].Value, out int IdDictPar)) sprDesc.IdParentDictionary = IdDictPar;
                }
                if (node.Attributes["connection"] != null)
                {
                    sprDesc.ConnectionNameDictionary = node.Attributes["connection"].Value;
                }
                if (node.Attributes["field_data_begin"] != null)
                {
                    sprDesc.FieldDataBegin = node.Attributes["field_data_begin"].Value;
                }
                if (node.Attributes["field_data_end"] != null)
                {
                    sprDesc.FieldDataEnd = node.Attributes["field_data_end"].Value;
                }
                if (node.Attributes["field_filter"] != null)
                {
                    sprDesc.FieldFilter = node.Attributes["field_filter"].Value;
                }
                if (node.Attributes["field_user"] != null)
                {
                    // Upper-cased because GetSprAsync looks for these names in the upper-cased
                    // SELECT text, and InsertRowAsync compares them with the upper-cased field
                    // names.
                    sprDesc.FieldUser = node.Attributes["field_user"].Value?.ToUpper();
                }
                if (node.Attributes["field_org"] != null)
                {
                    sprDesc.FieldOrg = node.Attributes["field_org"].Value?.ToUpper();
                }
                if (node.Attributes["field_parent"] != null)
                {
                    sprDesc.Field_Parent = node.Attributes["field_parent"].Value;
                }
                if (node.Attributes["field_child"] != null)
                {
                    sprDesc.Field_Child = node.Attributes["field_child"].Value;
                }
                if (node.Attributes["levelcount"] != null)
                {
                    if (int.TryParse(node.Attributes["levelcount"].Value, out int lc)) sprDesc.LevelCount = lc;
                }
                if (node.Attributes["library"] != null)
                {
                    sprDesc.NameLibrary = node.Attributes["library"].Value;
                }
                if (node.Attributes["class"] != null)
                {
                    sprDesc.NameClass = node.Attributes["class"].Value;
                }
                if (node.Attributes["url"] != null)
                {
                    sprDesc.CustomUrl = node.Attributes["url"].Value;
                }
                if (node.Attributes["view"] != null)
                {
                    sprDesc.CustomView = node.Attributes["view"].Value;
                }
                if (node.Attributes["subtitle"] != null)
                {
                    sprDesc.SubtitleForSelect = node.Attributes["subtitle"].Value;
                }
                if (node.Attributes["group"] != null)
                {
                    sprDesc.Group = node.Attributes["group"].Value;
                }
                if (node.Attributes["groupName"] != null)
                {
                    sprDesc.GroupName = node.Attributes["groupName"].Value;
                }
                if (node.Attributes["distinct"] != null)
                {
                    // Flags like this one are true only for the exact text 1; values such as true
                    // or yes give false.
                    sprDesc.Distinct = node.Attributes["distinct"].Value == "1";
                }
                if (node.Attributes["readonly"] != null)
                {
                    sprDesc.ReadOnly = node.Attributes["readonly"].Value == "1";
                }
                if (node.Attributes["notadd"] != null)
                {
                    sprDesc.NoAdd = node.Attributes["notadd"].Value == "1";
                }
                if (node.Attributes["notdel"] != null)
                {
                    sprDesc.NoDelete = node.Attributes["notdel"].Value == "1";
                }
                if (node.Attributes["confirmDelMsg"] != null)
                {
                    sprDesc.ConfirmDeleteMsg = node.Attributes["confirmDelMsg"].Value;
                }
                if (node.Attributes["confirmDelBtn"] != null)
                {
                    sprDesc.ConfirmDeleteBtn = node.Attributes["confirmDelBtn"].Value;
                }
                if (node.Attributes["clientPaging"] != null)
                {
                    sprDesc.ClientPaging = node.Attributes["clientPaging"].Value == "1";
                }
                if (node.Attributes["hbmixtype"] != null)
                {
                    // A value that does not parse leaves hbMixType at 0. Callers treat that like
                    // 0: no HBMIX table, no IDSPR condition, and on ORA the extra ttv wrapping.
                    long.TryParse(node.Attributes["hbmixtype"].Value, out long hbMixType);
                    sprDesc.HBMixType = hbMixType;
                }
                if (node.Attributes["preferRows"] != null)
                {
                    // An empty preferRows value is ignored, so PreferRowsColName is not assigned
                    // from it.
                    string preferRowsColName = node.Attributes["preferRows"].Value;
                    if (!string.IsNullOrEmpty(preferRowsColName))
                    {
                        sprDesc.PreferRowsColName = preferRowsColName;
                    }
                }
                if (node.Attributes["ctx_code_name"] != null)
                {
                    sprDesc.CtxCodeName = node.Attributes["ctx_code_name"].Value;
                }
                if (node.Attributes["allowAnonymous"] != null)
                {
                    sprDesc.AllowAnonymous = node.Attributes["allowAnonymous"].Value == "1";
                }
                if (node.Attributes["userRoles"] != null)
                {
                    // Roles are split on commas with surrounding spaces trimmed, so a, b gives the
                    // two entries a and b. A non-null list makes GetSprValueAsync refuse the
                    // dictionary.
                    sprDesc.UserRoles = node.Attributes["userRoles"].Value?.Split(",", StringSplitOptions.TrimEntries);
                }
                if (node.Attributes["userWriteRoles"] != null)
                {
                    sprDesc.UserWriteRoles = node.Attributes["userWriteRoles"].Value?.Split(",", StringSplitOptions.TrimEntries);
                }
                // The entry is added before its fields are parsed, so an exception in the field
                // loop leaves it in the list with a partial FieldList.
                retList.Add(sprDesc);
                // Fields are taken from the children of the first child node of dict. With
                // XmlDocument's default whitespace handling, that is the first element or comment
                // inside it. A dict with no children gives null here and no fields.
                XmlNodeList nodeList = node.ChildNodes.Item(0)?.ChildNodes;
                if (nodeList != null)
                {
                    foreach (XmlNode filed in nodeList)
                    {
                        // Comments and text between field elements are skipped; only elements
                        // become fields.
                        if (filed.NodeType != XmlNodeType.Element) continue;
                        // The field name is upper-cased, which GSGetFilter relies on when it
                        // indexes the column map with an upper-cased column. Caption, dont_req and
                        // visible_in_grid pass through as null when absent.
                        ZvitSprField sprField = new(filed.Attributes["name"].Value.ToUpper(),
                            filed.Attributes["caption"]?.Value, filed.Attributes["dont_req"]?.Value,
                            filed.Attributes["visible_in_grid"]?.Value);
                        if (filed.Attributes["readonly"] != null)
                        {
                            sprField.ReadOnly = filed.Attributes["readonly"].Value == "1";
                        }
                        if (filed.Attributes["regexp"] != null)
                        {
                            sprField.RegExp = filed.Attributes["regexp"].Value;
                        }
                        if (filed.Attributes["regexpmsg"] != null)
                        {
                            sprField.RegExpMsg = filed.Attributes["regexpmsg"].Value;
                        }
                        if (filed.Attributes["maxlength"] != null)
                        {
                            sprField.MaxLength = filed.Attributes["maxlength"].Value;
                        }
                        if (filed.Attributes["validated"] != null)
                        {
                            // validated, only_from_source_dict, unique and dropdownFilter follow
                            // one integer rule: any value above 0 is true, while 0, a negative
                            // number or a non-number gives false.
                            int.TryParse(filed.Attributes["validated"].Value, out int validated);
                            sprField.IsValidated = validated > 0;
                        }
                        if (filed.Attributes["visible_as_checkbox"] != null)
                        {
                            // visible_as_checkbox can only set DataType to Boolean; a dataType
                            // attribute that parses, read further down, replaces it.
                            int.TryParse(filed.Attributes["visible_as_checkbox"].Value, out int visibleAsCheckbox);
                            if (visibleAsCheckbox > 0)
                            {
                                sprField.DataType = DbType.Boolean;
                            }
                        }
                        if (filed.Attributes["only_from_source_dict"] != null)
                        {
                            int.TryParse(filed.Attributes["only_from_source_dict"].Value, out int only_from_source_dict);
                            sprField.OnlyFromSourceDictionary = only_from_source_dict > 0;
                        }
                        if (filed.Attributes["unique"] != null)
                        {
                            int.TryParse(filed.Attributes["unique"].Value, out int uniq);
                            sprField.IsUnique = uniq > 0;
                        }
                        // Grouping needs both attributes; either one alone is ignored.
                        if (filed.Attributes["group"] != null && filed.Attributes["groupName"] != null)
                        {
                            sprField.Group = filed.Attributes["group"].Value;
                            sprField.GroupName = filed.Attributes["groupName"].Value;
                        }
                        // Parsed with the invariant culture and NumberStyles.Any, so 1,000.5 gives
                        // 1000.5 and -3 gives -3. An absent or unparsable value leaves MinValue
                        // untouched, and MaxValue below follows the same rule.
                        if (decimal.TryParse(filed.Attributes["minValue"]?.Value, NumberStyles.Any,
                            CultureInfo.InvariantCulture, out decimal minVal))
                        {
                            sprField.MinValue = minVal;
                        }
                        if (decimal.TryParse(filed.Attributes["maxValue"]?.Value, NumberStyles.Any,
                            CultureInfo.InvariantCulture, out decimal maxVal))
                        {
                            sprField.MaxValue = maxVal;
                        }
                        // An absent defaultValue, like an absent inputMask below, sets the
                        // property to null instead of leaving it alone.
                        sprField.DefaultValue = filed.Attributes["defaultValue"]?.Value;
                        if (filed.Attributes["render"] != null)
                        {
                            sprField.Render = filed.Attributes["render"].Value == "1";
                        }
                        if (int.TryParse(filed.Attributes["displayPriority"]?.Value, out int displayPriority))
                        {
                            sprField.DisplayPriority = displayPriority;
                        }
                        // Names must match DbType members in case, and numeric text also parses. A
                        // successful parse overrides the Boolean set by visible_as_checkbox.
                        if (Enum.TryParse<DbType>(filed.Attributes["dataType"]?.Value, out DbType dataType))
                        {
                            sprField.DataType = dataType;
                        }
                        sprField.InputMask = filed.Attributes["inputMask"]?.Value;
                        // A parsed direction becomes part of the default ORDER BY that GetSprAsync
                        // builds when a caller passes no sort.
                        if (Enum.TryParse<ZSprSortDirection>(filed.Attributes["sortDirection"]?.Value, out ZSprSortDirection sortDirection))
                        {
                            sprField.SortDirection = sortDirection;
                        }
                        if (filed.Attributes["dropdownFilter"] != null)
                        {
                            int.TryParse(filed.Attributes["dropdownFilter"].Value, out int dropdownFilter);
                            sprField.DropdownFilter = dropdownFilter > 0;
                        }
                        // The field is listed before its child is read, so a failure while parsing
                        // the reference still leaves it in FieldList, without DictionaryRef.
                        sprDesc.FieldList.Add(sprField);
                        if (filed.HasChildNodes)
                        {
                            // Only the field's first child is inspected, and its name is
                            // upper-cased, so reference or Reference also match; any other name is
                            // ignored.
                            string fn = filed.ChildNodes.Item(0).Name.ToUpperInvariant();
                            switch (fn)
                            {
                                case "REFERENCE":
                                    // dict, code and name are required, and dict must be an
                                    // integer. virtual goes through Convert.ToBoolean, which
                                    // accepts only true or false in any case; a value like 1
                                    // throws FormatException and stops loading.
                                    sprField.DictionaryRef = new ZvitSprRef(int.Parse(filed.ChildNodes.Item(0).Attributes["dict"].Value),
                                                                            filed.ChildNodes.Item(0).Attributes["code"].Value,
                                                                            filed.ChildNodes.Item(0).Attributes["name"].Value,
                                                                            filed.ChildNodes.Item(0).Attributes["virtual"] != null ? Convert.ToBoolean(filed.ChildNodes.Item(0).Attributes["virtual"].Value) : false,
                                                                            filed.ChildNodes.Item(0).Attributes["source"] != null ? filed.ChildNodes.Item(0).Attributes["source"].Value : null);
                                    break;
                                case "SOURCESPR":
                                    // dict, value and grpspr are all required here and are kept as
                                    // text.
                                    sprField.DictionarySource = new ZvitSprSource(filed.ChildNodes.Item(0).Attributes["dict"].Value,
                                                                                  filed.ChildNodes.Item(0).Attributes["value"].Value,
                                                                                  filed.ChildNodes.Item(0).Attributes["grpspr"].Value);
                                    break;
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            // The exception is swallowed so the store can still be constructed; methods then see
            // only the entries parsed before the failure.
            _logger.LogError(ex, "Помилка при завантаженні конфігурації загальних довідників");
        }
        return retList;
    }

    /// <summary>
    /// Returns the list the store itself uses, not a copy, so changes made by a caller affect every
    /// later lookup.
    /// </summary>
    public List<ZvitSprDesc> GetZviSprDescList()
    {
        return _descList;
    }

    /// <summary>
    /// Linear scan that returns the first entry with the id, or null. Every caller in this class
    /// checks for null before use.
    /// </summary>
    public ZvitSprDesc GetZvitSprDescById(int sprId)
    {
        ZvitSprDesc? desc = null;
        foreach (ZvitSprDesc d in _descList)
        {
            if (d.IdDictionary == sprId)
            {
                desc = d;
                break;
            }
        }
        return desc;
    }

    /// <summary>
    /// Compares against the config's upper-cased table name ignoring case, so CITIES and cities
    /// match the same entry. A null name matches nothing and gives null.
    /// </summary>
    public ZvitSprDesc GetZvitSprDescByName(string name)
    {
        ZvitSprDesc? desc = null;
        foreach (ZvitSprDesc d in _descList)
        {
            if (d.TableNameDictionary.Equals(name, StringComparison.InvariantCultureIgnoreCase))
            {
                desc = d;
                break;
            }
        }
        return desc;
    }

    /// <summary>
    /// Returns a map from upper-cased column name to CLR type for the dictionary's table, or null
    /// when the table name is empty. The first call per table runs a query that returns no rows and
    /// reads only column metadata, and the result is then cached by table name. When two callers
    /// miss the cache together, both query and TryAdd keeps the first stored map.
    /// </summary>
    public async Task<IDictionary<string, Type>> GetSprTableSchemaAsync(ZvitSprDesc desc)
    {
        if (string.IsNullOrEmpty(desc.TableNameDictionary))
        {
            return null;
        }
        if (_schemaList.TryGetValue(desc.TableNameDictionary, out Dictionary<string, Type> value))
        {
            return value;
        }
        Dictionary<string, Type> ret = new();
        // The dictionary's own connection comes first, then the read-only one, then the main one.
        // Null everywhere means empty, which GetDb maps to the last provider.
        string connectionName = desc.ConnectionNameDictionary ?? _readonlyConnectionName ?? _connectionName;
        IDb db = GetDb(connectionName);
        using (IDbConnection con = await db.ConnectAsync(connectionName))
        {
            using IDataReader rdr = await con.ExecuteReaderAsync("select * from " + desc.TableNameDictionary
                + " where " + (db.IsDbOracle ? "rownum < 1 " : "1 = 2"));
            for (int i = 0; i < rdr.FieldCount; i++)
            {
                // Names are upper-cased so GetSprValueAsync can look them up with upper-cased
                // field names.
                ret.Add(rdr.GetName(i).ToUpper(), rdr.GetFieldType(i));
            }
        }
        _schemaList.TryAdd(desc.TableNameDictionary, ret);
        return ret;
    }

    /// <summary>
    /// Builds and runs one read of dictionary dicId. The SELECT lists every configured field, joins
    /// the tables of reference fields, restricts by user, organisation, date range, filters and
    /// HBMixType, then orders and pages per database kind. A COUNT query with the same restrictions
    /// on the bare table supplies the total when the rows carry no ROWSCOUNT. An unknown id or
    /// empty table name gives an empty list and a null count, and errors are logged, not thrown.
    /// </summary>
    public async Task<Tuple<IList<IDictionary<String, Object>>, int?>> GetSprAsync(int dicId, int? rowStart, int? rowEnd,
        List<ZSprSort> sort, List<ZSprFilterOperationList> filters, long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null,
        bool preferRows = false)
    {
        // Captured before sort is filled from field defaults, so later steps still know the caller
        // passed none. A new list is created in that case, so the caller's own list is never
        // appended to.
        bool defaultSort = sort == null;
        int? rowsCount = null;
        StringBuilder text = new();
        StringBuilder twhere = new();
        StringBuilder tcount = new();
        // Two parameter sets are needed because the main query also gets paging and PREFROWS
        // parameters that the COUNT text does not reference.
        DynamicParameters param = new();
        DynamicParameters countParam = new();
        List<IDictionary<String, Object>> ret = new();
        ZvitSprDesc sprMain = GetZvitSprDescById(dicId);
        if (sprMain != null && !string.IsNullOrEmpty(sprMain.TableNameDictionary))
        {
            try
            {
                string connectionName = sprMain.ConnectionNameDictionary ?? _readonlyConnectionName ?? _connectionName;
                IDb db = GetDb(connectionName);
                using (IDbConnection con = await db.ConnectAsync(connectionName))
                {
                    Dictionary<string, string> dicColName = [];
                    string tableName = sprMain.TableNameDictionary;
                    // FB, PG, ORA19 and MS query the table under the alias t. ORA uses the table
                    // name as qualifier because its FROM clause adds no alias.
                    string tableAlias = db.DbKind == RDBMS.FB || db.DbKind == RDBMS.PG || db.DbKind == RDBMS.ORA19 || db.DbKind == RDBMS.MS
                        ? "t" : tableName;
                    // The COUNT query always uses the bare table name, which is why its joins and
                    // conditions below are qualified with tableName rather than tableAlias.
                    tcount.Append("SELECT COUNT(*) FROM ");
                    tcount.Append(tableName);
                    tcount.Append(" ");
                    switch (db.DbKind)
                    {
                        case RDBMS.ORA:
                            // ORA nests the query so that rownum is assigned after ordering. The
                            // innermost SELECT is filtered and ordered, the tt level numbers its
                            // rows as rnum, and the outer level keeps the wanted rnum range.
                            // COUNT(*) OVER() is added at the tt level only when both bounds are
                            // given.
                            if (rowStart != null && rowEnd != null)
                            {
                                text.Append(@"SELECT * FROM (
SELECT rownum rnum, tt.*, COUNT(*) OVER() AS ROWSCOUNT FROM (
SELECT ");
                            }
                            else
                            {
                                text.Append(@"SELECT * FROM (
SELECT rownum rnum, tt.* FROM (
SELECT ");

                            }
                            // With HBMixType 0, one more level wraps the column list and is closed
                            // later as ttv, so WHERE and ORDER BY refer to the output columns
                            // through ttv.
                            if (sprMain.HBMixType == 0)
                            {
                                text.Append("ttv.* FROM (SELECT ");
                            }
                            break;
                        case RDBMS.FB:
                            text.Append("SELECT ");
                            // FB writes FIRST and SKIP right after SELECT, before DISTINCT and the
                            // column list.
                            GSAddFBStartSkip(param, rowStart, rowEnd, text);
                            break;
                        case RDBMS.PG:
                        case RDBMS.ORA19:
                        case RDBMS.MS:
                            text.Append("SELECT ");
                            break;
                    }
                    // DISTINCT comes after any FB paging words and before the first column.
                    if (sprMain.Distinct)
                    {
                        text.Append("DISTINCT ");
                    }
                    bool firstFld = true;
                    string joinStr = string.Empty;
                    string countJoinStr = string.Empty;
                    // Counts the join aliases C1, C2 and so on; it advances only for reference
                    // fields whose dictionary is found.
                    int dc = 1;
                    foreach (ZvitSprField field in sprMain.FieldList)
                    {
                        // Every field after the first is preceded by a separator.
                        if (firstFld) firstFld = false; else text.Append("\n,");
                        if (field.DictionaryRef != null)
                        {
                            ZvitSprDesc sprJoin = GetZvitSprDescById(field.DictionaryRef.Dict);
                            // A reference to a dictionary id missing from the config drops the
                            // field from the query, from the column map and so from filtering,
                            // sorting and the default order.
                            if (sprJoin == null) continue;
                            string tableJoinAlias = "C" + dc.ToString();
                            string sourceName = tableJoinAlias + ".";
                            dc++;
                            // A virtual reference selects only a column of the joined table,
                            // Source when set and otherwise Name, under the field's own name. For
                            // example, field CITY with Source TITLE on the third join gives
                            // C3.TITLE AS CITY. On kinds other than ORA the map keeps C3.TITLE,
                            // which contains a dot, so filters and sorts use it without another
                            // qualifier.
                            if (field.DictionaryRef.IsVirtual)
                            {
                                if (string.IsNullOrEmpty(field.DictionaryRef.Source))
                                {
                                    sourceName += field.DictionaryRef.Name.ToUpper();
                                }
                                else
                                {
                                    sourceName += field.DictionaryRef.Source.ToUpper();
                                }
                                text.Append(sourceName);
                                text.Append(" AS ");
                                text.Append(field.Name.ToUpper());
                                dicColName.Add(field.Name, db.DbKind == RDBMS.ORA ? field.Name : sourceName);
                            }
                            else
                            {
                                text.Append(tableAlias);
                                text.Append(".");
                                text.Append(field.Name.ToUpper());
                                text.Append("");
                                text.Append(",");
                                text.Append(tableJoinAlias);
                                text.Append(".");
                                text.Append(field.DictionaryRef.Name.ToUpper());
                                text.Append(" AS ");
                                text.Append(field.Name.ToUpper() + "NAME");
                                dicColName.Add(field.Name, field.Name);

                            }
                            // Every reference becomes a LEFT JOIN, so rows without a match keep
                            // null joined columns. A virtual reference joins on the main-table
                            // column named by Name, a stored one on the field's own column, and
                            // both match Code: LEFT JOIN CITIES C1 ON t.IDCITY=C1.CODE.
                            joinStr += 
                                "\nLEFT JOIN " + 
                                sprJoin.TableNameDictionary + 
                                " " + 
                                tableJoinAlias + 
                                " ON " + 
                                tableAlias + 
                                "." + 
                                (field.DictionaryRef.IsVirtual ? field.DictionaryRef.Name.ToUpper() : field.Name.ToUpper()) +
                                "=" + 
                                tableJoinAlias + 
                                "." + 
                                field.DictionaryRef.Code.ToUpper() +
                                "";
                            // Same join for the COUNT query, qualified with the table name because
                            // that query has no alias, so filters on joined columns also work
                            // there.
                            countJoinStr += "\nLEFT JOIN " + sprJoin.TableNameDictionary + " " + tableJoinAlias + " ON " + tableName + "." +
                                (field.DictionaryRef.IsVirtual ? field.DictionaryRef.Name.ToUpper() : field.Name.ToUpper()) + "=" + tableJoinAlias + "." + field.DictionaryRef.Code.ToUpper();
                        }
                        else
                        {
                            text.Append(tableAlias);
                            text.Append(".");
                            text.Append(field.Name.ToUpper());
                            text.Append("");
                            // Map keys are the upper-cased field names. Plain fields map to
                            // themselves and get the current qualifier prefixed when they are
                            // used.
                            dicColName.Add(field.Name, field.Name);
                        }
                        // Fields with a configured sortDirection form the default order, in field
                        // order, unless the caller gave a sort or asked for preferred rows.
                        if (defaultSort && field.SortDirection != null && !preferRows)
                        {
                            sort ??= [];
                            sort.Add(new ZSprSort() { Direction = field.SortDirection.Value, Column = field.Name });
                        }
                    }
                    // In preferred-rows mode on a dictionary that supports it, the order becomes
                    // most recently used first. The map entry PR.USEROWDATE contains a dot, so
                    // GSGetSort writes it without a qualifier.
                    if (defaultSort && sprMain.PreferRows && preferRows)
                    {
                        dicColName.Add("USEROWDATE", "PR.USEROWDATE");
                        sort = new List<ZSprSort>(1) { new ZSprSort() { Direction = ZSprSortDirection.Desc, Column = "USEROWDATE" } };
                    }
                    // MS needs an ORDER BY for OFFSET and FETCH, so without any sort the primary
                    // key is used. GSGetSort writes it only if the key is one of the mapped
                    // fields.
                    if (sort == null && db.DbKind == RDBMS.MS)
                        sort = [new ZSprSort() { Column = sprMain.PrimaryKeyField }];
                    // With both hierarchy fields set, each row gets a 1 or 0 column named
                    // Field_HasChilds. It tells whether some row of the same table has this row's
                    // Field_Child value in Field_Parent.
                    if (!string.IsNullOrEmpty(sprMain.Field_Child) && !string.IsNullOrEmpty(sprMain.Field_Parent))
                    {
                        text.Append("\n,");
                        text.Append($@"CASE
                                            WHEN EXISTS(SELECT 1 FROM {sprMain.TableNameDictionary} ch WHERE ch.{sprMain.Field_Parent} = {tableAlias}.{sprMain.Field_Child}) THEN 1
                                            ELSE 0
                                        END AS {sprMain.Field_HasChilds}");
                    }
                    // PREFERROW is 1 when the PREFROWS join found this user's mark for the row,
                    // and 0 otherwise.
                    if (sprMain.PreferRows)
                    {
                        text.Append("\n,");
                        text.Append(@"CASE
                                            WHEN PR.IDUSER > 0 THEN 1
                                            ELSE 0
                                        END AS PREFERROW");
                    }
                    // The window count is evaluated before LIMIT, OFFSET or FETCH apply, so every
                    // returned row carries the total of all matching rows. For example, it is 250
                    // even when a page holds 10 rows.
                    if ((db.DbKind == RDBMS.PG || db.DbKind == RDBMS.ORA19 || db.DbKind == RDBMS.MS)
                        && rowStart != null && rowEnd != null)
                    {
                        text.Append("\n,COUNT(*) OVER() AS ROWSCOUNT");
                    }
                    // On ORA the user and organisation columns are added to the select list when
                    // absent, so a WHERE on the ttv level can see them. Presence is a substring
                    // test on the upper-cased text, and a tableName.* already in the list also
                    // counts as present.
                    if (db.DbKind == RDBMS.ORA)
                    {
                        if (!string.IsNullOrEmpty(sprMain.FieldUser) && !text.ToString().ToUpper().Contains(sprMain.FieldUser) && !text.ToString().ToUpper().Contains(tableName + ".*"))
                        {
                            text.Append("\n,");
                            text.Append(tableName);
                            text.Append(".");
                            text.Append(sprMain.FieldUser);
                            text.Append("");
                        }
                        if (!string.IsNullOrEmpty(sprMain.FieldOrg) && !text.ToString().ToUpper().Contains(sprMain.FieldOrg) && !text.ToString().ToUpper().Contains(tableName + ".*"))
                        {
                            text.Append("\n,");
                            text.Append(tableName);
                            text.Append(".");
                            text.Append(sprMain.FieldOrg);
                            text.Append("");
                        }
                    }
                    text.Append("\nFROM ");
                    text.Append(tableName);
                    if (db.DbKind == RDBMS.FB || db.DbKind == RDBMS.PG || db.DbKind == RDBMS.ORA19 || db.DbKind == RDBMS.MS)
                        text.Append(" t ");
                    else
                        text.Append(" ");
                    text.Append(joinStr);
                    tcount.Append(countJoinStr);
                    if (sprMain.PreferRows)
                    {
                        // INNER JOIN in preferred-rows mode keeps only the rows the user marked;
                        // LEFT JOIN otherwise keeps every row. PreferRowsColName is matched to
                        // CODESPR or NUM depending on PreferRowsByPrimaryKey, the same choice the
                        // favourite-row methods make. A null idUser joins on user 0, and the COUNT
                        // query gets no PREFROWS join.
                        text.Append($"\n{(preferRows ? "INNER" : "LEFT")} JOIN PREFROWS PR ON ({tableAlias}.{sprMain.PreferRowsColName} = PR.{(sprMain.PreferRowsByPrimaryKey ? "CODESPR" : "NUM")} ");
                        text.Append($"AND PR.IDUSER = {db.Param("PRIDUSER")} ");
                        text.Append($"AND PR.IDSPR = {db.Param("PRIDSPR")} ");
                        text.Append(") ");
                        param.Add("PRIDUSER", idUser ?? 0);
                        param.Add("PRIDSPR", sprMain.IdDictionary);
                    }
                    // Qualifier for WHERE and ORDER BY: ttv on ORA with HBMixType 0, t on the
                    // other kinds, and the table name on ORA with HBMixType above 0.
                    string dName = tableName;
                    if (db.DbKind == RDBMS.ORA && sprMain.HBMixType == 0)
                    {
                        text.Append("\n)ttv");
                        dName = "ttv";
                    }
                    else if (db.DbKind == RDBMS.FB || db.DbKind == RDBMS.PG || db.DbKind == RDBMS.ORA19 || db.DbKind == RDBMS.MS)
                    {
                        dName = "t";
                    }

                    // 1=1 lets every optional condition below start with AND, whether or not an
                    // earlier one was written.
                    text.Append("\nWHERE 1=1");
                    tcount.Append("\nWHERE 1=1");
                    // Rows are restricted to the calling user; the parameter takes the column's
                    // name, and a null idUser becomes 0. The organisation condition below works
                    // the same way.
                    if (!string.IsNullOrEmpty(sprMain.FieldUser))
                    {
                        text.Append("\nAND " + dName + "." + sprMain.FieldUser + " = " + db.Param(sprMain.FieldUser));
                        tcount.Append("\nAND " + tableName + "." + sprMain.FieldUser + " = " + db.Param(sprMain.FieldUser));
                        param.Add(sprMain.FieldUser, idUser ?? 0);
                        countParam.Add(sprMain.FieldUser, idUser ?? 0);
                    }
                    if (!string.IsNullOrEmpty(sprMain.FieldOrg))
                    {
                        text.Append("\nAND " + dName + "." + sprMain.FieldOrg + " = " + db.Param(sprMain.FieldOrg));
                        tcount.Append("\nAND " + tableName + "." + sprMain.FieldOrg + " = " + db.Param(sprMain.FieldOrg));
                        param.Add(sprMain.FieldOrg, idOrg ?? 0);
                        countParam.Add(sprMain.FieldOrg, idOrg ?? 0);
                    }
                    // A validity start is applied only when both the column and dbegin are given.
                    // Rows pass when their start is on or before dbegin or is unset. The end
                    // condition below mirrors it with on or after dend.
                    if (!string.IsNullOrEmpty(sprMain.FieldDataBegin) && dbegin != null)
                    {
                        text.Append("\nAND (" + dName + "." + sprMain.FieldDataBegin + " <= " + db.Param(sprMain.FieldDataBegin) + " OR " + dName + "." + sprMain.FieldDataBegin + " IS NULL)");
                        tcount.Append("\nAND (" + tableName + "." + sprMain.FieldDataBegin + " <= " + db.Param(sprMain.FieldDataBegin) + " OR " + tableName + "." + sprMain.FieldDataBegin + " IS NULL)");
                        param.Add(sprMain.FieldDataBegin, dbegin.Value);
                        countParam.Add(sprMain.FieldDataBegin, dbegin.Value);
                    }
                    if (!string.IsNullOrEmpty(sprMain.FieldDataEnd) && dend != null)
                    {
                        text.Append("\nAND (" + dName + "." + sprMain.FieldDataEnd + " >= " + db.Param(sprMain.FieldDataEnd) + " OR " + dName + "." + sprMain.FieldDataEnd + " IS NULL)");
                        tcount.Append("\nAND (" + tableName + "." + sprMain.FieldDataEnd + " >= " + db.Param(sprMain.FieldDataEnd) + " OR " + tableName + "." + sprMain.FieldDataEnd + " IS NULL)");
                        param.Add(sprMain.FieldDataEnd, dend.Value);
                        countParam.Add(sprMain.FieldDataEnd, dend.Value);
                    }
                    //Добавляем фильтр...
                    if (filters != null)
                    {
                        int p = 1;
                        // Each non-empty filter list gets its own prefix, FLTR1_, FLTR2_, and so
                        // on. The count query is rebuilt with the same prefix on the bare table
                        // name, so parameter names match in both queries. p advances even when a list
                        // yields no SQL.
                        foreach (var filter in filters.Where(filter => filter?.Count > 0))
                        {
                            string pref = $"FLTR{p}_";
                            twhere.Length = 0;
                            GSGetFilter(db, param, dicColName, filter, dName + ".", twhere, pref);
                            if (twhere.Length > 0)
                            {
                                text.Append("\nAND " + twhere.ToString());
                                twhere.Length = 0;
                                GSGetFilter(db, countParam, dicColName, filter, tableName + ".", twhere, pref);
                                tcount.Append("\nAND " + twhere.ToString());
                            }
                            p++;
                        }
                    }
                    // HBMixType above 0 keeps only rows whose IDSPR equals it; the column is
                    // written without a qualifier.
                    if (sprMain.HBMixType > 0)
                    {
                        text.Append("\nAND IDSPR = " + db.Param("HBMixType"));
                        tcount.Append("\nAND IDSPR = " + db.Param("HBMixType"));
                        param.Add("HBMixType", sprMain.HBMixType);
                        countParam.Add("HBMixType", sprMain.HBMixType);
                    }
                    twhere.Length = 0;
                    // twhere is cleared and reused for the ORDER BY. When no sort column is mapped
                    // it stays empty, and no ORDER BY is written.
                    GSGetSort(param, dicColName, sort, dName + ".", twhere);
                    if (twhere.Length > 0)
                    {
                        text.Append("\nORDER BY ");
                        text.Append(twhere);
                    }
                    if (db.DbKind == RDBMS.ORA)
                    {
                        // Closes the tt and outer levels opened at the start. The rnum condition
                        // goes on the outermost level, where the numbering is already fixed.
                        text.Append(") tt ) t ");
                        if (rowStart != null || rowEnd != null)
                        {
                            text.Append("\nWHERE");
                            GSAddORAStartSkip(db, param, rowStart, rowEnd, text);
                        }
                    }
                    else if (db.DbKind == RDBMS.PG)
                    {
                        text.Append("\n");
                        GSAddPGStartSkip(param, rowStart, rowEnd, text);
                    }
                    else if (db.DbKind == RDBMS.ORA19)
                    {
                        text.Append("\n");
                        GSAddORA19StartSkip(param, rowStart, rowEnd, text);
                    }
                    else if (db.DbKind == RDBMS.MS)
                    {
                        text.Append("\n");
                        GSAddMSStartSkip(param, rowStart, rowEnd, text);
                    }
                    try
                    {
                        // Dapper's untyped rows implement IDictionary<string, object>, which lets
                        // OfType read them as name and value pairs.
                        IEnumerable<dynamic> result = await con.QueryAsync(text.ToString(), param);
                        // With no rows, rowsCount stays null and the COUNT query is not run, even
                        // when paging was requested.
                        if (result.Any() == true)
                        {
                            foreach (IDictionary<String, Object> rw in result.OfType<IDictionary<String, Object>>())
                            {
                                var row = new Dictionary<string, object>();
                                foreach (KeyValuePair<String, Object> item in rw)
                                {
                                    object val = item.Value;
                                    string name = item.Key.ToUpper();
                                    // ROWSCOUNT is taken from the first row that carries a
                                    // non-null value and is removed from every row.
                                    if (name == "ROWSCOUNT")
                                    {
                                        if (!rowsCount.HasValue && val != null)
                                        {
                                            rowsCount = Convert.ToInt32(val);
                                        }
                                    }
                                    else
                                    {
                                        row.Add(name, val);
                                    }
                                }
                                ret.Add(row);
                            }
                            // The COUNT query runs only for a paged request whose rows carried no
                            // ROWSCOUNT. Among the kinds handled here that is FB, since the others
                            // add the window count whenever both bounds are given.
                            if (rowStart != null && rowEnd != null && rowsCount == null)
                            {
                                // A null scalar is reported as 0.
                                int? val = await con.ExecuteScalarAsync<int?>(tcount.ToString(), countParam);
                                if (val == null)
                                    rowsCount = 0;
                                else
                                    rowsCount = val.Value;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Query failures are logged with the SQL text and its parameters as JSON,
                        // and the method then returns whatever ret holds.
                        _logger.LogError(ex, "Помилка отримання даних з довідника номер {IdDict}, код організації {IdOrg},\n текст запиту {CommandText},\n параметри {Params}", dicId, idOrg, text.ToString(), JsonConvert.SerializeObject(param));
                    }
                }
            }
            catch (Exception ex)
            {
                // Connection failures, including GetDb finding no provider, are logged here and
                // give an empty list with a null count.
                _logger.LogError(ex, "Помилка отримання даних з довідника номер {IdDict}, код організації {IdOrg}", dicId, idOrg);
            }
        }
        return Tuple.Create((IList<IDictionary<string, object>>)ret, rowsCount);
    }

    public Task<Tuple<IList<IDictionary<String, Object>>, int?>> GetSprAsync(int dicId, int? rowStart, int? rowEnd,
        List<ZSprSort> sort, ZSprFilterOperationList filter, long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null,
        bool preferRows = false)
    {
        // Wraps the single filter in a list. A null or empty filter is dropped by the non-empty
        // check in the main overload, so it means no filtering.
        return GetSprAsync(dicId, rowStart, rowEnd, sort, [filter], idUser, idOrg, dbegin, dend, preferRows);
    }

    public async Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, ZSprFilterOperationList filter, List<ZSprSort> sort = null, long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null)
    {
        // Unpaged read that discards the count, which stays null without bounds anyway.
        return (await GetSprAsync(dicId, null, null, sort, filter, idUser, idOrg, dbegin, dend)).Item1;
    }

    public Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, List<ZSprFilterItem> filterItems, List<ZSprSort> sort = null,
                                                                long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null)
    {
        // Builds a filter list holding one operation with the given items.
        return GetSprAsync(dicId, new ZSprFilterOperationList() { new ZSprFilterOperation() { Items = filterItems } }, sort, idUser, idOrg, dbegin, dend);
    }

    /// <summary>
    /// Reads the whole dictionary with no filter, sort, user, organisation or dates. The main query
    /// then restricts user and organisation columns to 0 when the dictionary has them. With cache
    /// set, a stored list is returned as is. Only non-empty results are stored, so an empty
    /// dictionary is queried on every call.
    /// </summary>
    public async Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, bool cache = false)
    {
        IList<IDictionary<string, object>> list;
        if (cache)
        {
            if (_cacheList.TryGetValue(dicId, out list))
            {
                return list;
            }
        }
        list = await GetSprAsync(dicId, new ZSprFilterOperationList(), null, null, null);
        if (cache && list.Count > 0)
        {
            // When two calls race, TryAdd keeps the first list, and the second caller still
            // returns its own.
            _cacheList.TryAdd(dicId, list);
        }
        return list;
    }

    /// <summary>
    /// Looks up one value by key in a dictionary found by table name. It refuses dictionaries
    /// scoped by organisation or user or restricted by roles. keyName and valueName must be
    /// configured fields and keyValue non-empty; any refusal logs a warning and returns null. The
    /// key text is converted to the key column's type from the cached schema before binding.
    /// </summary>
    public async Task<object> GetSprValueAsync(string tableName, string keyName, string keyValue, string valueName)
    {
        try
        {
            ZvitSprDesc sprMain = GetZvitSprDescByName(tableName);
            if (sprMain != null && string.IsNullOrEmpty(sprMain.FieldOrg) && string.IsNullOrEmpty(sprMain.FieldUser) && sprMain.UserRoles == null)
            {
                IDictionary<string, Type> schema = await GetSprTableSchemaAsync(sprMain);
                ZvitSprField keyField = sprMain.FieldList.Find(x => string.Equals(x.Name, keyName, StringComparison.InvariantCultureIgnoreCase));
                if (keyField != null && !string.IsNullOrEmpty(keyValue))
                {
                    ZvitSprField valueField = sprMain.FieldList.Find(x => string.Equals(x.Name, valueName, StringComparison.InvariantCultureIgnoreCase));
                    if (valueField != null)
                    {
                        // A key missing from the schema leaves colType null, and
                        // Type.GetTypeCode(null) gives TypeCode.Empty, so the key is bound as
                        // text. All integer types bind as Int64, so 42 on an Int32 column becomes
                        // 42L. Text that does not convert throws and is logged below.
                        schema.TryGetValue(keyField.Name.ToUpper(), out Type colType);
                        object key = Type.GetTypeCode(colType) switch
                        {
                            TypeCode.Boolean => Convert.ToBoolean(keyValue),
                            TypeCode.SByte or TypeCode.Byte or TypeCode.Int16 or TypeCode.UInt16 or TypeCode.Int32 or TypeCode.UInt32 => Convert.ToInt64(keyValue),
                            TypeCode.Int64 or TypeCode.UInt64 => Convert.ToInt64(keyValue),
                            TypeCode.Single or TypeCode.Double or TypeCode.Decimal => Convert.ToDecimal(keyValue),
                            TypeCode.DateTime => DateTime.Parse(keyValue),
                            _ => keyValue
                        };
                        // Unlike the schema lookup above, this query skips _readonlyConnectionName
                        // and uses the dictionary's connection or the main one.
                        string connectionName = sprMain.ConnectionNameDictionary ?? _connectionName;
                        IDb db = GetDb(connectionName);
                        using (IDbConnection con = await db.ConnectAsync(connectionName))
                        {
                            // The value column is aliased to its own name. The method returns the
                            // first column of the first row, or null when no row matches.
                            dynamic result = await con.QueryFirstOrDefaultAsync($@"SELECT {valueField.Name} AS {valueField.Name} 
                                           FROM {sprMain.TableNameDictionary} 
                                           WHERE {keyField.Name} = {db.Param("key")}", new { key = key });
                            return ((IDictionary<string, object>)result)?.Values.First();
                        }
                    }
                }
            }
            // Reached only when a precondition failed, since every lookup that runs the query
            // returns inside.
            _logger.LogWarning("Відміна отримання значення з довідника {TableName}, {KeyName}, {KeyValue}, {ValueName}", tableName, keyName, keyValue, valueName);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка отримання значення з довідника {TableName}, {KeyName}, {KeyValue}, {ValueName}", tableName, keyName, keyValue, valueName);
        }
        return null;
    }

    /// <summary>
    /// Inserts one row into the dictionary's table, or into HBMIX with IDSPR set when HBMixType is
    /// above 0. Every configured field except the primary key and virtual references is written
    /// from row, so row needs all those keys. User and organisation columns come from idUser and
    /// idOrg unless they are fields themselves. With a primary key configured, the generated value
    /// is read back into row, which is returned.
    /// </summary>
    public async Task<Result<IDictionary<string, object>>> InsertRowAsync(int dictId, IDictionary<string, object> row, long idUser, long idOrg)
    {
        ZvitSprDesc sprDesc = GetZvitSprDescById(dictId);
        if (sprDesc == null || sprDesc.FieldList.Count == 0 || row == null)
            return Result.Error(ValidationMessages.InvalidInputParameters);
        try
        {
            string connectionName = sprDesc.ConnectionNameDictionary ?? _connectionName;
            IDb db = GetDb(connectionName);
            using (IDbConnection con = await db.ConnectAsync(connectionName))
            {
                DynamicParameters sqlParams = new();
                string tableName;
                if (sprDesc.HBMixType > 0)
                {
                    tableName = "HBMIX";
                }
                else
                {
                    tableName = sprDesc.TableNameDictionary.ToUpper();
                }
                StringBuilder sql = new("INSERT INTO " + tableName + "(");
                StringBuilder sqlValues = new(" VALUES (");
                foreach (ZvitSprField field in sprDesc.FieldList)
                {
                    // The key is excluded by an exact, case-sensitive == against the upper-cased
                    // field name. Read-only fields are still written here, unlike in
                    // UpdateRowAsync.
                    if (field.Name != sprDesc.PrimaryKeyField && field.DictionaryRef?.IsVirtual != true)
                    {
                        sql.Append("");
                        sql.Append(field.Name);
                        sql.Append("");
                        sql.Append(",");
                        sqlValues.Append(db.Param("p_" + field.Name) + ",");
                        // Parameters are named p_ plus the field name. For a standard Dictionary,
                        // a missing key throws KeyNotFoundException, which ends as DefaultError.
                        sqlParams.Add("p_" + field.Name, row[field.Name]);
                    }
                }
                if (sprDesc.HBMixType > 0)
                {
                    sql.Append("IDSPR,");
                    sqlValues.Append(db.Param("HBMixType") + ",");
                    sqlParams.Add("HBMixType", sprDesc.HBMixType);
                }
                if (!string.IsNullOrEmpty(sprDesc.FieldUser) && !sprDesc.FieldList.Any(x => x.Name == sprDesc.FieldUser))
                {
                    sql.Append(sprDesc.FieldUser + ",");
                    sqlValues.Append(db.Param(sprDesc.FieldUser) + ",");
                    sqlParams.Add(sprDesc.FieldUser, idUser);
                }
                if (!string.IsNullOrEmpty(sprDesc.FieldOrg) && !sprDesc.FieldList.Any(x => x.Name == sprDesc.FieldOrg))
                {
                    sql.Append(sprDesc.FieldOrg + ",");
                    sqlValues.Append(db.Param(sprDesc.FieldOrg) + ",");
                    sqlParams.Add(sprDesc.FieldOrg, idOrg);
                }
                // Drops the trailing comma of both lists before closing them, giving the shape
                // INSERT INTO T(A,B) VALUES (pA,pB), with the parameter markers as db.Param
                // renders them.
                sql.Remove(sql.Length - 1, 1).Append(")");
                sqlValues.Remove(sqlValues.Length - 1, 1).Append(")");
                sql.Append(sqlValues.ToString());
                if (!string.IsNullOrEmpty(sprDesc.PrimaryKeyField))
                {
                    // db.Returning appends the provider's clause for returning the key, and the
                    // InputOutput Int64 parameter under the key's name receives the value.
                    sql.Append(db.Returning(sprDesc.PrimaryKeyField));
                    sqlParams.Add(sprDesc.PrimaryKeyField, null, DbType.Int64, ParameterDirection.InputOutput);
                }
                await con.ExecuteAsync(sql.ToString(), sqlParams);
                if (!string.IsNullOrEmpty(sprDesc.PrimaryKeyField))
                {
                    // A null value becomes 0 through Convert.ToInt64. The key is written back into
                    // the caller's own row dictionary.
                    object codeValue = sqlParams.Get<dynamic>(sprDesc.PrimaryKeyField);
                    Int64 code = Convert.ToInt64(codeValue);
                    row[sprDesc.PrimaryKeyField] = code;
                }
                return Result<IDictionary<string, object>>.Success(row);
            }
        }
        catch (Exception ex)
        {
            // Failures are logged with the dictionary and organisation and become DefaultError.
            _logger.LogError(ex, "Помилка додавання рядка довідника {IdDict} в організації {idOrg}", dictId, idOrg);
        }
        return Result.Error(ValidationMessages.DefaultError);
    }

    /// <summary>
    /// Updates the row whose primary key equals code, writing from row every field except read-only
    /// ones, the key and virtual references. The WHERE also requires the configured user and
    /// organisation columns to equal idUser and idOrg. The affected-row count is not checked, so
    /// Success with the same row is returned even when no row matched.
    /// </summary>
    public async Task<Result<IDictionary<string, object>>> UpdateRowAsync(long code, int dictId, IDictionary<string, object> row, long idUser, long idOrg)
    {
        ZvitSprDesc sprDesc = GetZvitSprDescById(dictId);
        if (sprDesc == null || sprDesc.FieldList.Count == 0 || row == null)
            return Result.Error(ValidationMessages.InvalidInputParameters);
        try
        {
            string connectionName = sprDesc.ConnectionNameDictionary ?? _connectionName;
            IDb db = GetDb(connectionName);
            using (IDbConnection con = await db.ConnectAsync(connectionName))
            {
                DynamicParameters sqlParams = new();
                string tableName;
                if (sprDesc.HBMixType > 0) tableName = "HBMIX"; else tableName = sprDesc.TableNameDictionary.ToUpper();
                StringBuilder sql = new("UPDATE " + tableName + " SET ");
                foreach (ZvitSprField field in sprDesc.FieldList)
                {
                    if (field.ReadOnly || field.Name == sprDesc.PrimaryKeyField || field.DictionaryRef?.IsVirtual == true)
                        continue;
                    sql.Append("");
                    sql.Append(field.Name);
                    sql.Append("");
                    sql.Append(" = ");
                    sql.Append(db.Param("p_" + field.Name));
                    sql.Append(",");
                    sqlParams.Add("p_" + field.Name, row[field.Name]);
                }
                // Removes the comma after the last assignment, leaving UPDATE T SET A = pA,B = pB
                // before the WHERE.
                sql.Remove(sql.Length - 1, 1);
                sql.Append(" WHERE " + sprDesc.PrimaryKeyField + " = " + db.Param(sprDesc.PrimaryKeyField));
                sqlParams.Add(sprDesc.PrimaryKeyField, code);
                if (!string.IsNullOrEmpty(sprDesc.FieldUser))
                {
                    sql.Append(" AND " + sprDesc.FieldUser + " = " + db.Param(sprDesc.FieldUser));
                    sqlParams.Add(sprDesc.FieldUser, idUser);
                }
                if (!string.IsNullOrEmpty(sprDesc.FieldOrg))
                {
                    sql.Append(" AND " + sprDesc.FieldOrg + " = " + db.Param(sprDesc.FieldOrg));
                    sqlParams.Add(sprDesc.FieldOrg, idOrg);
                }
                await con.ExecuteAsync(sql.ToString(), sqlParams);
                return Result<IDictionary<string, object>>.Success(row);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка збереження рядка {Code} з довідника {IdDict} в організації {idOrg}", code, dictId, idOrg);
        }
        return Result.Error(ValidationMessages.DefaultError);
    }

    /// <summary>
    /// Deletes the row with primary key code, limited by the user and organisation columns when
    /// configured. It returns Success only when at least one row was deleted. Zero rows logs a
    /// warning and, like an exception, yields DefaultError.
    /// </summary>
    public async Task<Result> DeleteRowAsync(long code, int dictId, long idUser, long idOrg)
    {
        try
        {
            ZvitSprDesc sprDesc = GetZvitSprDescById(dictId);
            if (sprDesc == null || sprDesc.FieldList.Count == 0)
                return Result.Error(ValidationMessages.InvalidInputParameters);
            string connectionName = sprDesc.ConnectionNameDictionary ?? _connectionName;
            IDb db = GetDb(connectionName);
            using (IDbConnection con = await db.ConnectAsync(connectionName))
            {
                string tableName;
                if (sprDesc.HBMixType > 0)
                {
                    tableName = "HBMIX";
                }
                else
                {
                    tableName = sprDesc.TableNameDictionary.ToUpper();
                }
                DynamicParameters sqlParams = new();
                StringBuilder sql = new("DELETE FROM " + tableName);
                sql.Append(" WHERE " + sprDesc.PrimaryKeyField + " = " + db.Param(sprDesc.PrimaryKeyField));
                sqlParams.Add(sprDesc.PrimaryKeyField, code);
                if (!string.IsNullOrEmpty(sprDesc.FieldUser))
                {
                    sql.Append(" AND " + sprDesc.FieldUser + " = " + db.Param(sprDesc.FieldUser));
                    sqlParams.Add(sprDesc.FieldUser, idUser);
                }
                if (!string.IsNullOrEmpty(sprDesc.FieldOrg))
                {
                    sql.Append(" AND " + sprDesc.FieldOrg + " = " + db.Param(sprDesc.FieldOrg));
                    sqlParams.Add(sprDesc.FieldOrg, idOrg);
                }
                int rows = await con.ExecuteAsync(sql.ToString(), sqlParams);
                if (rows > 0)
                {
                    return Result.Success();
                }
                else
                {
                    _logger.LogWarning("При спробі видаленні рядка {Code} з довідника {IdDict} в організації {idOrg} повернулося 0 оброблених рядків", code, dictId, idOrg);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка видалення рядка {Code} з довідника {IdDict} в організації {idOrg}", code, dictId, idOrg);
        }
        return Result.Error(ValidationMessages.DefaultError);
    }

    /// <summary>
    /// Marks a row as a favourite for a user in PREFROWS, or refreshes its USEROWDATE if the mark
    /// already exists; dictionaries that are unknown or without preferred rows are left alone. With
    /// PreferRowsByPrimaryKey, num is converted with Convert.ToInt32 and matched against CODESPR;
    /// otherwise it is matched as text against NUM. Errors are only logged.
    /// </summary>
    public async Task InsertPrefRowAsync(long idUser, int sprId, string num)
    {
        try
        {
            ZvitSprDesc sprMain = GetZvitSprDescById(sprId);
            if (sprMain != null && sprMain.PreferRows)
            {
                string connectionName = sprMain.ConnectionNameDictionary ?? _connectionName;
                IDb db = GetDb(connectionName);
                using (IDbConnection con = await db.ConnectAsync(connectionName))
                {
                    DynamicParameters param = new(new { idUser, sprId });
                    param.Add("num", sprMain.PreferRowsByPrimaryKey ? Convert.ToInt32(num) : num);
                    string colName = sprMain.PreferRowsByPrimaryKey ? "CODESPR" : "NUM";
                    string sql = $@"SELECT 1 FROM PREFROWS 
                                     WHERE IDUSER = {db.Param("idUser")} 
                                        AND IDSPR = {db.Param("sprId")} 
                                        AND {colName} = {db.Param("num")}";
                    // The probe returns 1 for an existing mark and null for none. More than one
                    // matching mark makes QuerySingleOrDefault throw, which is logged.
                    int? count = await con.QuerySingleOrDefaultAsync<int?>(sql, param);
                    if (count == null)
                    {
                        await con.ExecuteAsync($@"INSERT INTO PREFROWS (IDUSER, IDSPR, {colName}) 
                                       VALUES({db.Param("idUser")}, {db.Param("sprId")}, {db.Param("num")})", param);
                    }
                    else
                    {
                        // DateTime.Now is local time; the read query in preferred-rows mode orders
                        // by this column, most recent first.
                        DateTime useDate = DateTime.Now;
                        param.Add("useDate", useDate);
                        await con.ExecuteAsync($@"UPDATE PREFROWS 
                                       SET USEROWDATE = {db.Param("useDate")} 
                                       WHERE IDUSER = {db.Param("idUser")} 
                                        AND IDSPR = {db.Param("sprId")} 
                                        AND {colName} = {db.Param("num")}", param);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при додаванні рядка в обрані");
        }
    }

    /// <summary>
    /// Removes the mark one user set on one row. num is converted as in InsertPrefRowAsync, so the
    /// same column and value type are matched.
    /// </summary>
    public async Task DeletePrefRowAsync(long idUser, int sprId, string num)
    {
        try
        {
            ZvitSprDesc sprMain = GetZvitSprDescById(sprId);
            if (sprMain != null && sprMain.PreferRows)
            {
                string connectionName = sprMain.ConnectionNameDictionary ?? _connectionName;
                IDb db = GetDb(connectionName);
                using (IDbConnection con = await db.ConnectAsync(connectionName))
                {
                    DynamicParameters param = new(new { idUser, sprId });
                    param.Add("num", sprMain.PreferRowsByPrimaryKey ? Convert.ToInt32(num) : num);
                    string colName = sprMain.PreferRowsByPrimaryKey ? "CODESPR" : "NUM";
                    await con.ExecuteAsync($@"DELETE FROM PREFROWS 
                                   WHERE IDUSER = {db.Param("idUser")} 
                                       AND IDSPR = {db.Param("sprId")} 
                                       AND {colName} = {db.Param("num")}", param);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при додаванні рядка в обрані");
        }
    }

    /// <summary>
    /// Removes the marks of every user for one row of the dictionary, matching only IDSPR and the
    /// CODESPR or NUM column.
    /// </summary>
    public async Task DeletePrefRowFromAllAsync(int sprId, string num)
    {
        try
        {
            ZvitSprDesc sprMain = GetZvitSprDescById(sprId);
            if (sprMain != null && sprMain.PreferRows)
            {
                string connectionName = sprMain.ConnectionNameDictionary ?? _connectionName;
                IDb db = GetDb(connectionName);
                using (IDbConnection con = await db.ConnectAsync(connectionName))
                {
                    DynamicParameters param = new(new { sprId });
                    param.Add("num", sprMain.PreferRowsByPrimaryKey ? Convert.ToInt32(num) : num);
                    string colName = sprMain.PreferRowsByPrimaryKey ? "CODESPR" : "NUM";
                    await con.ExecuteAsync($@"DELETE FROM PREFROWS 
                                   WHERE IDSPR = {db.Param("sprId")} 
                                       AND {colName} = {db.Param("num")}", param);
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка при додаванні рядка в обрані");
        }
    }

    /// <summary>
    /// Paging bounds are zero-based, with rowEnd exclusive. When both are given, FIRST is
    /// written with count rowEnd - rowStart, then SKIP rowStart. When only rowEnd is given, FIRST rowEnd. When
    /// only rowStart is given, SKIP rowStart.
    /// </summary>
    private void GSAddFBStartSkip(DynamicParameters param, int? rowStart, int? rowEnd, StringBuilder text)
    {
        //Добавляем старовую и и конечную записи (SKIP и FIRST в запросе Firebird) 
        if (rowStart != null && rowEnd != null)
        {
            // rowStart 20 and rowEnd 30 give FIRST 10 SKIP 20, which is rows 21 to 30 counted from
            // one. The values are written as literals, and param is not used.
            text.Append(" FIRST ");
            text.Append(rowEnd.Value - rowStart.Value);
            text.Append(" SKIP ");
            text.Append(rowStart.Value);
            text.Append(" ");
        }
        else if (rowStart == null && rowEnd != null)
        {
            text.Append(" FIRST ");
            text.Append(rowEnd.Value);
            text.Append(" ");
        }
        else if (rowStart != null)
        {
            text.Append(" SKIP ");
            text.Append(rowStart.Value);
            text.Append(" ");
        }
    }

    /// <summary>
    /// rnum counts from 1, so each zero-based bound has 1 added in SQL: rowStart 20 and rowEnd 30
    /// keep rnum 21 to 30. Unlike the other paging helpers, this one binds the bounds as
    /// parameters.
    /// </summary>
    private void GSAddORAStartSkip(IDb db, DynamicParameters param, int? rowStart, int? rowEnd, StringBuilder text)
    {
        if (rowStart != null && rowEnd != null)
        {
            text.Append($" t.rnum >= {db.Param("rowStart")} + 1 and t.rnum < {db.Param("rowEnd")} + 1 ");
            param.Add("rowStart", rowStart.Value);
            param.Add("rowEnd", rowEnd.Value);
        }
        else if (rowStart == null && rowEnd != null)
        {
            text.Append($" t.rnum < {db.Param("rowEnd")} + 1 ");
            param.Add("rowEnd", rowEnd.Value);
        }
        else if (rowStart != null)
        {
            text.Append($" t.rnum >= {db.Param("rowStart")} + 1 ");
            param.Add("rowStart", rowStart.Value);
        }
    }

    /// <summary>
    /// rowStart 20 and rowEnd 30 give LIMIT 10 OFFSET 20. Only rowEnd 10 gives LIMIT 10, and only
    /// rowStart 20 gives OFFSET 20. The values are literals, and param is not used.
    /// </summary>
    private void GSAddPGStartSkip(DynamicParameters param, int? rowStart, int? rowEnd, StringBuilder text)
    {
        //Добавляем старовую и и конечную записи (OFFSET и LIMIT в запросе PG) 
        if (rowStart != null && rowEnd != null)
        {
            text.Append(" LIMIT ");
            text.Append(rowEnd.Value - rowStart.Value);
            text.Append(" ");
            text.Append(" OFFSET ");
            text.Append(rowStart.Value);
            text.Append(" ");
        }
        else if (rowStart == null && rowEnd != null)
        {
            text.Append(" LIMIT ");
            text.Append(rowEnd.Value);
            text.Append(" ");
        }
        else if (rowStart != null)
        {
            text.Append(" OFFSET ");
            text.Append(rowStart.Value);
            text.Append(" ");
        }
    }

    /// <summary>
    /// rowStart 20 and rowEnd 30 give OFFSET 20 ROWS FETCH NEXT 10 ROWS ONLY, and a lone rowEnd 10
    /// gives FETCH FIRST 10 ROWS ONLY. The values are literals.
    /// </summary>
    private void GSAddORA19StartSkip(DynamicParameters param, int? rowStart, int? rowEnd, StringBuilder text)
    {
        if (rowStart != null && rowEnd != null)
        {
            text.Append(" OFFSET ");
            text.Append(rowStart.Value);
            text.Append(" ROWS ");
            text.Append(" FETCH NEXT ");
            text.Append(rowEnd.Value - rowStart.Value);
            text.Append(" ROWS ONLY ");
        }
        else if (rowStart == null && rowEnd != null)
        {
            text.Append(" FETCH FIRST ");
            text.Append(rowEnd.Value);
            text.Append(" ROWS ONLY ");
        }
        else if (rowStart != null)
        {
            text.Append(" OFFSET ");
            text.Append(rowStart.Value);
            text.Append(" ROWS ");
        }
    }

    /// <summary>
    /// Same shape as ORA19, but a lone rowEnd is written as OFFSET 0 ROWS FETCH FIRST n ROWS ONLY
    /// because SQL Server accepts FETCH only after OFFSET. OFFSET also needs an ORDER BY, which is
    /// why GetSprAsync falls back to a primary key sort for MS.
    /// </summary>
    private void GSAddMSStartSkip(DynamicParameters param, int? rowStart, int? rowEnd, StringBuilder text)
    {
        if (rowStart != null && rowEnd != null)
        {
            text.Append(" OFFSET ");
            text.Append(rowStart.Value);
            text.Append(" ROWS ");
            text.Append(" FETCH NEXT ");
            text.Append(rowEnd.Value - rowStart.Value);
            text.Append(" ROWS ONLY ");
        }
        else if (rowStart == null && rowEnd != null)
        {
            text.Append(" OFFSET 0 ROWS FETCH FIRST ");
            text.Append(rowEnd.Value);
            text.Append(" ROWS ONLY ");
        }
        else if (rowStart != null)
        {
            text.Append(" OFFSET ");
            text.Append(rowStart.Value);
            text.Append(" ROWS ");
        }
    }

    /// <summary>
    /// Writes one filter list as SQL into text and its values into param. Operations in the list
    /// are joined by filter.Operator; each operation's items are joined by its own Operator and
    /// wrapped in parentheses. Items whose column is not in DicColName, and Like items with an
    /// empty value, are skipped, and an operation left empty is removed again. With Or the result
    /// is grouped as ((a) OR (b)); with And it reads (a) AND (b).
    /// </summary>
    private void GSGetFilter(IDb db, DynamicParameters param, Dictionary<string, string> DicColName, ZSprFilterOperationList filter, string tableAlias, StringBuilder text, string pref = "FLTR")
    {
        if (filter == null) return;
        // b numbers the parameters across the whole call and advances once per written item, so
        // names such as FLTR1_1 and FLTR1_2 stay unique; pref keeps separate calls apart.
        int b = 1;
        // brOut means an operation was already written and the next one needs a connector. brIn
        // means the grouping parenthesis for Or is still to be opened. freeOr means that
        // parenthesis was opened and must be closed at the end.
        bool brOut = false, brIn = filter.Operator == ZSprFilterOperator.Or, freeOr = false;
        #region Основний цикл
        for (int i = 0; i < filter.Count; i++)
        {
            var spr = filter[i];
            // oldLen marks where this operation starts, so an operation that writes nothing can be
            // removed along with its connector and any parenthesis opened for it.
            int oldLen = text.Length;

            if (brIn)
                text.AppendLine("\n(");
            if (brOut)
            {
                if (filter.Operator == ZSprFilterOperator.Or)
                    text.AppendLine(" OR ");
                else
                    text.AppendLine(" AND ");
            }
            text.AppendLine("\n(");
            // begLen2 marks the point after the operation's opening parenthesis; if text is still
            // this long after the items, no item was written.
            int begLen2 = text.Length;
            // Tells whether an item was already written in this operation, so the connector goes
            // before every item except the first.
            bool isExecParam = false;
            for (int j = 0; j < spr.Items.Count; j++)
            {
                ZSprFilterItem it = spr.Items[j];
                var result = false;
                if (it != null)
                {
                    // The column must match a map key ignoring case; unknown columns are skipped
                    // without using up a parameter number.
                    foreach (string name in DicColName.Keys)
                    {
                        if (String.Compare(name, it.Column, true) == 0)
                        {
                            result = true;
                            break;
                        }
                    }
                    if (!result)
                        continue;
                    // An empty search text would turn the pattern into a bare wildcard, so Like
                    // items with a null or empty value are skipped.
                    if ((it.Operation == OperType.Like || it.Operation == OperType.LikeFromStart ||
                         it.Operation == OperType.LikeFromWordStart) &&
                        string.IsNullOrEmpty(it.Value?.ToString()))
                        continue;
                    if (isExecParam)
                    {
                        if (spr.Operator == ZSprFilterOperator.And)
                        {
                            text.Append(" AND ");
                        }
                        else if (spr.Operator == ZSprFilterOperator.Or)
                        {
                            text.Append(" OR ");
                        }
                    }
                    else
                    {
                        isExecParam = true;
                    }
                    // A mapped name containing a dot, such as C1.TITLE or PR.USEROWDATE, is
                    // already qualified. Anything else gets tableAlias prefixed, as in t.CODE.
                    string colName = DicColName[it.Column.ToUpper()].Contains(".") ? DicColName[it.Column.ToUpper()]
                        : tableAlias + DicColName[it.Column.ToUpper()];
                    switch (it.Operation)
                    {
                        // Comparison operators bind it.Value as is, under pref plus b, for example
                        // FLTR1_3.
                        case OperType.Equals:
                            {
                                string paramName = pref + b.ToString();
                                text.Append(colName);
                                text.Append("=");
                                text.Append(db.Param(paramName));
                                text.Append(" ");
                                param.Add(paramName, it.Value);
                                break;
                            }
                        case OperType.NotEquals:
                            {
                                string paramName = pref + b.ToString();
                                text.Append(colName);
                                text.Append("<>");
                                text.Append(db.Param(paramName));
                                text.Append(" ");
                                param.Add(paramName, it.Value);
                                break;
                            }
                        case OperType.Like:
                            {
                                string pName = pref + b.ToString();
                                // Matches the text anywhere, ignoring case. PG casts the column to
                                // VARCHAR and uses ILIKE, MS upper-cases both sides and builds the
                                // pattern with CONCAT, and the other kinds use ||. abc matches
                                // xABCy.
                                if (db.DbKind == RDBMS.PG)
                                {
                                    text.Append("CAST(");
                                    text.Append(colName);
                                    text.Append(" AS VARCHAR)");
                                    text.Append(" ILIKE '%' || ");
                                    text.Append(db.Param(pName));
                                    text.Append(" || '%' ");
                                }
                                else if (db.DbKind == RDBMS.MS)
                                {
                                    text.Append("UPPER(");
                                    text.Append(colName);
                                    text.Append(") LIKE CONCAT('%', UPPER( ");
                                    text.Append(db.Param(pName));
                                    text.Append(" ), '%') ");
                                }
                                else
                                {
                                    text.Append("UPPER(");
                                    text.Append(colName);
                                    text.Append(") LIKE '%' || UPPER( ");
                                    text.Append(db.Param(pName));
                                    text.Append(" ) || '%' ");
                                }
                                param.Add(pName, it.Value);
                                break;
                            }
                        // Same as Like but anchored at the start: abc matches ABCdef but not xabc.
                        case OperType.LikeFromStart:
                            {
                                string pName = pref + b.ToString();
                                if (db.DbKind == RDBMS.PG)
                                {
                                    text.Append("CAST(");
                                    text.Append(colName);
                                    text.Append(" AS VARCHAR)");
                                    text.Append(" ILIKE ");
                                    text.Append(db.Param(pName));
                                    text.Append(" || '%' ");
                                }
                                else if (db.DbKind == RDBMS.MS)
                                {
                                    text.Append("UPPER(");
                                    text.Append(colName);
                                    text.Append(") LIKE CONCAT(UPPER( ");
                                    text.Append(db.Param(pName));
                                    text.Append(" ), '%') ");
                                }
                                else
                                {
                                    text.Append("UPPER(");
                                    text.Append(colName);
                                    text.Append(") LIKE UPPER( ");
                                    text.Append(db.Param(pName));
                                    text.Append(" ) || '%' ");
                                }
                                param.Add(pName, it.Value);
                                break;
                            }
                        // Matches at the start of the text or at the start of any word after a
                        // space, as two ORed patterns in parentheses. The second pattern uses the
                        // parameter name with WORD appended, for example FLTR1_2 and FLTR1_2WORD,
                        // both bound to the same value. red matches Redwood and Big Redwood.
                        case OperType.LikeFromWordStart:
                            {
                                string pName = pref + b.ToString();
                                string pNameInner = pName + "WORD";
                                text.Append("( ");
                                if (db.DbKind == RDBMS.PG)
                                {
                                    text.Append("CAST(");
                                    text.Append(colName);
                                    text.Append(" AS VARCHAR)");
                                    text.Append(" ILIKE ");
                                    text.Append(db.Param(pName));
                                    text.Append(" || '%' ");
                                }
                                else if (db.DbKind == RDBMS.MS)
                                {
                                    text.Append("UPPER(");
                                    text.Append(colName);
                                    text.Append(") LIKE CONCAT(UPPER( ");
                                    text.Append(db.Param(pName));
                                    text.Append(" ), '%') ");
                                }
                                else
                                {
                                    text.Append("UPPER(");
                                    text.Append(colName);
                                    text.Append(") LIKE UPPER( ");
                                    text.Append(db.Param(pName));
                                    text.Append(" ) || '%' ");
                                }

                                text.Append(" OR ");

                                if (db.DbKind == RDBMS.PG)
                                {
                                    text.Append("CAST(");
                                    text.Append(colName);
                                    text.Append(" AS VARCHAR)");
                                    text.Append(" ILIKE '% ' || ");
                                    text.Append(db.Param(pNameInner));
                                    text.Append(" || '%' ");
                                }
                                else if (db.DbKind == RDBMS.MS)
                                {
                                    text.Append("UPPER(");
                                    text.Append(colName);
                                    text.Append(") LIKE CONCAT('% ', UPPER( ");
                                    text.Append(db.Param(pNameInner));
                                    text.Append(" ), '%') ");
                                }
                                else
                                {
                                    text.Append("UPPER(");
                                    text.Append(colName);
                                    text.Append(") LIKE '% ' || UPPER( ");
                                    text.Append(db.Param(pNameInner));
                                    text.Append(" ) || '%' ");
                                }
                                text.Append(" ) ");
                                param.Add(pName, it.Value);
                                param.Add(pNameInner, it.Value);
                                break;
                            }
                        case OperType.MoreEquals:
                            {
                                string paramName = pref + b.ToString();
                                text.Append(colName);
                                text.Append(">=");
                                text.Append(db.Param(paramName));
                                text.Append(" ");
                                param.Add(paramName, it.Value);
                                break;
                            }
                        case OperType.LessEquals:
                            {
                                string paramName = pref + b.ToString();
                                text.Append(colName);
                                text.Append("<=");
                                text.Append(db.Param(paramName));
                                text.Append(" ");
                                param.Add(paramName, it.Value);
                                break;
                            }
                        case OperType.Less:
                            {
                                string paramName = pref + b.ToString();
                                text.Append(colName);
                                text.Append("<");
                                text.Append(db.Param(paramName));
                                text.Append(" ");
                                param.Add(paramName, it.Value);
                                break;
                            }
                        case OperType.More:
                            {
                                string paramName = pref + b.ToString();
                                text.Append(colName);
                                text.Append(">");
                                text.Append(db.Param(paramName));
                                text.Append(" ");
                                param.Add(paramName, it.Value);
                                break;
                            }
                        // Only a string[] value writes SQL. Each element gets its own parameter,
                        // pref plus b plus an index, so two elements give FLTR1_2_1 and FLTR1_2_2.
                        // NOTIN below works the same way.
                        case OperType.IN:
                            if (it.Value is string[] arr)
                            {
                                int cnt = 1;
                                text.Append(colName);
                                text.Append(" IN ( ");
                                foreach (var item in arr)
                                {
                                    string paramName = $"{pref}{b}_{cnt++}";
                                    text.Append(db.Param(paramName));
                                    // cnt was already advanced, so cnt <= Length means more
                                    // elements follow and a comma is needed.
                                    if (cnt <= arr.Length)
                                        text.Append(" ,");
                                    param.Add(paramName, item);
                                }
                                text.Append(" )");
                            }
                            break;
                        case OperType.NOTIN:
                            if (it.Value is string[] notInArr)
                            {
                                int cnt = 1;
                                text.Append(colName);
                                text.Append(" NOT IN ( ");
                                foreach (var item in notInArr)
                                {
                                    string paramName = $"{pref}{b}_{cnt++}";
                                    text.Append(db.Param(paramName));
                                    if (cnt <= notInArr.Length)
                                        text.Append(" ,");
                                    param.Add(paramName, item);
                                }
                                text.Append(" )");
                            }
                            break;
                        // Null tests bind no parameter, but b still advances.
                        case OperType.Null:
                            text.Append(colName);
                            text.Append(" IS NULL ");
                            break;
                        case OperType.NotNull:
                            text.Append(colName);
                            text.Append(" IS NOT NULL ");
                            break;
                    }
                    b++;
                }
            }
            #region Закриваемо скобку / відмінюємо простий блок
            // Nothing was written for this operation, so text is cut back to oldLen, removing its
            // parentheses and connector. brIn stays set, so the next written operation opens the
            // Or grouping.
            if (text.Length == begLen2)
            {
                // нема даних у блоці - повертаємося до "чистого" питання
                text.Length = oldLen;
                continue;
            }
            // Closes the operation, so later operations get a connector. An Or grouping opened
            // here is recorded so it can be closed at the end.
            text.AppendLine(")");
            brOut = true;
            if (brIn)
            {
                brIn = false;
                freeOr = true;
            }
            #endregion
        }
        #endregion
        // закриваємо ліва дужку, нями відкрили перед "OR" операцією
        if (freeOr)
            text.AppendLine(")");
    }

    /// <summary>
    /// Writes the ORDER BY items for sort, matching each column to a map key ignoring case and
    /// skipping unknown columns. Items are comma-separated and get tableAlias unless the mapped
    /// name is already qualified. Asc and Desc add their keyword, and any other direction adds
    /// none. For Name Desc then Code Asc with alias t. the text is t.NAME DESC , t.CODE ASC. param
    /// is not used.
    /// </summary>
    private void GSGetSort(DynamicParameters param, Dictionary<string, string> DicColName,
        List<ZSprSort> sort, string tableAlias, StringBuilder text)
    {
        bool result = false;
        if (sort == null) return;
        foreach (ZSprSort sr in sort)
        {
            var litOperation = false;
            string colKey = sr.Column;
            foreach (string name in DicColName.Keys)
            {
                if (String.Compare(name, sr.Column, true) == 0)
                {
                    litOperation = true;
                    // colKey takes the map's own spelling, so the indexer below finds the entry
                    // whatever case the caller used.
                    colKey = name;
                    break;
                }
            }
            if (!litOperation)
                continue;
            if (result)
                text.Append(", ");
            else
                result = true;
            if (!DicColName[colKey].Contains("."))
                text.Append(tableAlias);
            text.Append(DicColName[colKey]);
            switch (sr.Direction)
            {
                case ZSprSortDirection.Asc:
                    text.Append(" ASC ");
                    break;
                case ZSprSortDirection.Desc:
                    text.Append(" DESC ");
                    break;
            }
        }
    }
}
