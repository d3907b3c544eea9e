/*
 * Sets up and maintains the database side of an organization account: it checks for and creates
 * PostgreSQL databases, inserts users together with their organization, role link or access
 * request, reads and updates user rows, and backfills report columns. Every public method opens
 * its own connection through _db. Multi-step writes share one connection and transaction, which
 * are handed to the private helpers. Those helpers run in a fixed order because ids read back from
 * RETURNING output parameters are written into the models and used by the next insert. A user's
 * row in ORG_ACCESS_REQUEST marks pending access, and GrantAccessUser deletes it. Most methods log
 * exceptions and return Result.Error, but IsUserOrgAdminAsync and HasUserAccessAsync let them
 * propagate.
 */
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Org;
using Dapper;
using System.Data;
using System.Text.RegularExpressions;

namespace CrsWeb.Services.CRS;

public class CloudSetupService: ICloudSetupService
{
    /// <summary>
    /// Supplies connections plus the dialect-specific parameter markers and RETURNING clause that
    /// every query here is built from.
    /// </summary>
    private readonly IDb _db;
    private readonly ILogger<CloudSetupService> _logger;
    /// <summary>
    /// Used only by the two report backfill methods, to load report data and to derive and store
    /// XML file names.
    /// </summary>
    private readonly IDocService _docService;

    public CloudSetupService(IDb db, ILogger<CloudSetupService> logger, IDocService docService)
    {
        _db = db;
        _logger = logger;
        _docService = docService;
    }

    public async Task<Result<bool>> CheckDbExistsAsync(string dbName)
    {
        try
        {
            using IDbConnection con = await _db.ConnectAsync();
            
            // Queries the PostgreSQL catalog pg_database with a bound name, so a missing database
            // gives no row and a null result. Any match returns 1, which becomes true.
            int? exists = await con.QueryFirstOrDefaultAsync<int?>($"SELECT 1 FROM pg_database WHERE datname = {_db.Param("dbName")}", 
                new { dbName });
            return Result<bool>.Success(exists.HasValue);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка перевірки чи існує база організації {dbName}", dbName);
            return Result.Error("Помилка перевірки чи існує база організації");
        }
    }

    public async Task<Result> CreateDbAsync(string dbName)
    {
        try
        {
            // CREATE DATABASE takes no bound parameters, so the name is concatenated into the SQL
            // on the next lines. The regex limits it to ASCII letters, digits and underscores. For
            // example, "org_123" passes, while "org-123" or an empty string returns an Error
            // before any connection is opened.
            if (string.IsNullOrEmpty(dbName) || !Regex.IsMatch(dbName, "^[A-Za-z0-9_]+$"))
                return Result.Error("Помилка створення бази організації");
            using IDbConnection con = await _db.ConnectAsync();
            await con.ExecuteAsync($"CREATE DATABASE " + dbName);
            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка створення бази організації {dbName}", dbName);
            return Result.Error("Помилка створення бази організації");
        }
    }

    /// <summary>
    /// The connection and transaction are opened outside the try, so a failure to connect
    /// propagates to the caller instead of becoming a Result.Error.
    /// </summary>
    public async Task<Result> CreateUserAdminAndOrgAsync(AppUser user, OrgModel org)
    {
        using IDbConnection con = await _db.ConnectAsync();
        using IDbTransaction trn = con.BeginTransaction();
        try
        {
            // The user is inserted first because CreateUserPrivateAsync writes the generated Id
            // into user.Id, and CreateOrgAsync needs that Id to link the user as Admin of the new
            // organization.
            await CreateUserPrivateAsync(user, con, trn);
            await CreateOrgAsync(org, user.Id, UserRoles.Admin, con, trn);
            trn.Commit();
            return Result.Success();
        }
        catch (Exception e)
        {
            // Undoes the user, the organization, its child rows and the role link together, so a
            // failure at any step leaves none of them behind.
            trn.Rollback();
            _logger.LogError(e, "Помилка створення адміністратора, організації або ролі для адміністратора з ЄДРПОУ {edrpou}", user.Edrpou);
            return Result.Error("Помилка створення адміністратора, організації або ролі для адміністратора з ЄДРПОУ " + user.Edrpou);
        }
    }

