/*
 * Current first tries the context cached in the session. If it is missing or belongs to another
 * user, Current loads the AppUser and copies the portal and serial claims onto it. Current(user)
 * then rebuilds the context: it queries the organisation store, merges roles, restores the last
 * chosen organisation from the "___ulo" cookie, applies licences and saves the result. If the
 * request is unauthenticated, the user cannot be found, or any step throws, the shared
 * PromoContext is returned instead. The remaining methods change the context or its organisations
 * and write it back to the session after each change, so the cached copy stays in step.
 */
using Components.Utility;
using ComponentsCommon.Utility;
using CrsWeb.Models;
using CrsWeb.Models.Org;
using CrsWeb.Services;
using CrsWeb.Services.CRS.Licence;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace CrsWeb.Utility
{
    /// <summary>
    /// Extension methods that keep the user's working context in the session under the
    /// "bratavexContext" key and rebuild it from the user and organisation stores when it is
    /// missing or belongs to another user.
    /// </summary>
    public static class ContextExtensions
    {
        /// <summary>
        /// This is a single shared instance. Current returns it by reference, RefreshCurrent
        /// detects it with ReferenceEquals, and Current(user) reuses its Org when a user has no
        /// organisations. LastPasswordChangedDate is fixed when the class is initialised.
        /// </summary>
        public static readonly BratavexContext PromoContext = new()
        {
            UserCode = 1,
            LastPasswordChangedDate = DateTime.Now,
            IsPrivatePolicyAccepted = true,
            Orgs = new List<BratavexContextOrg>()
            {
                new BratavexContextOrg(true)
                {
                    Code = 7,
                    Edrpou = "00000000",
                    Dept = string.Empty,
                    Name = "Демонстраційна установа",
                    Role = 2
                }
            }
        };

        public static async Task<BratavexContext> Current(this Controller ctr)
        {
            if (ctr.User.Identity.IsAuthenticated)
            {
                long userCode = ctr.User.GetUserId();
                var logger = ctr.HttpContext.RequestServices.GetService(typeof(ILogger<BratavexContext>)) as
                   ILogger<BratavexContext>;

                try
                {
                    var context = ctr.HttpContext.Session.Get<BratavexContext>("bratavexContext");
                    // Checking the user code stops a context cached for a different login in the
                    // same session from being reused.
                    if (context != null && context.UserCode == userCode)
                    {
                        return context;
                    }

                    try
                    {
                        var userStore = ctr.HttpContext.RequestServices.GetService(typeof(IUserStore<AppUser>)) as
                            IUserStore<AppUser>;

                        var user = await userStore.FindByIdAsync(userCode.ToString(), ctr.HttpContext.RequestAborted);
                        if (user != null)
                        {
                            // The portal, portalData and serial claims from the sign-in identity
                            // are copied onto the loaded user so that Current(user) puts them into
                            // the context. Other claim types are ignored, and if a type repeats,
                            // its last value wins.
                            if (ctr.User.Identity is ClaimsIdentity identity && identity.Claims != null)
                            {
                                foreach (var claim in identity.Claims)
                                {
                                    switch (claim.Type)
                                    {
                                        case "portal":
                                            user.PortalCode = claim.Value;
                                            break;
                                        case "portalData":
                                            user.PortalData = claim.Value;
                                            break;
                                        case "serial":
                                            user.KeySerial = claim.Value;
                                            break;

                                    }
                                }
                            }

                            // The scope attaches PortalCode and KeySerial to every log entry
                            // written while the context is rebuilt.
                            using (logger.BeginScope(new Dictionary<string, object>
                            {
                                ["PortalCode"] = user.PortalCode,
                                ["KeySerial"] = user.KeySerial
                            }))
                            {
                                logger.LogDebug("Відновлення даних користувача в сессії");
                                var resultContext = await ctr.Current(user);
                                return resultContext;


                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        logger.LogError(ex, "Помилка відновлення даних користувача в сесії");
                    }
                }
                catch (Exception ex)
                {
                    logger.LogError(ex, "Помилка отримання даних користувача з сесії");
                }
            }

            return PromoContext;
        }

        /// <summary>
        /// Builds a fresh context for the given user. The caller may pass userOrgs to skip the
        /// store query.
        /// </summary>
        public static async Task<BratavexContext> Current(this Controller ctr, AppUser user, List<UserOrgModel> userOrgs = null)
        {
            var context = new BratavexContext();
            context.SetUserCode(user.Id);
            context.SetPortalCode(user.PortalCode, user.PortalData);
            context.SetUserKey(user.KeySerial);
            context.SetUserKeyDrfo(UserHelpers.GetKeyLoginDrfo(user.UserName));
            // The stored password change date is used only when there is no portal code and
            // IsKeyLogin is false. Otherwise the date is set to one month before now. IsKeyLogin
            // is read after the key and DRFO setters above have run.
            context.SetLastPasswordChangedDate(string.IsNullOrEmpty(user.PortalCode) && !context.IsKeyLogin ? user.PassDateChange : DateTime.Now.AddMonths(-1));
            context.SetAcceptPrivatePolicy(user.IsPrivatePolicyAccepted);
            // The display name falls back to UserName when Name is empty.
            context.SetUserName(!string.IsNullOrEmpty(user.Name) ? user.Name : user.UserName);
            var orgStore =
                ctr.HttpContext.RequestServices.GetService(typeof(IOrgStore)) as
                    IOrgStore;

            if (userOrgs == null)
            {
                userOrgs = await orgStore.GetUserOrgs(user.Id);
            }

            var orgs = new List<BratavexContextOrg>();
            var orgRoles = new Dictionary<long, long>();
            // Each row becomes its own organisation entry. The name falls back to Edrpou and a
            // null Dept becomes an empty string, which matters for the cookie match in LastOrg.
            // PFU organisations cost one store call per row.
            foreach (var row in userOrgs)
            {
                string name = row.Edrpou;
                if (!string.IsNullOrEmpty(row.Name))
                {
                    name = row.Name;
                }

                var org = new BratavexContextOrg(
                    row.Code, row.Edrpou, !string.IsNullOrEmpty(row.Dept) ? row.Dept : string.Empty,
                    name);

                var orgsPfu = await orgStore.GetUserOrgsPFU(user.Id, row.Code);
                org.SetOrgs(orgsPfu.Select(a => new BratavexContextOrgPFU(a.Code, a.Dept)).ToList());
                org.SetIsBlocked(false);

                // orgRoles keeps the lowest IdRole seen so far per organisation code. For example,
                // rows with Code 5 and IdRole 3 then 1 give the first entry role 3 and the second
                // entry min(3,1)=1, and the map becomes 1. Earlier entries keep their earlier
                // role.
                if (!orgRoles.ContainsKey(org.Code))
                {
                    orgRoles.Add(org.Code, row.IdRole);
                }

                org.SetRole(orgRoles[org.Code] < row.IdRole ? orgRoles[org.Code] : row.IdRole);
                orgRoles[org.Code] = org.Role;
                orgs.Add(org);
            }

            context.SetOrgs(orgs);
            // Only real organisations get the last-org lookup and a licence call each. With none,
            // the context's only organisation is PromoContext's Org.
            if (context.Orgs.Count > 0)
            {
                context.SetOrg(LastOrg(ctr, context.Orgs));

                var licenceManager =
                ctr.HttpContext.RequestServices.GetService(typeof(ILicenceManager)) as
                    ILicenceManager;

                foreach (var org in context.Orgs)
                {
                    await licenceManager.SetOrgLicence(org, context);
                }
            }
            else
            {
                context.SetOrgs(new List<BratavexContextOrg>() { PromoContext.Org });
                context.SetOrg(context.Orgs[0]);
            }

            // Saving here lets the next Current call return this context straight from the
            // session.
            await ctr.HttpContext.Session.Set("bratavexContext", context);
            return context;
        }

        /// <summary>
        /// Forces a rebuild even when the session copy is valid. Portal code, portal data and key
        /// serial are carried over from the current context because they came from claims rather
        /// than the user store. A PromoContext is returned unchanged.
        /// </summary>
        public static async Task<BratavexContext> RefreshCurrent(this Controller ctr)
        {
            var ctx = await ctr.Current();
            if (ReferenceEquals(ctx, PromoContext))
            {
                return ctx;
            }

            var userStore = ctr.HttpContext.RequestServices.GetService(typeof(IUserStore<AppUser>)) as
                   IUserStore<AppUser>;

            var user = await userStore.FindByIdAsync(ctx.UserCode.ToString(), ctr.HttpContext.RequestAborted);

            user.PortalCode = ctx.PortalCode;
            user.PortalData = ctx.PortalData;
            user.KeySerial = ctx.UserKeySerial;
            var resultContext = await ctr.Current(user);
            return resultContext;
        }

        /// <summary>
        /// Pages over context.Orgs from index start for up to length entries. The i &lt; Count
        /// check stops at the end of the list, so a start past the end gives an empty list. Promo
        /// organisations are skipped, so fewer than length items may come back.
        /// </summary>
        public static async Task<List<BratavexContextOrgInfo>> GetOrgsInfo(this Controller ctr, BratavexContext context, int start, int length, bool reloadLicense = false)
        {
            var resources =
            ctr.HttpContext.RequestServices.GetService(typeof(ResourcesService)) as
                ResourcesService;

            var orgs = new List<BratavexContextOrgInfo>();
            for (int i = start; i < start + length && i < context.Orgs.Count; i++)
            {
                if (context.Orgs[i].IsPromo)
                {
                    continue;
                }

                try
                {
                    var licenceManager =
            ctr.HttpContext.RequestServices.GetService(typeof(ILicenceManager)) as
                ILicenceManager;

                    await licenceManager.SetOrgLicence(context.Orgs[i], context, reloadLicense);

                    var org = new BratavexContextOrgInfo(context.Orgs[i]);
                    // Role 1 maps to the "owner" resource, role 2 to "manager", and any other
                    // value to "userDefined".
                    switch (org.Role)
                    {
                        case 1:
                            org.RoleName = resources.Global["owner"];
                            break;
                        case 2:
                            org.RoleName = resources.Global["manager"];
                            break;
                        default:
                            org.RoleName = resources.Global["userDefined"];
                            break;
                    }

                    orgs.Add(org);
                }
                catch (Exception ex)
                {
                    var logger =
                    ctr.HttpContext.RequestServices.GetService(typeof(ILogger<BratavexContext>)) as
                        ILogger<BratavexContext>;
                    logger.LogError(context.Orgs[i], ex, "Помилка заповнення інформації по ліцензії");
                }
            }

            // The context is saved after the loop so any changes SetOrgLicence made to the
            // organisations persist in the session.
            await ctr.HttpContext.Session.Set("bratavexContext", context);
            return orgs;
        }

        public static async Task<BratavexContextOrg> GetOrg(this Controller ctr, long orgCode, bool reloadLicense = false)
        {
            var context = await ctr.Current();

            return await ctr.GetOrg(context, orgCode, reloadLicense);
        }

        /// <summary>
        /// An unknown orgCode returns null and leaves the session untouched. A found organisation
        /// has its licence set, and the context is saved.
        /// </summary>
        public static async Task<BratavexContextOrg> GetOrg(this Controller ctr, BratavexContext context, long orgCode, bool reloadLicense = false)
        {
            var org = context.GetOrg(orgCode);

            if (org != null)
            {
                var licenceManager =
                    ctr.HttpContext.RequestServices.GetService(typeof(ILicenceManager)) as
                        ILicenceManager;

                await licenceManager.SetOrgLicence(org, context, reloadLicense);
                await ctr.HttpContext.Session.Set("bratavexContext", context);
            }

            return org;
        }

        /// <summary>
        /// Selects the organisation, remembers it in the cookie and saves the context, in that
        /// order.
        /// </summary>
        public static async Task SetOrg(this Controller ctr, BratavexContext ctx, BratavexContextOrg org, bool updateVisitStat = false)
        {
            ctx.SetOrg(org);
            ctr.LastOrg(org);
            await ctr.HttpContext.Session.Set("bratavexContext", ctx);
        }


        /// <summary>
        /// The cookie value is Edrpou and Dept joined by "&amp;". For example, Edrpou "00000000"
        /// with an empty Dept gives "00000000&amp;".
        /// </summary>
        public static void LastOrg(this Controller ctr, BratavexContextOrg org)
        {
            ctr.Response.Cookies.Append("___ulo", org.Edrpou + "&" + org.Dept);
        }

        /// <summary>
        /// Відновлює останню обрану установу з кукі = Edrpou&Dept
        /// </summary>
        public static BratavexContextOrg LastOrg(this Controller ctr, List<BratavexContextOrg> orgs)
        {
            // orgs must be non-empty, because the first organisation is the default.
            BratavexContextOrg result = orgs[0];

            if (ctr.Request.Cookies["___ulo"] != null)
            {
                var lastOrgData = ctr.Request.Cookies["___ulo"].Split("&");
                // The value must split into exactly two parts, so a Dept that contains "&" never
                // matches and the first organisation is kept. Both parts are compared
                // case-insensitively.
                if (lastOrgData.Length == 2)
                {
                    foreach (var org in orgs)
                    {
                        if (string.Compare(org.Edrpou, lastOrgData[0], StringComparison.OrdinalIgnoreCase) == 0)
                        {
                            if (string.Compare(org.Dept, lastOrgData[1] ?? string.Empty, StringComparison.OrdinalIgnoreCase) == 0)
                            {
                                result = org;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                ctr.LastOrg(result);
            }

            return result;
        }

    }
}
