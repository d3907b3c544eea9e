/*
 * Stores and reads per-organisation SMS provider accounts, plus a catalogue of available providers
 * read from HBSMSPROVIDERS. OrgSmsProviderModel carries an account's credentials and validation
 * rules and can encrypt or decrypt its login and password with a key. SmsProvidersStore decrypts
 * on every account read and encrypts just before every write, using the key from SmsConfiguration.
 * The provider catalogue is cached per store instance after its first non-empty read. Saving an
 * account as default first clears the flag on all of the organisation's accounts, and the first
 * account added for an organisation always becomes its default.
 */
using ComponentsCommon.Resources;
using ComponentsCommon.Validation.Attributes;
using Dapper;
using FoolProof.Core;
using System.ComponentModel.DataAnnotations;
using ComponentsCommon.Utility;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using ComponentsCommon.Interfaces;

namespace ComponentsCommon.Services.Sms
{
    public class OrgSmsProviderModel
    {
        public int Id { get; set; }

        [RequiredLocalized]
        public SmsProvider Provider { get; set; }

        [RequiredLocalized]
        public long IdOrg { get; set; }

        [Display(Name = "serviceDefault", ResourceType = typeof(Resources.Sms))]
        public bool IsDefault { get; set; }

        [RequiredLocalized]
        [StringLength(200, MinimumLength = 6)]
        [Display(Name = "loginOrToken", ResourceType = typeof(Resources.Sms))]
        [RequiredIf("Id", 0, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "RequiredAttribute")]
        public string? Login { get; set; }

        /// <summary>
        /// Required only when Provider is Atompark. On update, a null Password keeps the stored
        /// password, as handled in AddOrUpdateOrgProviderAsync.
        /// </summary>
        [Display(Name = "passwordIfRequired", ResourceType = typeof(Resources.Sms))]
        [DataType(DataType.Password)]
        [StringLength(200, MinimumLength = 6)]
        [RequiredIf("Provider", SmsProvider.Atompark, ErrorMessageResourceType = typeof(ValidationMessages), ErrorMessageResourceName = "RequiredAttribute")]
        public string? Password { get; set; }

        [MaxLengthLocalized(200)]
        [Display(Name = "senderName", ResourceType = typeof(Resources.Sms))]
        [RequiredLocalized]
        public string? Sender { get; set; }

        /// <summary>
        /// With a null or empty key nothing changes, so the values are stored and read as given.
        /// Password is transformed only when non-empty, so an empty password stays empty. The
        /// method must run exactly once before a write, because a second call would encrypt the
        /// already encrypted text.
        /// </summary>
        public void EncryptFields(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                Login = Login.EncryptStringAES(key);

                if (!string.IsNullOrEmpty(Password))
                    Password = Password.EncryptStringAES(key);
            }
        }

