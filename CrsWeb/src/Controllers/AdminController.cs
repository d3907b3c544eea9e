/*
 * Serves the administrator area: SMTP settings, organisations, their child organisations and user
 * accounts, each shown as a page or a partial view. Every action first compares the signed-in user
 * name with the admin name from the server setup service and answers 404 on a mismatch.
 * Organisation data comes from the org store, scoped by the user code of the current context
 * returned by Current() or RefreshCurrent(). That context's organisation list also supplies the
 * licence summaries shown in the lists and on the edit page. Reference-book dropdowns are loaded
 * by GetLists, which each organisation page calls before rendering its view.
 */
using Ardalis.Result;
using ComponentsCommon.Extensions;
using ComponentsCommon.Services.RefBook;
using CrsWeb.Models;
using CrsWeb.Models.Org;
using CrsWeb.Models.ServerSetup;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CrsWeb.Models.RefBook;

namespace CrsWeb.Controllers
{
    /// <summary>
    /// The attribute turns away anonymous requests, so the per-action checks below only have to
    /// separate the admin from other signed-in users.
    /// </summary>
    [Authorize]
    public class AdminController : Controller
    {
        private readonly IRefBookStore _refBookStore;
        private readonly IOrgStore _orgStore;
        private readonly UserManager<AppUser> _userManager;
        private readonly IServerSetupService _serverSetupService;
        private readonly ILicenceManager _licenceManager;
        private readonly IConfiguration _configuration;

        /// <summary>
        /// All six dependencies come from the container and are only stored here, so the controller
        /// holds no state between requests.
        /// </summary>
        public AdminController(IRefBookStore refBookStore, IOrgStore orgStore, UserManager<AppUser> userManager,
            IServerSetupService serverSetupService, ILicenceManager licenceManager, IConfiguration configuration)
        {
            _refBookStore = refBookStore;
            _orgStore = orgStore;
            _userManager = userManager;
            _serverSetupService = serverSetupService;
            _licenceManager = licenceManager;
            _configuration = configuration;
        }

        public async Task<IActionResult> Index()
        {
            // Only the user whose name matches the configured admin user name gets past this
            // check; any other authenticated user gets 404, which hides that the page exists. The
            // same guard opens every action below.
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }

            // With no stored SMTP configuration the view is rendered without a model, and the grid
            // flags below are not set in ViewBag.
            var smtpConfig = await _serverSetupService.GetSmtpConfig();
            if (smtpConfig != null)
            {
                var model = new SMTPSetupModel();
                model.Server = smtpConfig.SmtpServer;
                model.Port = smtpConfig.SmtpPort;
                model.SSL = smtpConfig.SmtpUseSsl == true;
                model.UserName = smtpConfig.SmtpUsername;
                model.Sender = smtpConfig.From.Address;
                model.Password = smtpConfig.SmtpPassword;

                // A missing or empty cookie means grid mode is on; any value other than the exact
                // string "true" turns it off.
                if (string.IsNullOrEmpty(Request.Cookies["isGrid"]))
                {
                    ViewBag.isGrid = true;
                }
                else { ViewBag.isGrid = Request.Cookies["isGrid"] == "true" ? true : false; }
                if (string.IsNullOrEmpty(Request.Cookies["isUserGrid"]))
                {
                    ViewBag.isUserGrid = true;
                }
                else { ViewBag.isUserGrid = Request.Cookies["isUserGrid"] == "true" ? true : false; }
                return View(model);
            }

            return View();
        }

