/*
 * Backs the initial server setup. It checks database credentials for SQL Server, PostgreSQL or
 * Oracle on a connection of its own, and runs the database conversion. It reports which setup
 * steps are done: database reachable, SMTP saved, admin registered, admin email confirmed. It also
 * reads and stores the SMTP settings. Apart from TestConnection, which uses the model's
 * credentials, every query goes through the application's configured database via IDb, with a new
 * connection per call.
 */
using ComponentsCommon.Interfaces;
using ComponentsCommon.Services.Email;
using CrsWeb.Data;
using CrsWeb.Models.ServerSetup;
using CrsWeb.Services.CRS;
using Dapper;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.SqlClient;
using Npgsql;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.Data.Common;

namespace CrsWeb.Services.CRS
{
    public class ServerSetupService : IServerSetupService
    {
        private readonly IDb _db;
        private readonly DBConvert _dbConvert;
        private readonly ILogger<ServerSetupService> _logger;
        public ServerSetupService(IDb db
            , DBConvert dbConvert
            , ILogger<ServerSetupService> logger)
        {
            _db = db;
            _dbConvert = dbConvert;
            _logger = logger;
        }
        /// <summary>
        /// Returns true only if the credentials allow opening a connection and creating, writing,
        /// reading and dropping a table. Any failure is logged and returns false.
        /// </summary>
        public async Task<bool> TestConnection(DBSetupModel model)
        {
            bool bdCreated = false;            
            // Any type other than MS or PG, including an unset value, is treated as Oracle.
            DbConnection connection = model.Type switch
            {
                DBTypes.MS => new SqlConnection(GetConnectionString(model)),
                DBTypes.PG => new NpgsqlConnection(GetConnectionString(model)),
                _ => new OracleConnection(GetConnectionString(model))
            };
            try
            {                
                await connection.OpenAsync();
                // Using a throwaway TEST table proves write rights, not just login. If a TEST
                // table already exists, this CREATE fails and the result is false.
                await connection.ExecuteAsync("CREATE TABLE TEST(TESTCOL VARCHAR(4))");
                // Set right after the CREATE so that the catch drops the table only when this call
                // created it.
                bdCreated = true;
                await connection.ExecuteAsync("INSERT INTO TEST VALUES('TEST')");
                string? data = await connection.QueryFirstOrDefaultAsync<string>("SELECT TESTCOL FROM TEST");
                if (data != "TEST")
                {
                    // A value that does not read back still gets the table dropped before failure
                    // is reported.
                    await connection.ExecuteAsync("DROP TABLE TEST");
                    return false;
                }
                await connection.ExecuteAsync("DROP TABLE TEST");
                return true;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка перевірки доступу до бази");
                if (bdCreated)
                {
                    await connection.ExecuteAsync("DROP TABLE TEST");
                }
                return false;
            }
            finally
            {
                // Disposing in finally covers the success, mismatch and error paths alike.
                connection.Dispose();
            }
        }

        /// <summary>
        /// Uses each provider's own builder so that host, port, database and credentials end up in
        /// that provider's syntax. Any type other than MS or PG falls to the Oracle branch,
        /// matching TestConnection.
        /// </summary>
        public string GetConnectionString(DBSetupModel model)
        {
            switch (model.Type)
            {
                case DBTypes.MS:
                    SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder();
                    // SQL Server takes the port after a comma, for example host db1 and port 1433
                    // give "db1,1433".
                    sqlConnectionStringBuilder.DataSource = $"{model.HostName},{model.Port}";
                    sqlConnectionStringBuilder.UserID = model.UserName;
                    sqlConnectionStringBuilder.Password = model.UserPass;
                    sqlConnectionStringBuilder.InitialCatalog = model.DBName;
                    // Trusting the server certificate lets the connection open even when the
                    // certificate cannot be validated, such as a self-signed one.
                    sqlConnectionStringBuilder.TrustServerCertificate = true;      
                    return sqlConnectionStringBuilder.ConnectionString;
                case DBTypes.PG:
                    NpgsqlConnectionStringBuilder npgsqlConnectionStringBuilder = new NpgsqlConnectionStringBuilder();
                    npgsqlConnectionStringBuilder.Host = model.HostName;
                    npgsqlConnectionStringBuilder.Port = model.Port;
                    npgsqlConnectionStringBuilder.Database = model.DBName;
                    npgsqlConnectionStringBuilder.Username = model.UserName;
                    npgsqlConnectionStringBuilder.Password = model.UserPass;
                    return npgsqlConnectionStringBuilder.ConnectionString;
                default:
                    OracleConnectionStringBuilder oracleConnectionStringBuilder = new OracleConnectionStringBuilder();
                    // Oracle gets an easy-connect descriptor with DBName as the service, for
                    // example "db1:1521/ORCL".
                    oracleConnectionStringBuilder.DataSource = $"{model.HostName}:{model.Port}/{model.DBName}";
                    oracleConnectionStringBuilder.UserID = model.UserName;
                    oracleConnectionStringBuilder.Password = model.UserPass;
                    return oracleConnectionStringBuilder.ConnectionString;
            }
        }