        /// <summary>
        /// Reverses EncryptFields and needs the same key. With an empty key the values pass through
        /// untouched.
        /// </summary>
        public void DecryptFields(string key)
        {
            if (!string.IsNullOrEmpty(key))
            {
                Login = Login.DecryptStringAES(key);

                if (!string.IsNullOrEmpty(Password))
                    Password = Password.DecryptStringAES(key);
            }
        }
    }

    public class OrgSmsProviderViewModel : OrgSmsProviderModel
    {
        public string? Name { get; set; }

        public string? Description { get; set; }

        public string? Link { get; set; }
    }

    /// <summary>
    /// Надання інформації про провайдерів розсилання СМС
    /// </summary>
    public class SmsProvidersStore : ISmsProvidersStore
    {
        private readonly ILogger<SmsProvidersStore> _logger;
        private readonly Interfaces.IDb _db;
        private readonly SmsConfiguration _config;

        /// <summary>
        /// Holds the catalogue after the first read. An empty result is not treated as cached, so
        /// the table is queried again on the next call.
        /// </summary>
        private IEnumerable<SmsProviderModel>? _providers = null;

        public SmsProvidersStore(ILogger<SmsProvidersStore> logger, Interfaces.IDb db, IOptions<SmsConfiguration> config)
        {
            _logger = logger;
            _db = db;
            _config = config.Value;
        }

        public async Task<IEnumerable<SmsProviderModel>> GetProvidersAsync()
        {
            if (_providers == null || !_providers.Any())
            {
                using (var con = await _db.ConnectAsync())
                    _providers = await con.QueryAsync<SmsProviderModel>("SELECT PROVIDER, LINK, NAME, DESCRIPTION, APIURL FROM HBSMSPROVIDERS");
            }

            return _providers;
        }

        public async Task<SmsProviderModel?> GetProviderAsync(SmsProvider provider)
        {
            // Searches the cached catalogue and returns null when the provider isn't listed there.
            return (await GetProvidersAsync()).FirstOrDefault(p => p.Provider == provider);
        }

        public async Task<IEnumerable<OrgSmsProviderViewModel>> GetOrgProvidersDataAsync(long org)
        {

            using (var con = await _db.ConnectAsync())
            {
                // The LEFT JOIN keeps accounts whose provider has no catalogue row, leaving Name,
                // Description and Link null.
                var providers = await con.QueryAsync<OrgSmsProviderViewModel>($@"
                    SELECT
                        OMP.ID,
                        OMP.IDORG,
                        OMP.PROVIDER,
                        OMP.ISDEFAULT,
                        OMP.LOGIN,
                        OMP.PASSWORD,
                        OMP.SENDER,
                        MP.NAME,
                        MP.DESCRIPTION,
                        MP.LINK
                    FROM HBORGSMSPROVIDERS OMP
                    LEFT JOIN HBSMSPROVIDERS MP ON (MP.PROVIDER = OMP.PROVIDER)
                    WHERE IDORG = {_db.Param("org")}", new { org });

                // Dapper's default buffered query has already materialized the rows, so the
                // objects decrypted here are the same ones returned.
                foreach (OrgSmsProviderViewModel prov in providers)
                {
                    prov.DecryptFields(_config.EncryptionKey);
                }

                return providers;
            }
        }

        public async Task<OrgSmsProviderViewModel?> GetOrgProviderDataAsync(long org, long id)
        {
            using (var con = await _db.ConnectAsync())
            {
                // Returns null when no row matches and throws if more than one does. Filtering on
                // IdOrg as well means an id that belongs to another organisation yields null.
                OrgSmsProviderViewModel? result = await con.QuerySingleOrDefaultAsync<OrgSmsProviderViewModel>($@"
                    SELECT
                        OMP.ID,
                        OMP.IDORG,
                        OMP.PROVIDER,
                        OMP.ISDEFAULT,
                        OMP.LOGIN,
                        OMP.PASSWORD,
                        OMP.SENDER,
                        MP.DESCRIPTION,
                        MP.LINK 
                    FROM HBORGSMSPROVIDERS OMP
                    LEFT JOIN HBSMSPROVIDERS MP ON (MP.PROVIDER = OMP.PROVIDER)
                    WHERE OMP.IDORG = {_db.Param("org")} AND OMP.ID = {_db.Param("id")}", new { org, id });

                result?.DecryptFields(_config.EncryptionKey);

                return result;
            }
        }

        /// <summary>
        /// Returns null when the organisation has no default account, because the query
        /// reads a nullable int.
        /// </summary>
        public async Task<int?> GetDefaultOrgProviderIdAsync(long id)
        {

            // If more than one account is flagged as default, the first row returned is used.
            using (var con = await _db.ConnectAsync())
                return await con.QueryFirstOrDefaultAsync<int?>($@"
                    SELECT OMP.ID
                    FROM HBORGSMSPROVIDERS OMP
                    WHERE IDORG = {_db.Param("id")} AND OMP.ISDEFAULT = 1", new { id });
        }

        public async Task<OrgSmsProviderViewModel> AddOrUpdateOrgProviderAsync(OrgSmsProviderViewModel provider)
        {
            using (var con = await _db.ConnectAsync())
            {
                try
                {
                    // Clearing the flag first and then writing this row with IsDefault set leaves
                    // this account as the organisation's only default.
                    if (provider.IsDefault)
                    {
                        //Знімаемо з усіх позначку, що це провайдер по замовчуванню
                        await con.ExecuteAsync($@"UPDATE HBORGSMSPROVIDERS SET ISDEFAULT = 0 WHERE IDORG = {_db.Param("IdOrg")}", new { provider.IdOrg });
                    }

                    // A new account becomes the default when the caller asks for it or when the
                    // organisation has no accounts yet. For example, the first account added for
                    // an organisation is the default even if IsDefault came in false.
                    if (provider.Id == 0)
                    {
                        //Перевіряємо чи є вже якийсь провайдер, встановлюємо що це провайдер по замовчуванню якщо ще немає
                        provider.IsDefault = provider.IsDefault || !(await GetOrgProvidersDataAsync(provider.IdOrg)).Any();

                        provider.EncryptFields(_config.EncryptionKey);

                        // DynamicParameters built from the object exposes its public properties as
                        // parameters. The IsDefault added below replaces the bool with 1 or 0.
                        DynamicParameters param = new(provider);

                        param.Add("IsDefault", provider.IsDefault ? 1 : 0); //HACK для Firebird -> не розуміє регіональні установки в QUERYSCALAR

                        // The clause built by _db.Returning fills this output parameter, and its
                        // value is copied into provider.Id after the insert.
                        param.Add("Id", dbType: System.Data.DbType.Int32, direction: System.Data.ParameterDirection.Output);

                        await con.ExecuteAsync($@"INSERT INTO HBORGSMSPROVIDERS (Provider, IdOrg, IsDefault, Login, Password, Sender)
                                            VALUES (
                                                {_db.Param("Provider")}, 
                                                {_db.Param("IdOrg")},
                                                {_db.Param("IsDefault")},
                                                {_db.Param("Login")},
                                                {_db.Param("Password")},
                                                {_db.Param("Sender")})
                                            {_db.Returning("Id")}", param);

                        provider.Id = param.Get<int>("Id");
                    }
                    else
                    {
                        // A null Password means keep the stored one. The stored record is read
                        // back, which decrypts it, and both fields are then encrypted together
                        // with the new login. The account must exist for this organisation, or the
                        // dereference throws. An empty string is not null, so it is written as is.
                        if (provider.Password is null)
                        {
                            provider.Password = (await GetOrgProviderDataAsync(provider.IdOrg, provider.Id))!.Password;
                            provider.EncryptFields(_config.EncryptionKey);
                        }
                        else
                        {
                            provider.EncryptFields(_config.EncryptionKey);
                        }

                        DynamicParameters param = new(provider);

                        param.Add("IsDefault", provider.IsDefault ? 1 : 0); //HACK для Firebird -> не розуміє регіональні установки в QUERYSCALAR

                        // Matching on both Id and IdOrg means an id from another organisation
                        // updates no row and raises no error.
                        await con.ExecuteAsync($@"UPDATE HBORGSMSPROVIDERS SET
                                                Provider = {_db.Param("Provider")},
                                                IsDefault = {_db.Param("IsDefault")},
                                                Login = {_db.Param("Login")},
                                                Password = {_db.Param("Password")},
                                                Sender = {_db.Param("Sender")}
                                                WHERE Id = {_db.Param("Id")} AND IdOrg = {_db.Param("IdOrg")}", param);
                    }
                }
                catch (Exception ex)
                {
                    // Logs the organisation and provider without the credentials, then rethrows
                    // and keeps the original stack trace.
                    _logger.LogError(ex, "AddOrUpdateOrgProviderAsync {IdOrg}, {Provider}", provider.IdOrg, provider.Provider);
                    throw;
                }

                // When a key is configured, the returned object holds the encrypted Login and
                // Password, not the plain values passed in.
                return provider;
            }
        }

        public async Task<int> DeleteOrgProviderAsync(long id, long org)
        {
            // Returns the number of rows affected, which is 0 when the id doesn't exist or belongs
            // to another organisation.
            using (var con = await _db.ConnectAsync())
                return await con.ExecuteAsync($@"DELETE FROM HBORGSMSPROVIDERS WHERE ID = {_db.Param("id")} AND IDORG = {_db.Param("org")}", new { id, org });
        }
    }
}
