/*
 * Registers a per-request IDb chosen by the configured engine kind, and the DBConvert schema
 * deployer that uses it. For PostgreSQL cloud setups, a decrypted cookie value redirects the
 * default connection to a per-organisation database; every other case gets a plain instance for
 * the configured engine.
 */
using ComponentsCommon.Interfaces;
using ComponentsCommon.Utility;
using ComponentsMs;
using ComponentsOra;
using ComponentsPg;
using Npgsql;

namespace CrsWeb.Data
{
    public static class DbExtensions
    {
        public static void AddDb(this IServiceCollection services, IConfiguration configuration)
        {
            // Scoped, so the cookie is read per request and each request can get its own tenant
            // database.
            services.AddScoped<IDb>((sp) =>
            {
                // Any kind not matched below falls to the default branch and gets a NoneDb.
                var dbkind = configuration.GetValue<RDBMS>("DbKind");
                switch (dbkind)
                {
                    case RDBMS.PG:
                        // For cloud tenants, the encrypted "edrpou" cookie selects the
                        // organisation database "org_<value>".
                        if (configuration.GetValue<bool>("App:IsCloud", false) &&
                            sp.GetService(typeof(IHttpContextAccessor)) is IHttpContextAccessor httpcntxtacc && httpcntxtacc.HttpContext != null)
                        {
                            var cookies = httpcntxtacc.HttpContext.Request.Cookies;
                            var edrpou = cookies["edrpou"];
                            if (!string.IsNullOrEmpty(edrpou))
                            {
                                // If decryption throws, the exception is swallowed and control
                                // falls through to the plain PgDb below, so a bad cookie yields
                                // the configured database rather than an error.
                                try
                                {
                                    edrpou = CryptoHelpers.DecryptStringAES(edrpou, configuration.GetValue<string>("App:AESEncryptionKey"));
                                    // Only DefaultConnection is redirected, for example a value
                                    // 12345678 gives database "org_12345678"; other connection
                                    // names keep their configured databases.
                                    if (!string.IsNullOrEmpty(edrpou))
                                        return new PgDb<DbConnectionName>(configuration, (type, builder) =>
                                        {
                                            // переопреділяємо строку з'єднання з визначеною Базою даних
                                            if (type == DbConnectionName.DefaultConnection)
                                                builder.Database = "org_" + edrpou;
                                        });
                                }
                                catch { }
                            }
                        }
                        // Reached when not in cloud mode, with no HTTP context, with no cookie, or
                        // when decryption fails or yields empty.
                        return new PgDb<DbConnectionName>(configuration, null);
                    // Both Oracle variants share one implementation.
                    case RDBMS.ORA19:
                    case RDBMS.ORA:
                        return new OraDbExt<DbConnectionName>(configuration);
                    case RDBMS.MS:
                        return new MsDb<DbConnectionName>(configuration);
                    default:
                        return new NoneDb();
                }
            });
            // Also scoped, so within a request DBConvert receives the same tenant-selected IDb.
            services.AddScoped<DBConvert>();
        }
    }
}