        /// <summary>
        /// Delegates to the injected converter and returns its result unchanged.
        /// </summary>
        public async Task<Ardalis.Result.Result<string>> DBConvert()
        {
            var result = await _dbConvert.Convert();
            return result;
        }
        public async Task<long?> GetAdminId()
        {            
            using (IDbConnection con = await _db.ConnectAsync())
            {
                // The WHERE condition on R drops rows without a matching role, so only users whose
                // role has the normalized name ADMIN remain. With no ORDER BY, several admins give
                // no fixed one, and none gives null.
                long? id = await con.QueryFirstOrDefaultAsync<long?>($@"select U.ID from APPUSERS U
                                                            left join APPUSERROLES UR on U.ID = UR.USERID
                                                            left join APPROLES R on UR.ROLEID = R.ID
                                                            where R.NORMALIZEDNAME = {_db.Param("ROLE")}", new { role = "ADMIN" });
                return id;
            }
        }
        public async Task<string?> GetAdminUserName()
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                // Same lookup as GetAdminId, returning the user name instead of the id.
                string? name = await con.QueryFirstOrDefaultAsync<string?>($@"select U.USERNAME from APPUSERS U
                                                            left join APPUSERROLES UR on U.ID = UR.USERID
                                                            left join APPROLES R on UR.ROLEID = R.ID
                                                            where R.NORMALIZEDNAME = {_db.Param("ROLE")}", new { role = "ADMIN" });
                return name;
            }
        }
        /// <summary>
        /// The database counts as configured only when serversettings.json exists in the current
        /// working directory and a query on APPVERSION runs. The count itself is ignored. Any
        /// error, such as no connection or a missing table, means false.
        /// </summary>
        public async Task<bool> IsDBConfig()
        {
            if (File.Exists(Path.Combine(Directory.GetCurrentDirectory(), "serversettings.json")))
            {
                try
                {
                    using (IDbConnection con = await _db.ConnectAsync())
                    {
                        await con.ExecuteScalarAsync<long>("SELECT COUNT(*) FROM APPVERSION");
                        return true;
                    }
                }
                catch { }
            }
            return false;
        }
        /// <summary>
        /// Relies on GetSmtpConfig returning null both when the SMTP table has no row and when
        /// reading fails.
        /// </summary>
        public async Task<bool> IsSMTPConfig()
        {
            EmailConfiguration? result = await GetSmtpConfig();
            return result != null;
        }
        public async Task<bool> IsAdminRegistered()
        {
            // Registration is judged only by an admin-role user existing, via the same query as
            // GetAdminId.
            long? id = await GetAdminId();
            return id != null;
        }
        public async Task<bool> IsEmailConfirmed()
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                bool? res = await con.QueryFirstOrDefaultAsync<bool?>($@"select U.EMAILCONFIRMED from APPUSERS U
                                                            left join APPUSERROLES UR on U.ID = UR.USERID
                                                            left join APPROLES R on UR.ROLEID = R.ID
                                                            where R.NORMALIZEDNAME = {_db.Param("ROLE")}", new { role = "ADMIN" });
                // No admin row gives null, which counts as not confirmed.
                if (res == null)
                {
                    return false;
                }
                else
                {
                    return res.Value;
                }
            }
        }
        public async Task TruncateUsers()
        {
            using (IDbConnection con = await _db.ConnectAsync())
            {
                // Removes every row from APPUSERS; there is no filter.
                await con.ExecuteAsync($@"DELETE FROM APPUSERS");
            }
        }
        public async Task<EmailConfiguration?> GetSmtpConfig()
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    // Dapper multi-mapping: columns before SENDER fill EmailConfiguration through
                    // the aliases. SENDER arrives as the second value, s, and becomes the From
                    // address under a fixed display name. Only the first row is used, and any
                    // error returns null.
                    return (await con.QueryAsync<EmailConfiguration, string, EmailConfiguration>(
                        $@"SELECT
                            SERVER AS SmtpServer,
                            PORT AS SmtpPort,
                            USESSL AS SmtpUseSsl,
                            USERNAME AS SmtpUsername,
                            PASSWORD AS SmtpPassword,
                            SENDER
                            FROM SMTP",
                        (c, s) => { c.From = new EmailAddress { Name = "СОТА CRS", Address = s }; return c; },
                        splitOn: "SENDER" // обязательно сдвинуть на последнюю колонку (инач будет задвоение)
                    )).FirstOrDefault();
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Keeps the SMTP settings as one row: inserts when the table is empty, otherwise updates.
        /// The UPDATE has no WHERE, so it overwrites every row. Failures are logged and come back
        /// as an Error result rather than an exception.
        /// </summary>
        public async Task<Ardalis.Result.Result> SaveSmtpConfig(EmailConfiguration config)
        {
            try
            {
                using (IDbConnection con = await _db.ConnectAsync())
                {
                    // Parameters start from the top-level properties of config. The sender address
                    // is added separately under the name "Address", which is what
                    // nameof(config.From.Address) yields, because it sits inside From.
                    DynamicParameters param = new DynamicParameters(config);
                    param.Add(nameof(config.From.Address), config.From.Address);
                    // Overrides the SmtpUseSsl parameter with a number for the USESSL column: 1
                    // unless the value is false, then 0.
                    param.Add(nameof(config.SmtpUseSsl), config.SmtpUseSsl != false ? 1 : 0);
                    // The row count decides between INSERT and UPDATE, so a first save creates the
                    // row and later saves replace it.
                    int count = await con.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM SMTP");
                    if (count == 0)
                    {
                        var query = $@"INSERT INTO SMTP (SERVER, PORT, USESSL, USERNAME, PASSWORD, SENDER)
                                    VALUES({_db.Param(nameof(config.SmtpServer))}, {_db.Param(nameof(config.SmtpPort))}, {_db.Param(nameof(config.SmtpUseSsl))},
                                    {_db.Param(nameof(config.SmtpUsername))}, {_db.Param(nameof(config.SmtpPassword))}, {_db.Param(nameof(config.From.Address))})";
                        await con.ExecuteAsync(query, param);
                    }
                    else
                    {
                        await con.ExecuteAsync($@"UPDATE SMTP SET
                                                SERVER = {_db.Param(nameof(config.SmtpServer))},
                                                PORT = {_db.Param(nameof(config.SmtpPort))},
                                                USESSL = {_db.Param(nameof(config.SmtpUseSsl))},
                                                USERNAME = {_db.Param(nameof(config.SmtpUsername))},
                                                PASSWORD = {_db.Param(nameof(config.SmtpPassword))},
                                                SENDER = {_db.Param(nameof(config.From.Address))}
                                        ", param);
                    }
                    return Ardalis.Result.Result.Success();
                }
            }
            catch(Exception ex)
            {
                _logger.LogError(ex, "Помилка збереження SMTP конфігурації");
                return Ardalis.Result.Result.Error("Помилка збереження SMTP конфігурації");
            }
        }
    }
}
