/*
 * SMS contract: validating phone numbers, formatting codes, listing organization providers and
 * sending messages through an organization, explicit credentials, or the system channel.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ComponentsCommon.Services.Sms;

public interface ISmsService
{
    bool ValidatePhoneNumber(string phone);
    string GetFormatedCode(string code);
    Task<IEnumerable<OrgSmsProviderViewModel>> GetOrgSmsProvidersAsync(long org);
    Task<SendSmsResult> SendSmsAsync(long org, string phone, string text, int? providerId = null);
    Task<SendSmsResult> SendSmsAsync(SmsProvider provider, string sender, string phone, string text, string login,
        string password);
    Task<SendSmsResult> SendSystemSmsAsync(string phone, string text, bool sendFormatedCode = true, bool backupAsMaster = false);
}

/// <summary>
/// No member has value zero, so default(SmsProvider) names no provider.
/// </summary>
public enum SmsProvider
{
    Atompark = 1,
    TurboSMS = 2
}
