/*
 * Custom claim type names kept as constants, so code that writes claims and code that reads them
 * uses identical strings. They are short keys, unlike the URI names in ClaimTypes.
 */
using System.Security.Claims;

namespace ComponentsCommon.Services.Identity;
public static class CustomClaimsTypes
{
    public const string UserContext = "userContext";
    public const string FullName = "fullName";
    public const string Name = "name";
    public const string Job = "job";
    public const string Picture = "picture";
    public const string PortalCode = "portal";
    public const string PortalData = "portalData";
    public const string SiteType = "site";
    public const string KeySerial = "serial";
    /// <summary>
    /// These two names label flags that record a required user action.
    /// </summary>
    public const string NeedAcceptPrivacyPolicy = "needAcceptPrivacyPolicy";
    public const string NeedChangePassword = "needChangePassword";
    public const string Birthdate = "birthdate";
    public const string Edrpou = "edrpou";
    public const string Drfo = "drfo";
}
