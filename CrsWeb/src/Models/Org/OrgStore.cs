/*
 * Persists organisations and the links between users, roles and organisations, using Dapper over
 * connections from IDb. An organisation is an Org row with child rows in OrgName, IdentNum and
 * Address. Those child rows are written together with the Org row in one transaction and replaced
 * wholesale when the organisation is updated. Whether a user may see or change an organisation
 * depends on a row for that pair in rel_user_role_org; the code uses role 1 and role 2 there. SQL
 * placeholders are always produced by _db.Param, so the same statements run on each provider IDb
 * supports; only the link insert has a separate Oracle form. Failures are mostly logged and turned
 * into 0, false, an empty list or a Result error rather than thrown.
 */
using Ardalis.Result;
using ComponentsCommon.Extensions;
using CrsWeb.Models.Org;
using CrsWeb.Services;
using Dapper;
using ComponentsCommon.Interfaces;
using Newtonsoft.Json;
using System.Data;
using ComponentsCommon;

namespace CrsWeb.Models.Org
{
    /// <summary>
    /// Each public method opens and disposes its own connection. Only CreateOrgAsync passes a
    /// connection and transaction on to another method, so no connection state outlives a call.
    /// </summary>
    public class OrgStore : IOrgStore
    {
        private readonly ILogger<OrgStore> _logger;
        /// <summary>
        /// Supplies connections, provider-specific parameter placeholders through Param, the
        /// generated-key clause through Returning, and the IsDbOracle switch used by
        /// AddOrgInRoleInUserAsync.
        /// </summary>
        private readonly IDb _db;
        /// <summary>
        /// Only read by GetRoleName, for localized role labels.
        /// </summary>
        private readonly ResourcesService _resources;

        public OrgStore(ILogger<OrgStore> logger, IDb db, ResourcesService resources)
        {
            _logger = logger;
            _db = db;
            _resources = resources;
        }

