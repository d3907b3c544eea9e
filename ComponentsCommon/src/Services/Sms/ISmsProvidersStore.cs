/*
 * Storage contract for the SMS provider catalogue and for per-organization provider settings,
 * including lookup, add-or-update, delete and the default provider id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ComponentsCommon.Services.Sms;

public interface ISmsProvidersStore
{
    Task<IEnumerable<SmsProviderModel>> GetProvidersAsync();
    Task<SmsProviderModel> GetProviderAsync(SmsProvider provider);
    Task<IEnumerable<OrgSmsProviderViewModel>> GetOrgProvidersDataAsync(long org);
    Task<OrgSmsProviderViewModel> GetOrgProviderDataAsync(long org, long id);
    /// <summary>
    /// A nullable id means there can be no default.
    /// </summary>
    Task<int?> GetDefaultOrgProviderIdAsync(long id);

    Task<OrgSmsProviderViewModel> AddOrUpdateOrgProviderAsync(OrgSmsProviderViewModel provider);

    /// <summary>
    /// Returns an int count rather than a Result.
    /// </summary>
    Task<int> DeleteOrgProviderAsync(long id, long org);
}