    public async Task<Result> CreateUserAsync(AppUser user)
    {
        using IDbConnection con = await _db.ConnectAsync();
        using IDbTransaction trn = con.BeginTransaction();
        try
        {
            await CreateUserPrivateAsync(user, con, trn);
            // Runs after the user insert because CreateAccessRequestAsync binds user.Id, which is
            // only set once the insert has returned it.
            await CreateAccessRequestAsync(user, con, trn);
            trn.Commit();
            return Result.Success();
        }
        catch (Exception e)
        {
            trn.Rollback();
            _logger.LogError(e, "Помилка створення користувача або запиту на доступ ЄДРПОУ {edrpou}, ІПН {ipn}", user.Edrpou, user.Identifier);
            return Result.Error("Помилка створення користувача або запиту на доступ ЄДРПОУ " + user.Edrpou + ", ІПН " + user.Identifier);
        }
    }

    public async Task<Result<AppUser>> FindUserByNameAsync(string userName)
    {
        try
        {
            using IDbConnection con = await _db.ConnectAsync();
            // QuerySingleOrDefaultAsync gives null when no user has this name, which is still
            // returned as Success. More than one matching row throws, and that ends up as an
            // Error.
            AppUser? user = await con.QuerySingleOrDefaultAsync<AppUser>($@"SELECT * FROM AppUsers
                    WHERE UserName = {_db.Param("userName")}", new { userName });
            return Result.Success(user);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка пошуку юзера в базі організації {userName}", userName);
            return Result.Error($"Помилка пошуку юзера в базі організації");
        }
    }

    public async Task<Result<AppUser>> FindUserByIdAsync(string userId)
    {
        try
        {
            using IDbConnection con = await _db.ConnectAsync();
            AppUser? user = await con.QuerySingleOrDefaultAsync<AppUser>($@"SELECT * FROM AppUsers
                    WHERE ID = {_db.Param("userId")}", new { userId= Convert.ToInt64(userId) });
            return Result.Success(user);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка пошуку юзера в базі організації userId={userId}", userId);
            return Result.Error($"Помилка пошуку юзера в базі організації");
        }
    }

    public async Task<bool> IsUserOrgAdminAsync(long userId)
    {
        using IDbConnection con = await _db.ConnectAsync();
        // A user counts as admin if they hold this role in any organization, because the query
        // does not filter on IDORG.
        const int roleId = (int)UserRoles.Admin; // админ організації

        int? userId2In  = await con.QueryFirstOrDefaultAsync<int?>($@"SELECT 1 FROM APPUSERS u JOIN REL_USER_ROLE_ORG ruro ON u.ID = ruro.IDUSER
                WHERE ruro.IDROLE = {_db.Param("roleId")} AND ruro.IDUSER = {_db.Param("userId")}", 
            new { roleId, userId });
        return userId2In.HasValue;
    }

    public async Task<bool> HasUserAccessAsync(long userId)
    {
        using IDbConnection con = await _db.ConnectAsync();
        // якщо користувач не в запитах на доступ
        int? userNotInAccessRequests = await con.QueryFirstOrDefaultAsync<int?>($@"SELECT 1 FROM ORG_ACCESS_REQUEST WHERE IDUSER = {_db.Param("userId")}", 
            new { userId });
        // Access is granted exactly when the user has no pending request row. For example, right
        // after CreateUserAsync this returns false, and after GrantAccessUser it returns true.
        return userNotInAccessRequests is null;
    }

    public async Task<Result<string>> GetAdminEmailAsync()
    {
        try
        {
            using IDbConnection con = await _db.ConnectAsync();
            int roleId = (int)UserRoles.Admin; // роль адміна в організаціїї

            // There is no ORDER BY, so if several users hold the admin role, which email comes
            // back is not fixed. If there is no admin, the result is null wrapped in Success.
            string? email = await con.QueryFirstOrDefaultAsync<string>($@"SELECT u.EMAIL FROM APPUSERS u JOIN REL_USER_ROLE_ORG ruro ON u.ID = ruro.IDUSER
                WHERE ruro.IDROLE = {_db.Param("roleId")}", new { roleId });
            return Result.Success(email);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка отримання email адміністратора");
            return Result.Error("Помилка отримання email адміністратора");
        }
    }

    public async Task<Result> SetConfirmEmailAsync(long userId, bool confirm = true)
    {
        try
        {
            // The flag is stored as an integer, 1 or 0, as in the other writes to APPUSERS.
            int confirmInt = confirm ? 1 : 0;
            using IDbConnection con = await _db.ConnectAsync();
            await con.ExecuteAsync($@"UPDATE APPUSERS SET EMAILCONFIRMED = {_db.Param("confirmInt")} WHERE ID = {_db.Param("userId")}", 
                new { confirmInt, userId });
            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка встановлення підтвердження email");
            return Result.Error("Помилка встановлення підтвердження email");
        }
    }

    public async Task<Result> GrantAccessUser(long userId)
    {
        try
        {
            using IDbConnection con = await _db.ConnectAsync();
            // Deleting the pending request row is all that granting access does. A user with no
            // request row makes this a no-op that still returns Success.
            await con.ExecuteAsync($@"DELETE FROM ORG_ACCESS_REQUEST WHERE IDUSER = {_db.Param("userId")}", 
                new { userId });
            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка підтвердження доступу користувача");
            return Result.Error("Помилка підтвердження доступу користувача");
        }
    }

    public async Task<Result> UpdateUserAsync(AppUser user)
    {
        try
        {
            using IDbConnection con = await _db.ConnectAsync();
            // The user object supplies every property as a parameter. The Add calls below then
            // replace the three boolean flags with 1 or 0 integers, matching how
            // CreateUserPrivateAsync stores them.
            DynamicParameters param = new DynamicParameters(user);
            param.Add("Name", user.Name);
            param.Add("EmailConfirmed", user.EmailConfirmed ? 1 : 0);
            param.Add("PhoneNumberConfirmed", user.PhoneNumberConfirmed ? 1 : 0);
            param.Add("TwoFactorEnabled", user.TwoFactorEnabled ? 1 : 0);
            // Every listed column is overwritten, so the caller must pass a fully loaded user. A
            // property left null or default is written as such. An Id that matches no row updates
            // nothing and still returns Success.
            await con.ExecuteAsync($@"UPDATE AppUsers SET
                    Name = {_db.Param(nameof(user.Name))},
                    Identifier = {_db.Param(nameof(user.Identifier))},
                    Job = {_db.Param(nameof(user.Job))},
                    UserName = {_db.Param(nameof(user.UserName))},
                    NormalizedUserName = {_db.Param(nameof(user.NormalizedUserName))},
                    Email = {_db.Param(nameof(user.Email))},
                    NormalizedEmail = {_db.Param(nameof(user.NormalizedEmail))},
                    EmailConfirmed = {_db.Param(nameof(user.EmailConfirmed))},
                    PasswordHash = {_db.Param(nameof(user.PasswordHash))},
                    SecurityStamp = {_db.Param(nameof(user.SecurityStamp))},
                    PhoneNumber = {_db.Param(nameof(user.PhoneNumber))},
                    PhoneNumberConfirmed = {_db.Param(nameof(user.PhoneNumberConfirmed))},
                    TwoFactorEnabled = {_db.Param(nameof(user.TwoFactorEnabled))},
                    PassDateChange = {_db.Param(nameof(user.PassDateChange))}
                    WHERE Id = {_db.Param(nameof(user.Id))}", param);
            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка оновлення даних користувача id={id}", user.Id);
            return Result.Error($"Помилка оновлення даних користувача id={user.Id}");
        }
    }

    public async Task<Result<List<string>>> GetAllDbNames()
    {
        try
        {
            using IDbConnection con = await _db.ConnectAsync();
            // Only databases whose names start with this prefix are listed, so other databases on
            // the server are excluded.
            const string dbNamePrefix = "org_"; // db-names always with this lower letters prefix
            IEnumerable<string> dbNames = await con.QueryAsync<string>($@"SELECT datname FROM pg_database WHERE datname LIKE 
                CONCAT({_db.Param("dbNamePrefix")}, '%')", new { dbNamePrefix });
            return Result<List<string>>.Success(dbNames.AsList());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка отримання назв всіх баз організацій");
            return Result.Error("Помилка отримання назв всіх баз організацій");
        }
    }

    public async Task<Result> SetXmlNames(string dbName)
    {
        try
        {
            using IDbConnection con = await _db.ConnectAsync();

            // Picks only reports that have no XML name yet, so a repeated run skips reports it has
            // already filled in.
            List<long> reportIds = (await con.QueryAsync<long>("SELECT ID FROM CRS_REPORTS WHERE XML_NAME IS NULL ORDER BY ID")).AsList();
            foreach(long reportId in reportIds)
            {
                // A report whose data cannot be loaded is logged and skipped, and the loop goes
                // on. The method can therefore return Success while some reports remain unnamed.
                Result<CrsReportDataModel> result = await _docService.GetReportDataAsync(reportId, false);
                if (result.IsSuccess)
                {
                    // The stored name is the generated base name with ".XML" appended. The update
                    // goes through _docService rather than this connection.
                    string fileName = await _docService.GetXmlFileName(result.Value) + ".XML";
                    await _docService.UpdateXmlFileNameAsync(reportId, fileName);
                }
                else
                    _logger.LogError("Помилка при отриманні даних звіту id={id} dbName={dbName}", reportId, dbName);
            }
            return Result.Success();
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Помилка генерації назв xml звітів dbName={dbName}", dbName);
            return Result.Error("Помилка генерації назв xml звітів dbName=" + dbName);
        }
    }

    public async Task<Result> SetDocStanFromXmlNames(string dbName)
    {
        using IDbConnection con = await _db.ConnectAsync();
        using IDbTransaction trn = con.BeginTransaction();
        try
        {
            // Selects the reports whose STATUS is 6 or more, in ID order. All the C_DOC_STAN
            // updates below share one transaction.
            List<long> reportIds = (await con.QueryAsync<long>("SELECT ID FROM CRS_REPORTS WHERE STATUS >= 6 ORDER BY ID", 
                transaction: trn)).AsList();
            foreach (long reportId in reportIds)
            {
                Result<CrsReportDataModel> result = await _docService.GetReportDataAsync(reportId, false);
                if (result.IsSuccess)
                {
                    // Takes the single character at index 22 of the stored XML name and parses it
                    // as an integer. A shorter name or a non-digit there throws, which rolls back
                    // the updates to all reports.
                    int docStan = int.Parse(result.Value.XmlName.Substring(22, 1));
                    await con.ExecuteAsync(
                        $"UPDATE CRS_REPORTS SET C_DOC_STAN = {_db.Param("docStan")} WHERE ID = {_db.Param("reportId")}",
                        new { docStan, reportId }, transaction: trn);
                }
                else
                    _logger.LogError("Помилка при отриманні даних звіту id={id} dbName={dbName}", reportId, dbName);
            }
            trn.Commit();
            return Result.Success();
        }
        catch (Exception e)
        {
            trn.Rollback();
            _logger.LogError(e, "Помилка генерації C_DOC_STAN звітів dbName={dbName}", dbName);
            return Result.Error("Помилка генерації C_DOC_STAN звітів dbName=" + dbName);
        }
    }

    private async Task CreateOrgAsync(OrgModel org, long userId, UserRoles userRole, IDbConnection con, 
        IDbTransaction trn)
    {
        DynamicParameters param = new DynamicParameters(org);
        // The generated key comes back through this output parameter, which is paired with the
        // RETURNING clause the statement ends with.
        param.Add("Code", dbType: DbType.Int64, direction: ParameterDirection.Output);
        await con.ExecuteAsync($@"INSERT INTO org (ParentId, Name, Edrpou, Dept, PFUStartDate, Residency,
                        TaxInspName, TaxInspCode, Contacts, ApiKey)
                        VALUES ({_db.Param("ParentId")}, {_db.Param("Name")}, {_db.Param("Edrpou")}, {_db.Param("Dept")}, 
                        {_db.Param("PFUStartDate")}, {_db.Param("Residency")}, {_db.Param("TaxInspName")},
                        {_db.Param("TaxInspCode")}, {_db.Param("Contacts")}, {_db.Param("ApiKey")}) {_db.Returning("Code")}", 
            param, transaction: trn);
        // The new organization code is written back into the model, and then stamped onto every
        // name, identifier and address row before it is inserted.
        org.Code = param.Get<long>("Code");
        foreach (OrgName o in org.Names)
        {
            o.Org = org.Code;
            await con.ExecuteAsync($@"INSERT INTO OrgName (Org, Name, Type)
                            VALUES ({_db.Param("Org")}, {_db.Param("Name")}, {_db.Param("Type")})", o, transaction: trn);
        }

        // IdentNums may be null, in which case no identifier rows are inserted.
        if (org.IdentNums != null)
        {
            foreach (IdentNum i in org.IdentNums)
            {
                i.Org = org.Code;
                await con.ExecuteAsync($@"INSERT INTO IdentNum (Org, Num, Type, Country)
                            VALUES ({_db.Param("Org")}, {_db.Param("Num")}, {_db.Param("Type")}, {_db.Param("Country")})", 
                    i, transaction: trn);
            }

        }

        foreach (Address a in org.Addresses)
        {
            a.Org = org.Code;
            DynamicParameters p2 = new DynamicParameters(a);
            // The model's Index value is bound under the name Zip and stored in the column
            // "INDEX", which is quoted because INDEX is an SQL keyword.
            p2.Add("Zip", a.Index);
            string query = $@"INSERT INTO Address (Org, Type, Country, ""INDEX"", Box, Region, City, District,
                            Street, Building, OfficeApartment, Floor, FreeForm)
                            VALUES ({_db.Param("Org")}, {_db.Param("Type")}, {_db.Param("Country")}, {_db.Param("Zip")},
                            {_db.Param("Box")}, {_db.Param("Region")}, {_db.Param("City")}, {_db.Param("District")},
                            {_db.Param("Street")}, {_db.Param("Building")}, {_db.Param("OfficeApartment")}, 
                            {_db.Param("Floor")}, {_db.Param("FreeForm")})";
            await con.ExecuteAsync(query, p2, transaction: trn);
        }
        // The role link is made last, once the organization code exists, and it runs inside the
        // caller's transaction.
        await AddOrgInRoleInUserAsync(userId, (int)userRole, org.Code, con, trn);
    }

    private async Task AddOrgInRoleInUserAsync(long userId, long roleId, long orgId, IDbConnection con, 
        IDbTransaction trn)
    {
        // The insert only takes place when no identical user, role and organization row exists. A
        // repeated call with the same three values leaves a single row and raises no error.
        await con.QueryAsync($@"insert into rel_user_role_org (iduser,idrole,idorg) 
                      select {_db.Param("userId")}, {_db.Param("roleId")}, {_db.Param("orgId")} 
                      where NOT EXISTS 
                      (select 1 FROM rel_user_role_org WHERE iduser = {_db.Param("userId")} and idrole = {_db.Param("roleId")} and idorg = {_db.Param("orgId")})
                    ", new { userId, roleId, orgId }, transaction: trn);
    }

    private async Task CreateUserPrivateAsync(AppUser user, IDbConnection con, IDbTransaction trn)
    {
        DynamicParameters param = new DynamicParameters(user);
        // This output parameter receives the Id produced by the RETURNING clause and is read back
        // into user.Id after the insert.
        param.Add("Id", dbType: DbType.Int64, direction: ParameterDirection.Output);
        // The boolean flags are stored as 1 or 0 integers. UpdateUserAsync converts them the same
        // way.
        param.Add("EmailConfirmed", user.EmailConfirmed ? 1 : 0);
        param.Add("PhoneNumberConfirmed", user.PhoneNumberConfirmed ? 1 : 0);
        param.Add("TwoFactorEnabled", user.TwoFactorEnabled ? 1 : 0);
        await con.ExecuteAsync($@"INSERT INTO AppUsers (UserName, NormalizedUserName, Name, Identifier, Job, Email,
                    NormalizedEmail, EmailConfirmed, PasswordHash, SecurityStamp, PhoneNumber, PhoneNumberConfirmed, TwoFactorEnabled, PassDateChange)
                    VALUES ({_db.Param("UserName")}, {_db.Param("NormalizedUserName")}, {_db.Param("Name")}, {_db.Param("Identifier")}, {_db.Param("Job")}, {_db.Param("Email")},
                    {_db.Param("NormalizedEmail")}, {_db.Param("EmailConfirmed")}, {_db.Param("PasswordHash")}, {_db.Param("SecurityStamp")},
                    {_db.Param("PhoneNumber")}, {_db.Param("PhoneNumberConfirmed")}, {_db.Param("TwoFactorEnabled")}, {_db.Param("PassDateChange")})
                    {_db.Returning("Id")}", 
            param, transaction: trn);
        user.Id = param.Get<long>("Id");
    }        
        
    private async Task CreateAccessRequestAsync(AppUser user, IDbConnection con, IDbTransaction trn)
    {
        // The user object itself supplies the Id parameter, so it must already hold the generated
        // Id from CreateUserPrivateAsync.
        await con.ExecuteAsync($"INSERT INTO ORG_ACCESS_REQUEST (IDUSER) VALUES(" + _db.Param("Id") + ")", 
            user, transaction: trn);
    }
}