        /// <summary>
        /// Reports failure only through org.Code: a committed insert leaves the generated key
        /// there, and any exception rolls everything back and sets it to 0, so callers must test
        /// Code rather than catch. The creating user gets role 1 on the new organisation inside the
        /// same transaction.
        /// </summary>
        public async Task CreateOrgAsync(OrgModel org, long adminId)
        {
            using var con = await _db.ConnectAsync();
            using var trn = con.BeginTransaction();
            try
            {
                // Binds every OrgModel property by name. The extra output parameter receives the
                // key that the Returning clause hands back.
                var param = new DynamicParameters(org);
                param.Add("Code", dbType: DbType.Int64, direction: ParameterDirection.Output);
                await con.ExecuteAsync(
                    $@"INSERT INTO org (ParentId, Name, Edrpou, Dept, PFUStartDate, Residency,
                        TaxInspName, TaxInspCode, Contacts, ApiKey)
                        VALUES ({_db.Param("ParentId")}, {_db.Param("Name")}, {_db.Param("Edrpou")}, {_db.Param("Dept")}, 
                        {_db.Param("PFUStartDate")}, {_db.Param("Residency")}, {_db.Param("TaxInspName")},
                        {_db.Param("TaxInspCode")}, {_db.Param("Contacts")}, {_db.Param("ApiKey")}) {_db.Returning("Code")}", param, trn);
                // The key must be read before the child inserts, because each child row stores it
                // in its Org column.
                org.Code = param.Get<long>("Code");
                // Names and Addresses are looped without a null check while IdentNums has one. A
                // null Names or Addresses throws here, which rolls the transaction back and leaves
                // Code at 0.
                foreach(var on in org.Names)
                {
                    on.Org = org.Code;
                    await con.ExecuteAsync($@"INSERT INTO OrgName (Org, Name, Type)
                        VALUES ({_db.Param("Org")}, {_db.Param("Name")}, {_db.Param("Type")})", on, trn);
                }
                if (org.IdentNums != null)
                {
                    foreach (var num in org.IdentNums)
                    {
                        num.Org = org.Code;
                        await con.ExecuteAsync($@"INSERT INTO IdentNum (Org, Num, Type, Country)
                            VALUES ({_db.Param("Org")}, {_db.Param("Num")}, {_db.Param("Type")}, {_db.Param("Country")})", num, trn);
                    }
                }
                foreach (var add in org.Addresses)
                {
                    add.Org = org.Code;
                    var param1 = new DynamicParameters(add);
                    // Address.Index is bound under the name Zip and written to the quoted "INDEX"
                    // column. Quoting keeps the reserved word usable as a column name.
                    param1.Add("Zip", add.Index);
                    string req = $@"INSERT INTO Address (Org, Type, Country, ""INDEX"", Box, Region, City, District,
                            Street, Building, OfficeApartment, Floor, FreeForm)
                            VALUES ({_db.Param("Org")}, {_db.Param("Type")}, {_db.Param("Country")}, {_db.Param("Zip")},
                            {_db.Param("Box")}, {_db.Param("Region")}, {_db.Param("City")}, {_db.Param("District")},
                            {_db.Param("Street")}, {_db.Param("Building")}, {_db.Param("OfficeApartment")}, 
                            {_db.Param("Floor")}, {_db.Param("FreeForm")})";
                    await con.ExecuteAsync(req, param1, trn);
                }
                // Runs on the same connection and transaction, so the admin link is committed or
                // rolled back together with the organisation.
                await AddOrgInRoleInUserAsync(adminId, 1, org.Code, con, trn);
                trn.Commit();
            }
            catch (Exception e)
            {
                trn.Rollback();
                _logger.LogError(e, "Помилка створення організації {Edrpou}", org.Edrpou);
                // Resetting the key tells the caller that nothing was saved, even though the
                // insert had already filled it in.
                org.Code = 0;
            }
        }

        /// <summary>
        /// Returns true when no other organisation holds the token. Code 0 stands for an
        /// organisation not yet saved, so every row counts against it. For example, Code 5 with a
        /// token held only by organisation 5 returns true, while the same token held by
        /// organisation 7 returns false.
        /// </summary>
        public async Task<bool> ValidateTokenAsync(long Code, string token)
        {
            if (Code == 0)
            {
                using (var c = await _db.ConnectAsync())
                {
                    if (c.QuerySingle<int>($"SELECT Count(Code) FROM Org WHERE ApiKey=" + _db.Param("token"), new { token = token }) != 0)
                    {
                        return false;
                    }
                }
                return true;
            }
            // For an existing organisation its own row is excluded, so re-saving an unchanged
            // ApiKey stays valid.
            using (var c = await _db.ConnectAsync())
            {
                if (c.QuerySingle<int>($"SELECT Count(Code) FROM Org WHERE Code <>" + _db.Param("Code") + " AND ApiKey=" + _db.Param("token"), new { token = token, Code }) != 0)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Resolves an API key to the organisation that owns it. Three outcomes: Success with code
        /// and Edrpou, NotFound when no row matches, and Error when the query throws.
        /// </summary>
        public async Task<Result<(long? OrgCode, string? Edrpou)>> GetMainOrgIdByTokenAsync(string token)
        {
            try
            {
                using(IDbConnection con = await _db.ConnectAsync())
                {
                    // No matching row gives the default tuple (null, null), which the check below
                    // turns into NotFound. More than one matching row makes QuerySingleOrDefault
                    // throw, which ends in the Error result.
                    var (Code, Edrpou) = con.QuerySingleOrDefault<(long?, string?)>(
                        "SELECT Code, Edrpou FROM Org WHERE ApiKey=" + _db.Param("token"), new { token });

                    if (!Code.HasValue)
                    {
                        _logger.LogWarning("Головну організацію за токеном не знайдено.");
                        // The token itself is put into the NotFound message that goes back to the
                        // caller.
                        return Result<(long? OrgCode, string? Edrpou)>.NotFound(new string[] { $"Організацію з токеном авторизації {token ?? "null"} не знайдено." });
                    }

                    return Result<(long? OrgCode, string? Edrpou)>.Success((Code, Edrpou));
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка при отриманні даних про головну організацію за токеном.");
                return Result<(long? OrgCode, string? Edrpou)>.Error("Сталася помилка при отриманні даних про організацію по токену з ЦБД.");
            }
        }

        /// <summary>
        /// A null depth turns the depth condition into true, so any Dept value matches and the
        /// first row the database returns is used. When found, the organisation's names,
        /// identification numbers and addresses are loaded with three more queries on the same
        /// connection.
        /// </summary>
        public async Task<Result<OrgModel>> GetMainOrgAsync(string edrpou, string? depth = null)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    var result = await con.QueryFirstOrDefaultAsync<OrgModel>(
                    $@"SELECT * FROM ORG 
						WHERE EDRPOU = {_db.Param("edrpou")}
						AND ({_db.Param("depth")} IS NULL OR DEPT = {_db.Param("depth")})",
                        new { edrpou, depth });

                    // A missing organisation is reported as NotFound, kept apart from the Error
                    // result that database exceptions produce.
                    if (result == null)
                    {
                        _logger.LogWarning("Головну організацію з edrpou {edrpou}, depth {depth} не знайдено.", edrpou ?? "(null)", depth ?? "(null)");
                        return Result<OrgModel>.NotFound("Організацію не знайдено.");
                    }

                    result.Names = (await con.QueryAsync<OrgName>(
                    "SELECT * FROM OrgName WHERE Org = " + _db.Param("Code"),
                        new { result.Code })).AsList();

                    result.IdentNums = (await con.QueryAsync<IdentNum>(
                    "SELECT IdentNum.* FROM IdentNum WHERE IdentNum.Org = " + _db.Param("Code"),
                        new { result.Code })).AsList();

                    result.Addresses = (await con.QueryAsync<Models.Org.Address>(
                    "SELECT * FROM Address WHERE Org = " + _db.Param("Code"),
                        new { result.Code })).AsList();

                    return Result<OrgModel>.Success(result);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка при отриманні даних про головну організацію (edrpou {edrpou}, depth {depth}).", edrpou ?? "null", depth ?? "null");
                return Result<OrgModel>.Error("Сталася помилка при отриманні даних про організацію з ЦБД.");
            }
        }

        /// <summary>
        /// Loads only direct children of parentId, each filled with its names, identification
        /// numbers and addresses. No children gives Success with an empty list, not NotFound.
        /// </summary>
        public async Task<Result<List<OrgModel>?>> GetSubOrgsByParentIdAsync(long parentId)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    var result = (await con.QueryAsync<OrgModel>(
                    "SELECT * FROM ORG WHERE PARENTID = " + _db.Param("parentId"),
                        new { parentId })).AsList();

                    // Each child costs three extra queries, so ten children mean thirty-one round
                    // trips in total.
                    if (result != null && result.Count() > 0)
                    {
                        foreach (var item in result)
                        {
                            item.Names = (await con.QueryAsync<OrgName>(
                            "SELECT * FROM OrgName WHERE Org = " + _db.Param("Code"),
                                new { item.Code })).AsList();

                            item.IdentNums = (await con.QueryAsync<IdentNum>(
                            "SELECT IdentNum.* FROM IdentNum WHERE IdentNum.Org = " + _db.Param("Code"),
                                new { item.Code })).AsList();

                            item.Addresses = (await con.QueryAsync<Models.Org.Address>(
                            "SELECT * FROM Address WHERE Org = " + _db.Param("Code"),
                                new { item.Code })).AsList();
                        }
                    }

                    return Result<List<OrgModel>?>.Success(result);
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка при отриманні даних про підзвітні організації (parentId {parentId}).", parentId);
                return Result<List<OrgModel>?>.Error("Сталася помилка при отриманні даних про організації з ЦБД.");
            }
        }