        public async Task<IActionResult> Users(string search)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }

            List<OrgUserViewModel> users;
            // A null, empty or whitespace-only search returns every user instead of running a
            // search.
            if (string.IsNullOrWhiteSpace(search))
            {
                users = await _orgStore.GetUsersAsync();
            }
            else
            {
                users = await _orgStore.GetUsersSearchAsync(search);
            }
            return PartialView("_users", users);
        }

        public async Task<IActionResult> Orgs(string search, long? parentId = null)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }

            // The context provides the user code that scopes the org queries and the organisation
            // list used to read licences.
            BratavexContext ctx = await this.Current();
            List<OrgViewModel> orgs;
            if (!string.IsNullOrWhiteSpace(search))
            {
                orgs = await _orgStore.GetOrgsSearchInfoListAsync(ctx.UserCode, search, parentId);
            }
            else
            {
                orgs = await _orgStore.GetOrgsInfoListAsync(ctx.UserCode, parentId);
            }
            // The setting defaults to false when absent, but licence labels are added only for the
            // top-level list, with no parentId, whichever value it has.
            var isCloud = _configuration.GetValue<bool>("App:IsCloud", false);
            if (isCloud || !parentId.HasValue)
            {
                if (!parentId.HasValue)
                {
                    foreach (var org in orgs)
                    {
                        // Organisations are matched by Code; an org with no match in the context
                        // keeps the Licence and LicenceEnd values the store returned.
                        var cloudOrg = ctx.Orgs.Where(o => o.Code == org.Code).FirstOrDefault();
                        if (cloudOrg != null)
                        {
                            if (cloudOrg.Licences.Count == 0)
                            {
                                org.Licence = "Не активована";
                            }
                            else
                            {
                                org.Licence = "Активована";
                                // The shown end date is the latest of all licence end dates, e.g.
                                // licences ending on two different days show the later one.
                                org.LicenceEnd = cloudOrg.Licences.Max(l => l.LicDateEnd).ToShortDateString();
                            }
                        }                        
                    }
                }
            }
            return PartialView("_orgs", orgs);
        }

        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SaveSmtp(SMTPSetupModel model)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }

            // Invalid input is not saved and gets a JSON reply with code -1 and an error message,
            // so the caller tells failure from success by the code.
            if (ModelState.IsValid)
            {
                var config = new ComponentsCommon.Services.Email.EmailConfiguration();

                // The sender display name is fixed here; only the sender address comes from the
                // form.
                config = new ComponentsCommon.Services.Email.EmailConfiguration
                {
                    SmtpServer = model.Server,
                    SmtpPort = model.Port,
                    SmtpUseSsl = model.SSL,
                    SmtpUsername = model.UserName,
                    SmtpPassword = model.Password,
                    From = new ComponentsCommon.Services.Email.EmailAddress
                    {
                        Name = "СОТА CRS",
                        Address = model.Sender
                    }
                };
                // The service result is wrapped as JSON without inspecting it.
                var result = await _serverSetupService.SaveSmtpConfig(config);
                return new Components.Utility.JsonResponse(result);
            }
            return new Components.Utility.JsonResponse(-1, "Помилка збереженння. Дані невалідні.", null);
        }

        public async Task<IActionResult> OrgMain(long id)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }

            // Same cookie rule as in Index: missing or empty means grid mode on.
            if (string.IsNullOrEmpty(Request.Cookies["isGrid"]))
            {
                ViewBag.isGrid = true;
            }
            else { ViewBag.isGrid = Request.Cookies["isGrid"] == "true" ? true : false; }

            OrgModel model;
            // Id 0 opens an empty form; one blank name and one blank address are seeded so the
            // view has a row for each, and residency defaults to UA.
            if (id == 0)
            {
                model = new OrgModel()
                {
                    Residency = CrsWeb.Models.Doc.CrsCountryCode.UA.ToString(),
                    Names = new List<OrgName> { new OrgName() },
                    Addresses = new List<Address> { new Address() }
                };
            }
            else
            {
                BratavexContext ctx = await this.Current();
                // The lookup is scoped to the current user code, so an org outside that scope
                // comes back null and gets 404.
                model = await _orgStore.GetOrgAsync(id, ctx.UserCode);
                if (model == null)
                {
                    return NotFound();
                }
                // Fills the licence status, type and end date in ViewBag for the edit page.
                GetLicence(ctx, model.Code);
            }
            await GetLists();
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> OrgMain(long? id, OrgModel model)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }
            if (string.IsNullOrEmpty(Request.Cookies["isGrid"]))
            {
                ViewBag.isGrid = true;
            }
            else { ViewBag.isGrid = Request.Cookies["isGrid"] == "true" ? true : false; }

            BratavexContext ctx = await this.Current();
            if (ModelState.IsValid)
            {
                // The org's main name is copied from the first entry in Names, so a valid post
                // must contain at least one name.
                model.Name = model.Names[0].Name;
                // Code 0 marks a new organisation; any other value is an update of that code.
                if (model.Code == 0)
                {
                    // Token check for a new org passes 0 as the org code, while the update branch
                    // passes the org's own code.
                    if (!await _orgStore.ValidateTokenAsync(0, model.ApiKey))
                    {
                        ModelState.AddModelError("ApiKey", "Поточний токен вже використовується, згенеруйте будь ласка ще один.");
                        await GetLists();
                        return View(model);
                    }

                    // Creation is expected to write the new code back into the model; a code still
                    // 0 afterwards is treated as failure.
                    await _orgStore.CreateOrgAsync(model, ctx.UserCode);
                    if (model.Code == 0)
                    {
                        return BadRequest();
                    }
                }
                else
                {
                    if (!await _orgStore.ValidateTokenAsync(model.Code, model.ApiKey))
                    {
                        ModelState.AddModelError("ApiKey", "Поточний токен вже використовується, згенеруйте будь ласка ще один.");
                        await GetLists();
                        return View(model);
                    }
                    // The store returns 0 when nothing was updated.
                    var result = await _orgStore.UpdateOrgAsync(ctx.UserCode, model);
                    if (result == 0)
                    {
                        return BadRequest();
                    }
                }
                ViewBag.addNotice = Components.HtmlHelpers.HtmlHelpers.GetNotice(this, Components.HtmlHelpers.Notice.Success, "Дані збережено");
            }

            // The context is reloaded after saving so a newly created org can be found in it for
            // the licence lookup. An invalid form also reaches here and is redisplayed with its
            // errors, lists and licence data.
            ctx = await this.RefreshCurrent();
            if(model.Code != 0) { GetLicence(ctx, model.Code); }
            await GetLists();
            return View(model);
        }

        public async Task<ActionResult> OrgPFU(long id, long? parentId)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }

            OrgModel model = new OrgModel();
            if (id == 0)
            {
                // A new child organisation can only be created under a parent, so id 0 without
                // parentId is 404.
                if (!parentId.HasValue)
                {
                    return NotFound();
                }
                model = new OrgModel()
                {
                    ParentId = parentId,
                    Residency = CrsWeb.Models.Doc.CrsCountryCode.UA.ToString(),
                    Names = new List<OrgName> { new OrgName() },
                    IdentNums = new List<IdentNum> { new IdentNum() { Country = CrsWeb.Models.Doc.CrsCountryCode.UA.ToString() } },
                    Addresses = new List<Address> { new Address() }
                };
            }
            else
            {
                BratavexContext ctx = await this.Current();
                // The final argument false and parentId are passed to the store lookup; a result
                // without a ParentId is not a child org and is rejected.
                model = await _orgStore.GetOrgAsync(id, ctx.UserCode, parentId, false);
                if (model == null || !model.ParentId.HasValue)
                {
                    return NotFound();
                }
            }
            // The parent's name is loaded through the one-argument overload, which takes no user
            // code.
            ViewBag.ParentOrgName = (await _orgStore.GetOrgAsync(model.ParentId.Value)).Name;

            await GetLists();
            return View(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> OrgPFU(long id, long? parentId, OrgModel model)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }
            BratavexContext ctx;
            // Unlike OrgMain, this post does not check the API token before creating or updating.
            if (ModelState.IsValid)
            {
                model.Name = model.Names[0].Name;
                ctx = await this.Current();
                if (model.Code == 0)
                {
                    await _orgStore.CreateOrgAsync(model, ctx.UserCode);
                    if (model.Code == 0)
                    {
                        return BadRequest();
                    }
                    // Set only after a successful create, so the view can tell that a new child
                    // was just added and under which parent.
                    ViewData["resultedOrgParentId"] = model.ParentId;
                }
                else
                {
                    long result = await _orgStore.UpdateOrgAsync(ctx.UserCode, model);
                    if (result == 0)
                    {
                        return BadRequest();
                    }
                }
                ViewBag.addNotice = Components.HtmlHelpers.HtmlHelpers.GetNotice(this, Components.HtmlHelpers.Notice.Success, "Дані збережено");
            }
            // Needs ParentId in the posted model; reading Value on an empty nullable throws
            // InvalidOperationException. Invalid forms also reach this point and are redisplayed.
            ViewBag.ParentOrgName = (await _orgStore.GetOrgAsync(model.ParentId.Value)).Name;

            await GetLists();
            return View(model);
        }

        public async Task<IActionResult> OrgUser(long id)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }
            OrgUserModel model = new OrgUserModel();
            // Id 0 gives an empty user with the org tree for id 0; otherwise the user's details
            // are loaded along with the org tree built for that user's id.
            if (id != 0)
            {
                AppUser user = await _userManager.FindByIdAsync(id.ToString());
                model = new OrgUserModel
                {
                    Id = user.Id,
                    Name = user.Name,
                    Email = user.Email,
                    Orgs = await _orgStore.GetOrgsTreeAsync(id)
                };
            }
            else
            {
                model.Orgs = await _orgStore.GetOrgsTreeAsync(0);
            }
            return PartialView(model);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> OrgUser(OrgUserModel model)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                return NotFound();
            }
            // An existing user may be saved without entering a password, so the Password
            // validation error is dropped for edits.
            if (model.Id != 0)
            {
                ModelState.Remove("Password");
            }
            // Every failure path re-renders the partial with the org tree reloaded, because the
            // tree is not posted back with the form.
            if (!ModelState.IsValid)
            {
                model.Orgs = await _orgStore.GetOrgsTreeAsync(model.Id);
                return PartialView(model);
            }

            if (model.Id == 0)
            {
                // The email doubles as the login name.
                var user = new AppUser()
                {
                    Name = model.Name,
                    UserName = model.Email,
                    Email = model.Email
                };
                // The uniqueness check gets the id 0 here and the stored user id when editing.
                if (!_orgStore.CheckEmailUnique(model.Email, model.Id).Result)
                {
                    ModelState.AddModelError("Email", $"Email {model.Email} вже зарезервований.");
                    model.Orgs = await _orgStore.GetOrgsTreeAsync(0);
                    return PartialView(model);
                }
                IdentityResult result;
                result = await _userManager.CreateAsync(user, model.Password);
                if (!result.Succeeded)
                {
                    foreach (IdentityError e in result.Errors)
                    {
                        // Identity error texts are shown as general model errors, with one word in
                        // each description replaced by another before display.
                        ModelState.AddModelError(string.Empty, e.Description.Replace("Телефон", "Логін"));
                    }
                    model.Orgs = await _orgStore.GetOrgsTreeAsync(0);
                    return PartialView(model);
                }

                // The created user is fetched again by name (the email) to get its id for saving
                // org access.
                user = await _userManager.FindByNameAsync(model.Email);
                // Writes the org access selections from the form for this user.
                await _orgStore.UpdateUserOrgsAsync(user.Id, model.Access);
            }
            else
            {
                // Editing changes name, login and email together, keeping login equal to email.
                AppUser user = await _userManager.FindByIdAsync(model.Id.ToString());
                user.Name = model.Name;
                user.UserName = model.Email;
                user.Email = model.Email;
                if (!_orgStore.CheckEmailUnique(model.Email, user.Id).Result)
                {
                    ModelState.AddModelError("Email", $"Email {model.Email} вже зарезервований.");
                    model.Orgs = await _orgStore.GetOrgsTreeAsync(model.Id);
                    return PartialView(model);
                }
                IdentityResult result;                
                result = await _userManager.UpdateAsync(user);
                if (!result.Succeeded)
                {
                    foreach (IdentityError e in result.Errors)
                    {
                        ModelState.AddModelError(string.Empty, e.Description.Replace("Телефон", "Логін"));
                    }
                    model.Orgs = await _orgStore.GetOrgsTreeAsync(model.Id);
                    return PartialView(model);
                }
                await _orgStore.UpdateUserOrgsAsync(user.Id, model.Access);
            }
            // Success returns JSON with code 0 rather than the partial view, so the client can
            // tell a saved form from one returned with errors.
            return new Components.Utility.JsonResponse(0, null, null);
        }

        [HttpPost]
        public async Task<JsonResult> GetUsers(Components.HtmlHelpers.DataTablesRequest state)
        {
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name != await _serverSetupService.GetAdminUserName())
            {
                // Non-admins get an empty table response instead of 404, since the DataTables
                // client expects JSON.
                return new Components.Utility.JsonResponse(state.response(null, 0, 0));
            }

            // All users are loaded and the total count is sent with them; no paging or filtering
            // from the request is applied here.
            List<OrgUserViewModel> users = await _orgStore.GetUsersAsync();
            return new Components.Utility.JsonResponse(state.response(users, users.Count(), 0));
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task DeleteUser(long id)
        {
            // The check is reversed compared with the other actions: deletion only runs for the
            // admin, and every caller gets the same empty reply.
            if (HttpContext.User.Identity.IsAuthenticated && HttpContext.User.Identity.Name == await _serverSetupService.GetAdminUserName())
            {
                AppUser user = await _userManager.FindByIdAsync(id.ToString());
                // An unknown id is ignored, and the Identity result of the delete is not checked.
                if (user != null)
                {
                    await _userManager.DeleteAsync(user);
                }
            }
        }

        /// <summary>
        /// Fills the two reference-book dropdowns used by the organisation forms.
        /// </summary>
        private async Task GetLists()
        {
            var listTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXNAMES, true);
            // Keeps only rows with a CHARCODE entry that differs from OECD201, so that code, and
            // rows with no CHARCODE, never appear as a name type. Each item shows the code
            // followed by the name.
            ViewBag.ListNamesTypes = listTypes.Where(x => x.Any(d => d.Key == "CHARCODE" && d.Value.ToString() != "OECD201")).Select(i => new SelectListItem { Value = i["CHARCODE"].ToString(), Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString() });
            listTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXADDRESSES, true);
            // The address list starts with a placeholder item whose value is "0", so an unchosen
            // address type posts as "0".
            ViewBag.ListAddressTypes = new List<SelectListItem> { new SelectListItem { Value = "0", Text = "Оберіть..." } };
            // ViewBag is dynamic, so AddRange here is resolved at run time on the List created
            // just above.
            ViewBag.ListAddressTypes.AddRange(listTypes.Select(i => new SelectListItem { Value = i["CHARCODE"].ToString(), Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString() }));
        }
        /// <summary>
        /// Puts a licence summary for one organisation into ViewBag, taken from the context's org
        /// list. A missing org and an org with no licences both show the same not-activated status
        /// with dashes.
        /// </summary>
        void GetLicence(BratavexContext ctx, long orgCode)
        {
            var org = ctx.Orgs.Where(o => o.Code == orgCode).FirstOrDefault();
            if (org != null)
            {
                if (org.Licences.Count == 0)
                {
                    ViewBag.LicenceStatus = "Не активовано";
                    ViewBag.LicenceType = "-";
                    ViewBag.LicenceEndDate = "-";
                    return;
                }
                // Sorting by Module first picks the licence with the lowest module value and only
                // then the latest end date, e.g. module 1 ending in one year wins over module 2
                // ending in five.
                var licence = org.Licences.OrderBy(l => l.Module).ThenByDescending(l => l.LicDateEnd).FirstOrDefault();
                ViewBag.LicenceStatus = "Активовано"; ;
                // The shown type is the description text of the licence's module, read through
                // GetDescription.
                ViewBag.LicenceType = licence.Module.GetDescription<CrsWeb.Services.CRS.Licence.PriceListModule>();
                ViewBag.LicenceEndDate = licence.LicDateEnd.ToShortDateString();
                return;
            }
            ViewBag.LicenceStatus = "Не активовано";
            ViewBag.LicenceType = "-";
            ViewBag.LicenceEndDate = "-";
            return;
        }

    }
}