        /// <summary>
        /// Returns the bare Org row with no child collections loaded, or null when the code is
        /// unknown. Nothing about the user is checked here.
        /// </summary>
        public async Task<OrgModel?> GetOrgAsync(long code)
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                var result = await con.QueryFirstOrDefaultAsync<OrgModel>(
                "SELECT * FROM ORG WHERE CODE = " + _db.Param("code"),
                    new { code });

                return result;
            }
        }

        /// <summary>
        /// Returns the organisation only if userId has a link to it in rel_user_role_org, in any
        /// role. onlyMain takes precedence over parentId: it restricts the result to top-level
        /// organisations, and parentId is ignored even when given.
        /// </summary>
        public async Task<OrgModel?> GetOrgAsync(long code, long userId, long? parentId = null, bool onlyMain = false)
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                var parameters = new DynamicParameters(new { code, userId });
                string request = @$"select
                    o.* from org o
                    inner join rel_user_role_org ruro on o.code = ruro.idorg
                    where o.code = { _db.Param("code")} and ruro.iduser = {_db.Param("userId")}";

                if (onlyMain)
                { request += " AND o.ParentId IS NULL"; }
                else if (parentId != null)
                {
                    // The parentId parameter is added only together with its SQL fragment, so the
                    // statement and its parameter set stay in step.
                    parameters.Add("parentId", parentId.Value);
                    request += " AND o.ParentId = " + _db.Param("parentId");
                }

                var org = await con.QueryFirstOrDefaultAsync<OrgModel>(request, parameters);
                if (org is not null)
                {
                    // The child queries use the requested code, not org.Code. They only run after
                    // the access check passed, and the two values are equal there.
                    org.Names = (await con.QueryAsync<OrgName>(
                    "SELECT * FROM OrgName WHERE Org = " + _db.Param("code"),
                        new { code })).AsList();

                    // This join also returns Org.ParentId alongside each number, unlike the
                    // IdentNum queries elsewhere in the class.
                    org.IdentNums = (await con.QueryAsync<IdentNum>(
                    "SELECT IdentNum.*, Org.ParentId FROM IdentNum INNER JOIN Org ON Org.Code=IdentNum.Org WHERE Org = " + _db.Param("code"),
                        new { code })).AsList();

                    org.Addresses = (await con.QueryAsync<Models.Org.Address>(
                    "SELECT * FROM Address WHERE Org = " + _db.Param("code"),
                        new { code })).AsList();
                }

                return org;
            }
        }

        /// <summary>
        /// Returns true when no user other than userId has this email. A null userId checks against
        /// all users, which suits a new account.
        /// </summary>
        public async Task<bool> CheckEmailUnique(string email, long? userId)
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                var param = new DynamicParameters(new { email, userId });
                string request = @$"select
                    count(u.id) from appusers u
                    where u.email = {_db.Param("email")}";
                // The userId parameter is always bound, but the condition that uses it is appended
                // only when it has a value.
                if (userId != null) { request += " and u.id!=" + _db.Param("userId"); }

                var result = await con.QuerySingleAsync<int>(request, param);
                if (result != 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Lists the organisations linked to the user: top-level ones when parentId is null,
        /// otherwise the direct children of parentId. A user linked to one organisation under two
        /// roles gets that organisation twice.
        /// </summary>
        public async Task<List<OrgViewModel>?> GetOrgsInfoListAsync(long userId, long? parentId = null, DateTime? pfuEndDate = null)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    var parameters = new DynamicParameters(new { userId });
                    string request = $@"SELECT o.Code, o.ParentId, o.Dept, o.Name FROM org o
                    INNER JOIN rel_user_role_org ruro ON o.code = ruro.idorg
                    WHERE ruro.iduser = {_db.Param("userId")} AND o.ParentId ";
                    if (parentId != null)
                    {
                        parameters.Add("parentId", parentId.Value);
                        request += "= " + _db.Param("parentId");
                    }
                    else { request += "IS NULL"; }

                    var orgsInfo = await con.QueryAsync<OrgViewModel>(request, parameters);
                    return orgsInfo.AsList();
                }
            }
            catch (Exception e)
            {
                // Failures give an empty list, so callers cannot tell a database error from having
                // no organisations.
                _logger.LogError(e, "Помилка отримання списку організацій userId={userId} parentId={parentId}", userId, parentId);
                return new List<OrgViewModel>();
            }
        }

        /// <summary>
        /// Same filtering as GetOrgsInfoListAsync, narrowed further to names that contain search as
        /// a substring once the stored name is lowercased.
        /// </summary>
        public async Task<List<OrgViewModel>?> GetOrgsSearchInfoListAsync(long userId, string? search, long? parentId = null, DateTime? pfuEndDate = null)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    var parameters = new DynamicParameters(new { userId, search });
                    // Builds the '%search%' pattern inside SQL with nested two-argument CONCAT, so
                    // the search text stays a bound parameter instead of being spliced into the
                    // statement.
                    string param = $"CONCAT(CONCAT('%'," + _db.Param("search") + "),'%')";    

                    string request = $@"SELECT o.Code, o.ParentId, o.Dept, o.Name FROM org o
                    INNER JOIN rel_user_role_org ruro ON o.code = ruro.idorg
                    WHERE ruro.iduser = {_db.Param("userId")} AND LOWER(o.Name) LIKE {param} AND o.ParentId ";
                    if (parentId != null)
                    {
                        parameters.Add("parentId", parentId.Value);
                        request += "= " + _db.Param("parentId");
                    }
                    else { request += "IS NULL"; }

                    var orgsInfo = await con.QueryAsync<OrgViewModel>(request, parameters);
                    return orgsInfo.AsList();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка отримання списку організацій userId={userId} parentId={parentId}", userId, parentId);
                return new List<OrgViewModel>();
            }
        }

        /// <summary>
        /// Returns the main organisation and its direct children, limited to those the user is
        /// linked to. When pfuEndDate is given, organisations whose PFUEndDate is unset or not
        /// earlier than that date are kept.
        /// </summary>
        public async Task<List<OrgViewModel>?> GetOrgsAndPfuInfoListAsync(long userId, long mainCode, DateTime? pfuEndDate = null)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    var parameters = new DynamicParameters(new { userId });
                    string request = $@"SELECT o.Code, o.ParentId, o.Dept, o.Name FROM org o
                    INNER JOIN rel_user_role_org ruro ON o.code = ruro.idorg
                    WHERE ruro.iduser = {_db.Param("userId")} AND (o.Code={_db.Param("mainCode")} OR o.ParentId={_db.Param("mainCode")})";
                    parameters.Add("mainCode", mainCode);

                    if (pfuEndDate.HasValue)
                    {
                        // The date passes through StartOfDay before comparison, so the comparison
                        // uses the value it returns rather than the raw date and time.
                        parameters.Add("pfuEndDate", pfuEndDate.Value.StartOfDay());
                        request += " AND (o.PFUEndDate IS NULL OR o.PFUEndDate >= " + _db.Param("pfuEndDate") + ")";
                    }

                    var orgsInfo = await con.QueryAsync<OrgViewModel>(request, parameters);
                    return orgsInfo.AsList();
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка отримання списку організацій userId={userId} code={mainCode}", userId, mainCode);
                return new List<OrgViewModel>();
            }
        }

        /// <summary>
        /// Returns the organisation's code on success. It returns 0 when the user has no link to
        /// the organisation, or when any step fails and the transaction is rolled back.
        /// </summary>
        public async Task<long> UpdateOrgAsync(long userId, OrgModel org)
        {
            using (var con = await _db.ConnectAsync())
            using (var trn = con.BeginTransaction())
            {
                try
                {
                    //проверка, может ли user редактировать эту организацию
                    long? userOrgId = await con.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM rel_user_role_org WHERE idorg = " + _db.Param("idorg") + " AND iduser = " + _db.Param("userId"),
                        new { idorg = org.Code, userId = userId }, trn);

                    // The early return skips Commit, so nothing has been written when access is
                    // refused.
                    if (userOrgId == null) return 0;

                    string request = $@"update org set
                                       ParentId = {_db.Param("ParentId")},
                                       Name = {_db.Param("Name")},
                                       Edrpou = {_db.Param("Edrpou")},
                                       Dept = {_db.Param("Dept")},
                                       PFUStartDate = {_db.Param("PFUStartDate")},
                                       Residency = {_db.Param("Residency")},
                                       TaxInspName = {_db.Param("TaxInspName")},
                                       TaxInspCode = {_db.Param("TaxInspCode")},
                                       Contacts = {_db.Param("Contacts")}";

                    // A null ApiKey leaves the stored key unchanged instead of clearing it.
                    if (org.ApiKey != null) { request += ", ApiKey = " + _db.Param("ApiKey"); }

                    request += " where code = " + _db.Param("Code");

                    await con.ExecuteAsync(request, org, trn);

                    // Child rows are replaced wholesale: each table is emptied for this
                    // organisation and then filled from the model. An entry left out of the model
                    // is therefore deleted.
                    await con.ExecuteAsync("DELETE FROM OrgName WHERE Org = " + _db.Param("Org"), new { Org = org.Code }, trn);

                    foreach (var on in org.Names)
                    {
                        on.Org = org.Code;
                        await con.ExecuteAsync($@"INSERT INTO OrgName (Org, Name, Type)
                            VALUES ({_db.Param("Org")}, {_db.Param("Name")}, {_db.Param("Type")})", on, trn);
                    }

                    await con.ExecuteAsync("DELETE FROM IdentNum WHERE Org = " + _db.Param("Org"), new { Org = org.Code }, trn);

                    // A null IdentNums list still clears the stored numbers, because the delete
                    // above runs first.
                    if (org.IdentNums != null)
                    {
                        foreach (var num in org.IdentNums)
                        {
                            num.Org = org.Code;
                            await con.ExecuteAsync($@"INSERT INTO IdentNum (Org, Num, Type, Country)
                            VALUES ({_db.Param("Org")}, {_db.Param("Num")}, {_db.Param("Type")}, {_db.Param("Country")})", num, trn);
                        }
                    }

                    await con.ExecuteAsync("DELETE FROM Address WHERE Org = " + _db.Param("Org"), new { Org = org.Code }, trn);

                    foreach (var add in org.Addresses)
                    {
                        add.Org = org.Code;
                        var param1 = new DynamicParameters(add);
                        param1.Add("Zip", add.Index);
                        string req = $@"INSERT INTO Address (Org, Type, Country, ""INDEX"", Box, Region, City, District,
                            Street, Building, OfficeApartment, Floor, FreeForm)
                            VALUES ({_db.Param("Org")}, {_db.Param("Type")}, {_db.Param("Country")}, {_db.Param("Zip")},
                            {_db.Param("Box")}, {_db.Param("Region")}, {_db.Param("City")}, {_db.Param("District")},
                            {_db.Param("Street")}, {_db.Param("Building")}, {_db.Param("OfficeApartment")}, 
                            {_db.Param("Floor")}, {_db.Param("FreeForm")})";
                        await con.ExecuteAsync(req, param1, trn);
                    }
                    trn.Commit();
                    return org.Code;
                }
                catch (Exception e)
                {
                    trn.Rollback();
                    _logger.LogError(e, "Помилка збереження даних організації {Code}", org.Code);
                }
            }

            return 0;
        }

        /// <summary>
        /// Deletes the Org row only when the user has a link to it in any role. Without a link
        /// nothing happens, and errors are logged rather than thrown, so the caller never learns
        /// whether a row was removed.
        /// </summary>
        public async Task DeleteOrgAsync(long code, long userId)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    long? userOrgId = await con.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM rel_user_role_org WHERE idorg = " + _db.Param("code") + " AND iduser = " + _db.Param("userId"),
                        new { code = code, userId = userId });

                    if (userOrgId != null)
                        await con.ExecuteAsync("DELETE FROM org WHERE code = " + _db.Param("code"), new { code });
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, $"Не вдалося видалити організацію з id: {code}");
            }
        }

        /// <summary>
        /// Returns the user's top-level organisations with the user id and role of each link,
        /// ordered by Edrpou. An organisation appears once for each role the user holds in it.
        /// </summary>
        public async Task<List<UserOrgModel>?> GetUserOrgs(long userId)
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                var orgs = await con.QueryAsync<UserOrgModel>(@$"SELECT 
							O.*,
							RELR.IDUSER,
							RELR.IDROLE
						FROM REL_USER_ROLE_ORG RELR 
						JOIN ORG O ON O.CODE=RELR.IDORG
						WHERE
							RELR.IDUSER = {_db.Param("userId")}
							AND O.PARENTID IS NULL
						ORDER BY O.EDRPOU", new { userId });

                return orgs.AsList();
            }
        }


        /// <summary>
        /// Same as GetUserOrgs, but includes organisations at every level, not only top-level ones.
        /// </summary>
        public async Task<List<UserOrgModel>?> GetUserAllOrgs(long userId)
        {
            using (var con = await _db.ConnectAsync())
            {
                var orgs = await con.QueryAsync<UserOrgModel>(@$"SELECT 
                    O.*,
                    RELR.IDUSER,
                    RELR.IDROLE
                FROM REL_USER_ROLE_ORG RELR 
                JOIN ORG O ON O.CODE=RELR.IDORG
                WHERE
                    RELR.IDUSER = {_db.Param("userId")}
                ORDER BY O.EDRPOU
                ", new { userId });

                return orgs.AsList();
            }
        }

        /// <summary>
        /// Returns only the direct children of mainOrgCode that the user is linked to. The main
        /// organisation itself is not included.
        /// </summary>
        public async Task<List<UserOrgModel>?> GetUserOrgsPFU(long userId, long mainOrgCode)
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                var orgs = await con.QueryAsync<UserOrgModel>($@"SELECT 
                    O.*,
                    RELR.IDUSER,
                    RELR.IDROLE
                FROM REL_USER_ROLE_ORG RELR 
                JOIN ORG O ON O.CODE=RELR.IDORG
                WHERE
                    RELR.IDUSER = {_db.Param("userId")} AND O.PARENTID = {_db.Param("mainOrgCode")}
                ORDER BY O.EDRPOU
                ", new { userId, mainOrgCode });

                return orgs.AsList();
            }
        }

        /// <summary>
        /// Removes the one link matching all three ids. If no such link exists, nothing changes.
        /// </summary>
        public async Task DeleteOrgInRoleInUserAsync(long userId, long roleId, long orgId)
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                await con.QueryAsync($@"delete from rel_user_role_org 
                      where idrole = {_db.Param("roleId")}
                        and iduser = {_db.Param("userId")} 
                        and idorg= {_db.Param("orgId")}
                    ", new { userId, roleId, orgId });
            }
        }

        /// <summary>
        /// Returns one user id per link row, so a user holding two roles in the organisation is
        /// listed twice.
        /// </summary>
        public async Task<IEnumerable<long>> GetOrgUsersAsync(long orgId)
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                var users = await con.QueryAsync<long>(@"select iduser from rel_user_role_org 
                      where idorg= " + _db.Param("orgId") + @"
                    ", new { orgId });

                return users;
            }
        }

        /// <summary>
        /// Maps role 1 and role 2 to their own resource labels. Every other id shares the
        /// userDefined label.
        /// </summary>
        public string GetRoleName(long roleId)
        {
            switch (roleId)
            {
                case 1: return _resources.Global["owner"];
                case 2: return _resources.Global["manager"];
                default: return _resources.Global["userDefined"];
            }
        }

        /// <summary>
        /// Excludes users whose role is named Admin. The LEFT JOINs keep users with no role at all,
        /// and the IS NULL test lets them through. A user holding Admin and another role still
        /// appears through the other role's row.
        /// </summary>
        public async Task<List<OrgUserViewModel>?> GetUsersAsync()
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                var users = await con.QueryAsync<OrgUserViewModel>(@$"SELECT u.Id, u.Name, u.UserName AS login FROM AppUsers u
                    LEFT JOIN AppUserRoles ur ON u.Id = ur.UserId
                    LEFT JOIN AppRoles r ON ur.RoleId = r.Id
                    WHERE r.Name IS NULL OR r.Name <> " + _db.Param("RoleName") + " ORDER BY u.UserName", new { RoleName = "Admin" });

                return users.AsList();
            }
        }

        /// <summary>
        /// Same role filter as GetUsersAsync. Both the name and the pattern are lowercased, so
        /// matching ignores case, and a null search makes the pattern null, which matches nothing.
        /// </summary>
        public async Task<List<OrgUserViewModel>?> GetUsersSearchAsync(string? search)
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                var param = $"CONCAT(CONCAT('%'," + _db.Param("Search") + "),'%')";
                var users = await con.QueryAsync<OrgUserViewModel>(@$"SELECT u.Id, u.Name, u.UserName AS login FROM AppUsers u
                    LEFT JOIN AppUserRoles ur ON u.Id = ur.UserId
                    LEFT JOIN AppRoles r ON ur.RoleId = r.Id
                    WHERE (r.Name IS NULL OR r.Name <> {_db.Param("RoleName")}) AND LOWER(u.Name) LIKE LOWER({param}) ORDER BY u.UserName", new { RoleName = "Admin", Search = search });

                return users.AsList();
            }
        }

        /// <summary>
        /// Builds a two-level tree of every top-level organisation and its direct children, whoever
        /// the user is. Access flags are only ever set to true, and only when userId is positive;
        /// with 0 or less every flag keeps its default.
        /// </summary>
        public async Task<List<OrgTreeViewModel>?> GetOrgsTreeAsync(long userId)
        {
            using var con = await _db.ConnectAsync();

            var orgs = (await con.QueryAsync<OrgTreeViewModel>(@"SELECT code, Name, Edrpou FROM org WHERE ParentId IS NULL")).AsList();
            foreach (var org in orgs)
            {
                org.Pfu = (await con.QueryAsync<OrgPfuTreeViewModel>(@"SELECT code, Name FROM org 
                        WHERE ParentId = " + _db.Param("ParentId"), new { ParentId = org.Code })).AsList();
                if (userId > 0)
                {
                    // One lookup per organisation and one per child: a tree of 3 roots with 4
                    // children each costs 3 + 3 + 12 queries on top of the first one.
                    long? userOrgId = await con.QueryFirstOrDefaultAsync<int?>(
                        "SELECT 1 FROM rel_user_role_org WHERE idorg = " + _db.Param("idorg") + " AND iduser = " + _db.Param("userId"),
                        new { idorg = org.Code, userId = userId });
                    if (userOrgId != null) { org.Access = true; }

                    foreach (var orgPfu in org.Pfu)
                    {
                        long? userOrgPfuId = await con.QueryFirstOrDefaultAsync<int?>(
                            "SELECT 1 FROM rel_user_role_org WHERE idorg = " + _db.Param("idorg") + " AND iduser = " + _db.Param("userId"),
                            new { idorg = orgPfu.Code, userId = userId });
                        if (userOrgPfuId != null) { orgPfu.Access = true; }
                    }
                }
            }
            return orgs;
        }

        public async Task UpdateUserOrgsAsync(long userId, Dictionary<long, bool>? access)
        {
            using (var con = await _db.ConnectAsync())
            {
                // Replaces all of the user's links, whatever the role, with role 2 links. The bool
                // values in the dictionary decide the grant, so only keys mapped to true are
                // granted. There is no transaction, so a failure partway through leaves only some
                // links in place.
                await con.ExecuteAsync($@"DELETE FROM rel_user_role_org WHERE IdUser = {_db.Param("userId")}", new { userId });
                if (access != null)
                {
                    foreach (KeyValuePair<long, bool> org_role in access)
                    {
                        if (!org_role.Value) continue;
                        await con.ExecuteAsync(@$"INSERT INTO rel_user_role_org(idUser, idRole, idOrg) 
                        VALUES ({_db.Param("userId")}, {_db.Param("idRole")}, {_db.Param("idOrg")})", new { userId, idRole = 2L, idOrg = org_role.Key });
                    }
                }
            }
        }

        /// <summary>
        /// Returns an error message when another organisation already has this Edrpou, otherwise an
        /// empty string. A null or 0 orgId means a new organisation, so every row counts. Otherwise
        /// the organisation's own row is excluded.
        /// </summary>
        public async Task<string> CheckEdrpouUnique(string? edrpou, long? orgId)
        {
            using (var con = await _db.ConnectAsync())
            {
                int result = 0;
                // The two conditions are exact opposites, so exactly one count query runs.
                if (orgId != null && orgId != 0)
                {
                    var param = new DynamicParameters();
                    param.Add("Num", edrpou);
                    param.Add("Org", orgId);
                    result = await con.QuerySingleAsync<int>(
                        "SELECT COUNT(edrpou) FROM org WHERE code <> " + _db.Param("Org") + " AND edrpou=" + _db.Param("Num"), param);
                }

                if (orgId == null || orgId == 0)
                {
                    var param = new DynamicParameters();
                    param.Add("Num", edrpou);
                    result = await con.QuerySingleAsync<int>(
                        "SELECT COUNT(edrpou) FROM org WHERE edrpou=" + _db.Param("Num"), param);
                }

                if (result > 0)
                {
                    return "Організація з таким ЄДРПОУ вже існує";
                }

                return String.Empty;
            }
        }

        /// <summary>
        /// An empty returned string means the number is unique. With an existing orgId, only other
        /// organisations' numbers are counted; for a new one (null or 0), all are.
        /// </summary>
        public async Task<string> CheckIdentNumUnique(string? num, long? orgId)
        {
            using (var con = await _db.ConnectAsync())
            {
                int result = 0;
                long? parentId = null;
                if (orgId != null && orgId != 0)
                {
                    var param = new DynamicParameters();
                    param.Add("Org", orgId);
                    if (orgId != 0)
                    {
                        // Reads parentid into a long?. A top-level organisation whose parentid is
                        // NULL yields null.
                        parentId = await con.QuerySingleAsync<long?>(
                            "SELECT parentid FROM org WHERE code=" + _db.Param("Org"), param);
                    }
                }
                if ((orgId == null || orgId == 0) && parentId != null)
                {
                    var param = new DynamicParameters();
                    param.Add("Num", num);
                    param.Add("ParentId", parentId);

                    result = await con.QuerySingleAsync<int>(
                        "SELECT COUNT(num) FROM identnum INNER JOIN org ON org.code=identnum.org WHERE org.parentid=" + _db.Param("ParentId") + " AND num=" + _db.Param("Num"), param);
                }
                else
                {
                    // Counts identification numbers equal to num that belong to any organisation
                    // other than Org.
                    var param = new DynamicParameters();
                    param.Add("Num", num);
                    param.Add("Org", orgId ?? 0);
                    result = await con.QuerySingleAsync<int>(
                        "SELECT COUNT(num) FROM identnum INNER JOIN org ON identnum.org=org.code WHERE identnum.org!=" + _db.Param("Org") + " AND num=" + _db.Param("Num"), param);
                }

                if (result > 0) { return "ПФУ з таким ідентифікаційним № вже існує"; }

                return String.Empty;
            }
        }

        /// <summary>
        /// QueryFirstAsync throws when no row matches, so an unknown code surfaces as an exception
        /// instead of a null string.
        /// </summary>
        public async Task<string> GetOrgEdrpou(long orgCode)
        {
            using (var con = await _db.ConnectAsync())
            {
                return await con.QueryFirstAsync<string>("SELECT Edrpou FROM org WHERE CODE = " + _db.Param("orgCode"), new { orgCode });
            }
        }

        /// <summary>
        /// Проверяет, имеет ли указанный пользователь роль администратора для заданной организации
        /// </summary>
        /// <param name="userId">Идентификатор пользователя</param>
        /// <param name="orgId">Идентификатор организации</param>
        /// <returns>true, если пользователь — администратор организации; false — в противном случае</returns>
        public async Task<bool> IsUserOrgAdminAsync(long userId, long orgId)
        {
            try
            {
                using (var con = await _db.ConnectAsync())
                {
                    int managerRoleId = 1;
                    string sql = @$"SELECT 1
								FROM rel_user_role_org ruro
                    WHERE ruro.iduser = {_db.Param("userId")} AND ruro.idorg = {_db.Param("orgId")} AND ruro.idrole = {_db.Param("roleId")}";
                    // QueryFirstOrDefault yields null when there is no matching link, and any row
                    // means true. Exceptions also give false, so a database failure reads as not
                    // an admin.
                    var result = await con.QueryFirstOrDefaultAsync<int?>(sql, new { userId, orgId, roleId = managerRoleId });
                    return result.HasValue;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка перевірки чи юзер є адміном організації userId={userId}, orgId={orgId}", userId, orgId);
                return false;
            }
        }

        /// <summary>
        /// True when the user holds role 1 in at least one organisation, whichever it is.
        /// </summary>
        public async Task<bool> IsUserOrgAdminAsync(long userId)
        {
            try
            {
                using (var con = await _db.ConnectAsync())
                {
                    int managerRoleId = 1;
                    string sql = @$"SELECT 1
								FROM rel_user_role_org ruro
                    WHERE ruro.iduser = {_db.Param("userId")} AND ruro.idrole = {_db.Param("roleId")}";
                    var result = await con.QueryFirstOrDefaultAsync<int?>(sql, new { userId, roleId = managerRoleId });
                    return result.HasValue;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка перевірки чи юзер є адміном організації userId={userId}", userId);
                return false;
            }
        }

        /// <summary>
        /// Gives the user role 2 on mainOrgId and on each of its direct children in one
        /// transaction, which is rolled back as a whole on any error. Unlike
        /// AddOrgInRoleInUserAsync, existing links are not checked before inserting, so a repeated
        /// call inserts the same links again or fails on database constraints.
        /// </summary>
        public async Task<Result> SetCloudUserOrgsRolesAsync(long userId, long mainOrgId)
        {
            using var con = await _db.ConnectAsync();
            using var trn = con.BeginTransaction();
            try
            {
                var orgs = await (con.QueryAsync<long>("SELECT CODE FROM ORG WHERE PARENTID = " + _db.Param("mainOrgId"), new { mainOrgId }, trn));
                var orgsIds = orgs.AsList();
                // The main organisation is appended after the children, so it gets its link last.
                orgsIds.Add(mainOrgId);
                long idRole = 2;
                foreach (var org in orgsIds)
                {
                    await con.ExecuteAsync(@$"INSERT INTO rel_user_role_org(idUser, idRole, idOrg)
								VALUES({_db.Param("userId")}, {_db.Param("idRole")}, {_db.Param("org")})", new { userId, idRole, org }, trn);
                }
                trn.Commit();
                return Result.Success();
            }
            catch (Exception e)
            {
                trn.Rollback();
                _logger.LogError(e, "Помилка додавання ролей в організації хмарного рішення для userId={userId}, mainOrgId={mainOrgId}", userId, mainOrgId);
                return Result.Error($"Помилка додавання ролей в організації хмарного рішення для userId={userId}, mainOrgId={mainOrgId}");
            }
        }

        /// <summary>
        /// Concatenates three lists in order: role-1 users labelled administrator with access,
        /// users with a row in ORG_ACCESS_REQUEST labelled user without access, and role-2 users
        /// labelled user with access. DISTINCT removes duplicates only inside the first and third
        /// lists. The same person can therefore appear in several lists, and once for each access
        /// request.
        /// </summary>
        public async Task<Result<List<CloudOrgUserListViewModel>>> GetCloudOrgUsersListAsync()
        {
            try
            {
                using var con = await _db.ConnectAsync();
                var result = new List<CloudOrgUserListViewModel>();

                //запрос на получение юзеров которые привязаны к главной организации хмарного решения
                int roleId = 1;
                string sql = @$"
							SELECT DISTINCT
								u.ID,
								u.IDENTIFIER AS Rnokpp,
								u.NAME,
								u.EMAIL,
								'Адміністратор' AS ROLE,
								TRUE AS ACCESS
							FROM APPUSERS u
							INNER JOIN rel_user_role_org ruro ON u.ID = ruro.IDUSER
							WHERE ruro.IDROLE = {_db.Param("roleId")}";
                var users = await con.QueryAsync<CloudOrgUserListViewModel>(sql, new { roleId });

                result = users.AsList();

                // запрос на пользователей с запросами, что попросили доступ к системе
                roleId = 2;
                sql = @$"
							SELECT
								u.ID,
								u.IDENTIFIER AS Rnokpp,
								u.NAME,
								u.EMAIL,
								'Користувач' AS ROLE,
								FALSE AS ACCESS
							FROM APPUSERS u
							INNER JOIN ORG_ACCESS_REQUEST oar ON u.ID = oar.IDUSER";
                // Takes no parameters. The roleId assigned just above is used only by the third
                // query.
                result.AddRange((await con.QueryAsync<CloudOrgUserListViewModel>(sql)).AsList());

                //запрос на получение юзеров которые привязаны к главной организации хмарного решения
                sql = @$"
							SELECT DISTINCT
								u.ID,
								u.IDENTIFIER AS Rnokpp,
								u.NAME,
								u.EMAIL,
								'Користувач' AS ROLE,
								TRUE AS ACCESS
							FROM APPUSERS u
							INNER JOIN rel_user_role_org ruro ON u.ID = ruro.IDUSER
							WHERE ruro.IDROLE = {_db.Param("roleId")}";
                result.AddRange((await con.QueryAsync<CloudOrgUserListViewModel>(sql, new { roleId })).AsList());

                return Result.Success(result);

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка отримання користувачів організації адміністратора");
                return Result.Error("Помилка отримання користувачів організації адміністратора");
            }
        }

        /// <summary>
        /// Returns only the role-1 list that GetCloudOrgUsersListAsync starts with; access requests
        /// and role-2 users are left out.
        /// </summary>
        public async Task<Result<List<CloudOrgUserListViewModel>>> GetCloudOrgUsersListForAuditorAsync()
        {
            try
            {
                using var con = await _db.ConnectAsync();

                //запрос на получение юзеров которые привязаны к главной организации хмарного решения
                int roleId = 1;
                string sql = @$"
							SELECT DISTINCT
								u.ID,
								u.IDENTIFIER AS Rnokpp,
								u.NAME,
								u.EMAIL,
								'Адміністратор' AS ROLE,
								TRUE AS ACCESS
							FROM APPUSERS u
							INNER JOIN rel_user_role_org ruro ON u.ID = ruro.IDUSER
							WHERE ruro.IDROLE = {_db.Param("roleId")}";
                var users = await con.QueryAsync<CloudOrgUserListViewModel>(sql, new { roleId });

                return Result.Success(users.AsList());

            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка отримання користувачів організації користувача");
                return Result.Error("Помилка отримання користувачів організації користувача");
            }
        }

        /// <summary>
        /// True when the user holds role 2 in at least one organisation. Errors give false, as in
        /// IsUserOrgAdminAsync.
        /// </summary>
        public async Task<bool> IsUserOrgAuditorAsync(long userId)
        {
            try
            {
                using (var con = await _db.ConnectAsync())
                {
                    int roleId = 2;
                    string sql = @$"SELECT 1
								FROM rel_user_role_org ruro
                    WHERE ruro.iduser = {_db.Param("userId")} AND ruro.idrole = {_db.Param("roleId")}";
                    var result = await con.QueryFirstOrDefaultAsync<int?>(sql, new { userId, roleId });
                    return result.HasValue;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Помилка перевірки чи юзер є користувачем організації userId={userId}", userId);
                return false;
            }
        }

        /// <summary>
        /// Copies every role-2 link on mainOrgId to pfuOrgId for the same users, in one
        /// transaction. Errors are rolled back and logged without reaching the caller, and existing
        /// links on pfuOrgId are not checked first.
        /// </summary>
        public async Task SetRolesForAuditorAsync(long mainOrgId, long pfuOrgId)
        {
            using var con = await _db.ConnectAsync();
            using var trn = con.BeginTransaction();
            try
            {
                int roleId = 2;

                string getUsersWithRoles = @"SELECT 
								ruro.IDUSER 
							FROM rel_user_role_org ruro
							WHERE ruro.IDORG = " + _db.Param("mainOrgId") + " AND ruro.IDROLE = " + _db.Param("roleId");
                // Reads the user ids inside the same transaction as the inserts that follow.
                var userIds = await (con.QueryAsync<long>(getUsersWithRoles, new { mainOrgId, roleId }, trn));
                foreach (var user in userIds)
                {
                    await con.ExecuteAsync(@$"INSERT INTO rel_user_role_org(idUser, idRole, idOrg)
								VALUES({_db.Param("user")}, {_db.Param("roleId")}, {_db.Param("pfuOrgId")})", new { user, roleId, pfuOrgId }, trn);
                }
                trn.Commit();

            }
            catch (Exception e)
            {
                trn.Rollback();
                _logger.LogError(e, "Помилка додавання ролей для новоствореної ПФУ хмарного рішення для користувачів які мають доступ до головної ПФУ mainOrgId={mainOrgId}, pfuOrgId={pfuOrgId}", mainOrgId, pfuOrgId);
                return;
            }
        }

        /// <summary>
        /// Adds the link only when the exact triple is not already present, so repeating it with
        /// the same values inserts nothing. It joins the caller's connection and transaction and
        /// does not commit.
        /// </summary>
        private async Task AddOrgInRoleInUserAsync(long userId, long roleId, long orgId, IDbConnection connect, IDbTransaction trn)
        {
            // Oracle does not accept a SELECT without a FROM clause, so the Oracle form selects
            // from dual. The other form is the same statement without it.
            if (_db.IsDbOracle)
            {
                await connect.QueryAsync($@"insert into rel_user_role_org (iduser,idrole,idorg) 
                        select {_db.Param("userId")}, {_db.Param("roleId")}, {_db.Param("orgId")} from dual
                        where NOT EXISTS 
                        (select 1 FROM rel_user_role_org WHERE iduser = {_db.Param("userId")} and idrole = {_db.Param("roleId")} and idorg = {_db.Param("orgId")})",
                        new { userId, roleId, orgId }, trn);
            }
            else
            {
                await connect.QueryAsync($@"insert into rel_user_role_org (iduser,idrole,idorg) 
                        select {_db.Param("userId")}, {_db.Param("roleId")}, {_db.Param("orgId")} 
                        where NOT EXISTS 
                        (select 1 FROM rel_user_role_org WHERE iduser = {_db.Param("userId")} and idrole = {_db.Param("roleId")} and idorg = {_db.Param("orgId")})",
                        new { userId, roleId, orgId }, trn);
            }
        }
    }
}
