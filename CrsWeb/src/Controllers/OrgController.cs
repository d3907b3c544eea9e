/*
 * Serves the organisation pages and AJAX endpoints: listing top-level organisations and their PFU
 * sub-organisations with licence status, loading, creating, updating and deleting them, checking
 * identifiers for uniqueness, activating licences, and, when App:IsCloud is set, managing the
 * users of an organisation. Each action first gets the current user's context through
 * this.Current() or this.RefreshCurrent(). Licence status is always read from that context's Orgs,
 * their OrgsPFU and their Licences, so actions that change organisations or licences refresh the
 * context before reading it again. Persistence goes through IOrgStore, activation through
 * ILicenceManager and accounts through UserManager, while notification mail is rendered from views
 * and sent by IEmailService. Page actions fill ViewBag through GetLists and GetLicence before
 * rendering, and the cloud-only actions check the configuration flag and then admin or auditor
 * rights in the store.
 */
using System.Text;
using Components.HtmlHelpers;
using Components.Services;
using Components.Utility;
using ComponentsCommon.Extensions;
using ComponentsCommon.Services.Email;
using ComponentsCommon.Services.Identity;
using ComponentsCommon.Services.RefBook;
using ComponentsCommon.Utility;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Org;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Configuration;
using CrsWeb.Models.RefBook;

namespace CrsWeb.Controllers;

/// <summary>
/// Организации
/// </summary>
[Authorize]
public class OrgController : Controller
{

    #region Constructor

    /// <summary>
    /// Dependencies injected by the constructor; none of them is reassigned afterwards.
    /// </summary>
    private readonly IOrgStore _orgStore;
    private readonly ResourcesService _resources;
    private readonly IRefBookStore _refBookStore;
    private readonly ILicenceManager _licenceManager;
    private readonly UserManager<AppUser> _userManager;
    private readonly IConfiguration _configuration;
    private readonly ICloudSetupService _cloudSetupService;
    private readonly IViewRenderService _viewRenderService;
    private readonly IEmailService _emailSender;
    private readonly ILogger<OrgController> _logger;

    public OrgController(IOrgStore orgStore, IRefBookStore refBookStore, ResourcesService res,
        ILicenceManager licenceManager, UserManager<AppUser> userManager, IConfiguration configuration,
        ICloudSetupService cloudSetupService, IViewRenderService viewRenderService, IEmailService emailSender,
        ILogger<OrgController> logger)
    {
        _orgStore = orgStore;
        _resources = res;
        _refBookStore = refBookStore;
        _licenceManager = licenceManager;
        _userManager = userManager;
        _configuration = configuration;
        _cloudSetupService = cloudSetupService;
        _viewRenderService = viewRenderService;
        _emailSender = emailSender;
        _logger = logger;
    }

    #endregion

    /// <summary>
    /// JSON список Организаций или подчиненных организаций для вывода в списках
    /// </summary>
    /// <param name="state"></param>
    /// <param name="parentId"></param>
    /// <returns></returns>
    [HttpPost]
    public async Task<JsonResult> GetOrgs(DataTablesRequest state, long? parentId = null)
    {
        // The licence status below is read from ctx.Orgs, not from the store rows, so it comes
        // from whatever context RefreshCurrent returns.
        var ctx = await this.RefreshCurrent();

        var orgsList = await _orgStore.GetOrgsInfoListAsync(ctx.UserCode, parentId);
        if (orgsList is not null)
        {
            foreach (var org in orgsList)
            {
                BratavexContextLicence? licence = null;
                // For a PFU list, where parentId is given, a licence is looked up only in cloud
                // mode. The row's ParentId finds the parent org in the context, and the row's Code
                // then finds the PFU inside that parent's OrgsPFU. Outside cloud mode, PFU rows
                // always show as not activated.
                if (parentId is not null && _configuration.GetValue("App:IsCloud", false))
                {
                    var parentOrg = ctx.Orgs.Where(o => o.Code == org.ParentId).FirstOrDefault();
                    // Ordering by Module and then by LicDateEnd descending picks the lowest module
                    // value and, within it, the latest end. For example, given (Module 2, later
                    // end) and (Module 1, earlier end), the Module 1 licence is chosen.
                    licence = parentOrg.OrgsPFU.FirstOrDefault(p => p.Code == org.Code).Licences.OrderBy(l => l.Module)
                        .ThenByDescending(l => l.LicDateEnd).FirstOrDefault();
                }

                // Top-level rows are matched to a context org by their own Code.
                if (parentId is null)
                {
                    var partnerOrg = ctx.Orgs.Where(o => o.Code == org.Code).FirstOrDefault();
                    licence = partnerOrg.Licences.OrderBy(l => l.Module).ThenByDescending(l => l.LicDateEnd)
                        .FirstOrDefault();
                }

                // Rows without a licence get only the status text, and LicenceEnd keeps whatever
                // value the store returned.
                if (licence is not null)
                {
                    org.Licence = "Активована";
                    org.LicenceEnd = licence.LicDateEnd.ToShortDateString();
                }
                else
                {
                    org.Licence = "Не активована";
                }
            }
        }

        // The total passed to the DataTables response equals the number of rows returned, and a
        // null list counts as zero.
        return new JsonResponse(state.response(orgsList, orgsList?.Count() ?? 0));
    }

    /// <summary>
    /// АJAX метод удаления Организации или ПФУ
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task DeleteOrg(long id)
    {
        var ctx = await this.Current();

        // In cloud mode only an organisation admin may delete, and anyone else gets an empty
        // response with nothing deleted. Outside cloud mode every authorised caller reaches the
        // store call, which also receives the user code.
        if (_configuration.GetValue("App:IsCloud", false) && !await _orgStore.IsUserOrgAdminAsync(ctx.UserCode))
        {
            return;
        }

        await _orgStore.DeleteOrgAsync(id, ctx.UserCode);
        // The context is refreshed after the change, following the same pattern as the save
        // actions.
        await this.RefreshCurrent();
    }

    /// <summary>
    /// Метод получения описания организации
    /// </summary>
    /// <param name="id">ид организации</param>
    /// <returns></returns>
    [HttpPost]
    public async Task<OrgModel> GetOrg(long id)
    {
        var ctx = await this.Current();
        var res = await _orgStore.GetOrgAsync(id, ctx.UserCode, null, false);

        // For a PFU, the returned Edrpou is replaced with the parent organisation's Edrpou, looked
        // up by ParentId.
        if (res.ParentId != null)
        {
            res.Edrpou = await _orgStore.GetOrgEdrpou((long)res.ParentId);
        }

        return res;
    }

    /// <summary>
    /// Проверка уникальности номера ИНН/ИФО 
    /// </summary>
    /// <param name="num">ИНН/ИФО</param>
    /// <param name="Org">код организации/ПФУ для анализа, при добавлении 0</param>
    /// <returns></returns>

    [HttpPost]
    public async Task<IActionResult> ValidateIdentNum([Bind(Prefix = "IdentNums[0].Value")] string? num,
        long? Org)
    {
        // The bound parameters are overwritten here. The checked value is the first posted form
        // field and the code to ignore is the second, whatever their names, so the remote
        // validation request must post them in that order.
        num = Request.Form[Request.Form.Keys.First()][0];
        if (num == null)
        {
            // A missing value is reported as valid.
            return Json(true);
        }
        // An empty or "0" code keeps the bound Org value. Any other value must parse as a long and
        // then becomes the record excluded from the uniqueness check.
        var ignoredCode = Request.Form[Request.Form.Keys.ElementAt(1)][0];
        if (!string.IsNullOrEmpty(ignoredCode) && ignoredCode != "0")
        {
            Org = long.Parse(ignoredCode);
        }

        var str = "";
        try
        {
            // The store returns an empty string when the number is unique and a message otherwise.
            // The reply is either true or that message, which is the form remote validation reads:
            // true means valid, and a string is shown as the error.
            str = await _orgStore.CheckIdentNumUnique(num, Org);
        }
        catch (Exception e)
        {
            return Json(e);
        }

        if (string.IsNullOrEmpty(str))
        {
            return Json(true);
        }

        return Json(str);
    }

    /// <summary>
    /// Remote validation for Edrpou uniqueness, using the same form-position rule as
    /// ValidateIdentNum. The first field is the Edrpou and the second is the code to ignore. Unlike
    /// ValidateIdentNum, there is no early return for a missing value.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> ValidateEdrpou([Bind(Prefix = "Edrpou")] string? num, long? Code)
    {
        num = Request.Form[Request.Form.Keys.First()][0];
        var ignoredCode = Request.Form[Request.Form.Keys.ElementAt(1)][0];
        if (!string.IsNullOrEmpty(ignoredCode) && ignoredCode != "0")
        {
            Code = long.Parse(ignoredCode);
        }

        var str = "";
        try
        {
            str = await _orgStore.CheckEdrpouUnique(num, Code);
        }
        catch (Exception e)
        {
            return Json(e);
        }

        // An empty store message means the Edrpou is unique, so the reply is true.
        if (string.IsNullOrEmpty(str))
        {
            return Json(true);
        }

        return Json(str);
    }

    #region AJAX методы

    [HttpPost]
    public IActionResult GenerateApiToken()
    {
        // The 36-character text form of a new GUID becomes 36 UTF-8 bytes. Base64url encoding
        // without padding turns those into a 48-character URL-safe token.
        string guidString = Guid.NewGuid().ToString();
        
        return Json(WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(guidString)));
    }

    #endregion

    #region Partial Views

    /// <summary>
    /// Список организаций
    /// </summary>
    /// <returns></returns>
    public async Task<IActionResult> OrgsList()
    {
        var ctx = await this.Current();
        var model = new UserOrgModel();
        return PartialView("OrgsList", model);
    }

    /// <summary>
    /// Метод возвращает организацию или ПФУ с определенным кодом
    /// </summary>
    /// <param name="id"></param>
    /// <param name="parentId"></param>
    /// <returns></returns>
    public async Task<IActionResult> Org(long id, long? parentId)
    {
        // A null or zero parentId means a top-level organisation, and any other value opens a PFU
        // under that parent.
        if (parentId == null || parentId == 0)
        {
            return await OrgMain(id);
        }

        return await OrgPFU(id, parentId);
    }

    /// <summary>
    /// Метод получает списки значений для вывода в выпадающих списках
    /// </summary>
    private async Task GetLists()
    {
        var refBook = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXNAMES, true);
        // Name types come from the HBMIXNAMES reference book, keeping only rows that have a
        // CHARCODE key whose value is not OECD201. Each kept row becomes an option with the code
        // as its value and "code - name" as its text.
        var fSnames = refBook.Where(s => s.Any(d => d.Key == "CHARCODE" && d.Value.ToString() != "OECD201"))
            .Select(i => new SelectListItem
            {
                Value = i["CHARCODE"].ToString(), Text = $"{i["CHARCODE"]} - {i["NAME"]}"
            });

        ViewBag.ListNamesTypes = fSnames;

        var refBook2 = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXADDRESSES, true);
        // Unlike the names list, the address type list starts with a placeholder option whose
        // value is "0", followed by the HBMIXADDRESSES entries in the same "code - name" format.
        ViewBag.ListAddressTypes = new List<SelectListItem> { new() { Value = "0", Text = "Оберіть..." } };
        ViewBag.ListAddressTypes.AddRange(refBook2.Select(i => new SelectListItem
        {
            Value = i["CHARCODE"].ToString(), Text = $"{i["CHARCODE"]} - {i["NAME"]}"
        }));
    }

    /// <summary>
    /// Метод возвращает основную организацию с определенным кодом
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<IActionResult> OrgMain(long id)
    {
        var ctx = await this.Current();
        OrgModel model;
        // Id 0 opens a blank form for a new organisation, which is only possible in cloud mode.
        // The form starts with one empty name row, one empty address row and Residency set to UA.
        if (id == 0)
        {
            //если ID = 0 страница должна открывается только в облачной версии
            if (_configuration.GetValue("App:IsCloud", false) == false)
            {
                return NotFound();
            }

            model = new OrgModel
            {
                Residency = CrsCountryCode.UA.ToString(),
                Names = new List<OrgName> { new() },
                Addresses = new List<Address> { new() }
            };
            // No organisation exists yet, so the admin flag is false.
            ViewBag.IsUserOrgAdmin = false;
        }
        else
        {
            model = await _orgStore.GetOrgAsync(id, ctx.UserCode, null, true);
            if (model is null)
            {
                return NotFound();
            }

            // The licence fields in ViewBag come from the current context and are keyed by the
            // organisation's Code. The admin check that follows is limited to this same
            // organisation.
            GetLicence(ctx, model.Code);
            ViewBag.IsUserOrgAdmin = await _orgStore.IsUserOrgAdminAsync(ctx.UserCode, model.Code);
        }

        // GetLists runs on every path that renders the form, because the dropdowns read their
        // options from ViewBag.
        await GetLists();

        return View("OrgMain", model);
    }

    /// <summary>
    /// Метод возвращает ПФУ с определенным кодом
    /// </summary>
    /// <param name="id"></param>
    /// <param name="parentId"></param>
    /// <returns></returns>
    public async Task<ActionResult> OrgPFU(long id, long? parentId)
    {
        var ctx = await this.Current();
        OrgModel model = new();
        // A new PFU form is also cloud-only. It is attached to parentId and starts with one
        // identification number whose country is preset to UA.
        if (id == 0)
        {
            //если ID = 0 страница должна открывается только в облачной версии
            if (_configuration.GetValue("App:IsCloud", false) == false)
            {
                return NotFound();
            }

            model = new OrgModel
            {
                ParentId = parentId,
                Residency = CrsCountryCode.UA.ToString(),
                Names = new List<OrgName> { new() },
                IdentNums = new List<IdentNum> { new() { Country = CrsCountryCode.UA.ToString() } },
                Addresses = new List<Address> { new() }
            };
        }
        else
        {
            model = await _orgStore.GetOrgAsync(id, ctx.UserCode, parentId, false);


            // A record without ParentId is not a PFU and is not served by this action.
            if (model == null || model.ParentId is null)
            {
                return NotFound();
            }

            // The PFU licence is found through the parent's OrgsPFU, so both codes are passed.
            // Outside cloud mode GetLicence reports it as not activated.
            GetLicence(ctx, (long)parentId, id);
        }

        // Both paths need parentId, because it names the parent organisation whose Name is shown
        // on the page.
        ViewBag.ParentOrgName = (await _orgStore.GetOrgAsync((long)parentId)).Name;
        // Unlike OrgMain, the admin check here is not limited to a particular organisation code.
        ViewBag.IsUserOrgAdmin = await _orgStore.IsUserOrgAdminAsync(ctx.UserCode);
        await GetLists();
        return View("OrgPFU", model);
    }

    /// <summary>
    /// Метод добавления или редактирования основной организации
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> OrgMain(OrgModel model)
    {
        var ctx = await this.Current();

        // ParentId is removed from validation because a main organisation has none, so it cannot
        // make IsValid false.
        ModelState.Remove(nameof(model.ParentId));

        if (ModelState.IsValid)
        {
            // The record's Name is taken from the first entry in Names.
            model.Name = model.Names[0].Name;
            // A Code of 0 marks a new record. If Code is still 0 after CreateOrgAsync, the request
            // is answered with BadRequest.
            if (model.Code == 0)
            {
                //В облаке добавлять может только администратор ЦА
                if (_configuration.GetValue("App:IsCloud", false) &&
                    !await _orgStore.IsUserOrgAdminAsync(ctx.UserCode))
                {
                    return NotFound();
                }
                await _orgStore.CreateOrgAsync(model, ctx.UserCode);

                if (model.Code == 0)
                {
                    return BadRequest();
                }
            }
            else
            {
                //Обновляем
                var res = await _orgStore.UpdateOrgAsync(ctx.UserCode, model);
                // An UpdateOrgAsync result of 0 is treated as nothing saved.
                if (res is 0)
                {
                    return BadRequest();
                }
            }

            ViewBag.addNotice = this.GetNotice(Notice.ok, "Дані збережено");
        }

        // When validation fails, the posted model is shown again without the saved notice, and
        // ViewBag is filled the same way as on success.
        if (model.Code == 0)
        {
            ViewBag.IsUserOrgAdmin = false;
        }
        else
        {
            ViewBag.IsUserOrgAdmin = await _orgStore.IsUserOrgAdminAsync(ctx.UserCode, model.Code);
        }

        await GetLists();

        // The context is refreshed and then read again so that GetLicence can find the saved
        // organisation, including one created just now.
        await this.RefreshCurrent();
        ctx = await this.Current();
        if (model.Code != 0)
        {
            GetLicence(ctx, model.Code);
        }

        return View("OrgMain", model);
    }

    /// <summary>
    /// Метод добавления или редактирования ПФУ
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> OrgPfu(OrgModel model)
    {
        var ctx = await this.Current();

        // Edrpou is removed from validation for a PFU, because GetOrg shows the parent's Edrpou in
        // that field.
        ModelState.Remove(nameof(model.Edrpou));

        if (ModelState.IsValid)
        {
            model.Name = model.Names[0].Name;
            // Creating a PFU needs cloud mode and an organisation admin. Outside cloud mode the
            // condition is true straight away, so a new PFU is refused with NotFound.
            if (model.Code == 0)
            {
                //Добавлять можно только в облаке и только администратору ЦА
                if (!_configuration.GetValue("App:IsCloud", false) ||
                    (_configuration.GetValue("App:IsCloud", false) &&
                     !await _orgStore.IsUserOrgAdminAsync(ctx.UserCode)))
                {
                    return NotFound();
                }

                await _orgStore.CreateOrgAsync(model, ctx.UserCode);

                if (model.Code == 0)
                {
                    return BadRequest();
                }
                // After creation, the store sets auditor roles that link the parent organisation
                // to the new PFU code. The posted model must carry ParentId for this cast.
                await _orgStore.SetRolesForAuditorAsync((long)model.ParentId, model.Code);
            }
            else
            {
                //Обновляем
                var res = await _orgStore.UpdateOrgAsync(ctx.UserCode, model);
                if (res is 0)
                {
                    return BadRequest();
                }
            }

            ViewBag.addNotice = this.GetNotice(Notice.ok, "Дані збережено");
        }

        // Unlike the OrgMain handler, this one uses the context returned by RefreshCurrent
        // directly.
        ctx = await this.RefreshCurrent();
        // ParentId is needed on every path, valid or not, because both the parent name and the
        // licence lookup use it.
        ViewBag.ParentOrgName = (await _orgStore.GetOrgAsync((long)model.ParentId!)).Name;
        ViewBag.IsUserOrgAdmin = await _orgStore.IsUserOrgAdminAsync(ctx.UserCode);

        GetLicence(ctx, (long)model.ParentId!, model.Code);

        await GetLists();
        return View(model);
    }

    #endregion

    #region Лицензия

    /// <summary>
    /// Метод активации лицензии
    /// </summary>
    /// <param name="edrpou">Код ЄДРПОУ</param>
    /// <param name="dept">Реєстраційний номер в Переліку ПФУ</param>
    /// <param name="key">Ключ активации</param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> ActivateLic(string? edrpou, string? dept, string key)
    {
        // Errors are returned as JsonResponse with code -1 and a message. Success uses code 0 and
        // carries the licence details as data.
        if (string.IsNullOrWhiteSpace(key))
        {
            return new JsonResponse(-1, "Ключ ліцензії не вказано.");
        }

        if (string.IsNullOrWhiteSpace(edrpou) && string.IsNullOrWhiteSpace(dept))
        {
            return new JsonResponse(-1,
                "Необхідно вказати хоч один з параметрів ЄДРПОУ або Реєстраційний номер в переліку ПФУ.");
        }

        // When both identifiers are given, Edrpou takes priority and dept is cleared, so only one
        // of them reaches the licence manager.
        if (!string.IsNullOrEmpty(edrpou))
        {
            dept = null;
        }

        //Проверяем чтобы организации были из одного контекста
        var ctx = await this.Current();
        // Activation is allowed only for identifiers in the current user's context. An Edrpou must
        // match one of ctx.Orgs, and a dept must match a PFU in one of their OrgsPFU lists.
        if (!string.IsNullOrEmpty(edrpou) && !ctx.Orgs.Any(o => o.Edrpou.Equals(edrpou)))
        {
            return new JsonResponse(-1, $"Код ЄДРПОУ {edrpou} не належить жодній організації.");
        }

        if (!string.IsNullOrEmpty(dept) && !ctx.Orgs.Any(o => o.OrgsPFU.Any(a => a.Dept.Equals(dept))))
        {
            return new JsonResponse(-1, $"Реєстраційний номер в переліку ПФУ {dept} не належить жодній підзвітній організації.");
        }

        var res = await _licenceManager.ActivateLic(edrpou, dept, key);

        if (!res.IsSuccess)
        {
            // A failed result from the licence manager is passed back to the client unchanged.
            return new JsonResponse(res);
        }

        // The context is refreshed so the new licence can be read from it below, using the same
        // ordering as GetLicence.
        ctx = await this.RefreshCurrent();

        var lic = res.Value;
        //Экстра проверка чтобы точно вывести Текущюю только что добавленную лицензию, бывали глюки когда подтягивалась DEMO лицензия
        BratavexContextLicence? licence = !string.IsNullOrEmpty(edrpou)
            ? ctx.Orgs.Where(o => o.Edrpou.Equals(edrpou)).FirstOrDefault().Licences.OrderBy(l => l.Module)
                .ThenByDescending(l => l.LicDateEnd).FirstOrDefault()
            : ctx.Orgs.Where(o => o.OrgsPFU.Any(a => a.Dept.Equals(dept))).FirstOrDefault().OrgsPFU
                .Where(o => o.Dept.Equals(dept)).FirstOrDefault().Licences.OrderBy(l => l.Module)
                .ThenByDescending(l => l.LicDateEnd).FirstOrDefault();

        // The first entry of lic.Prices supplies both the code, which is cast to PriceListModule
        // for its description, and the end date used in the messages.
        _logger.LogInformation(
            $"Ліцензію {lic.Prices[0].Code} активовано. {(!string.IsNullOrEmpty(edrpou) ? "ЄДРПОУ " + edrpou : "Реєстраційний № в Переліку ПФУ " + dept)}");

        var ec = 0;

        // The reply takes type and end date from the licence read back from the context. If no
        // licence is found there, it falls back to the first price in the activation result.
        return new JsonResponse(ec,
            $"Ліцензію {((PriceListModule)lic.Prices[0].Code).GetDescription()} дійсну до {lic.Prices[0].EndDate.ToShortDateString()} успішно активовано",
            new
            {
                Licence = "Активовано",
                LicenceType = $"{(licence is null ? ((PriceListModule)lic.Prices[0].Code).GetDescription() : licence.Module.GetDescription())}",
                LicenceEndDate =
                    $"{(licence is null ? lic.Prices[0].EndDate.ToShortDateString() : licence.LicDateEnd.ToShortDateString())}"
            });
    }

    #endregion

    #region Организации для облачной версии

    /// <summary>
    /// Форма добавления пользователя к Организации
    /// </summary>
    /// <returns></returns>
    public async Task<IActionResult> OrgUser()
    {
        var ctx = await this.Current();

        // The form and its handler are both available only in cloud mode to an organisation admin;
        // everyone else gets NotFound.
        if (_configuration.GetValue("App:IsCloud", false) == false ||
            !await _orgStore.IsUserOrgAdminAsync(ctx.UserCode))
        {
            return NotFound();
        }

        var model = new CloudOrgUserModel();
        return PartialView(model);
    }


    /// <summary>
    /// Обработчик формы добавления пользователя к Организации
    /// </summary>
    /// <param name="model"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> OrgUser(CloudOrgUserModel model)
    {
        var ctx = await this.Current();

        if (_configuration.GetValue("App:IsCloud", false) == false ||
            !await _orgStore.IsUserOrgAdminAsync(ctx.UserCode))
        {
            return NotFound();
        }

        if (!ModelState.IsValid)
        {
            return PartialView(model);
        }

        // The login name is built by UserHelpers.BuildKeyLogin from the current organisation's
        // Edrpou and model.Rnokpp. An existing account with that name is refused as already
        // registered.
        var chkUser = await _userManager.FindByNameAsync(UserHelpers.BuildKeyLogin(ctx.Org.Edrpou, model.Rnokpp));

        if (chkUser is null)
        {
            //Если пользователя нет добавляем
            var user = new AppUser
            {
                UserName = UserHelpers.BuildKeyLogin(ctx.Org.Edrpou, model.Rnokpp), Email = model.Email, Identifier = model.Rnokpp
            };
            // The account gets a generated random password. The password is never returned or
            // mailed here, because the access email is rendered only from the organisation name
            // and Edrpou.
            var result =
                await _userManager.CreateAsync(user,
                    new PasswordGenerator().GenerateRandomPassword()); // создание пользователя                

            if (result.Succeeded == false)
            {
                foreach (var error in result.Errors)
                {
                    // In each identity error text, the word for phone is replaced with the word
                    // for login before it is shown.
                    ModelState.AddModelError(string.Empty, error.Description.Replace("Телефон", "Логін"));
                }

                return PartialView(model);
            }

            //определяем страницы для пользователя
            var tmpUser = await _userManager.FindByNameAsync(user.UserName);

            var resSetCloudUserOrgsRoles = await _orgStore.SetCloudUserOrgsRolesAsync(tmpUser.Id, ctx.Org.Code);

            // A failure after the account has been created is returned as JSON instead of the
            // partial view, and the created account is left in place.
            if (!resSetCloudUserOrgsRoles.IsSuccess)
            {
                return new JsonResponse(resSetCloudUserOrgsRoles);
            }

            var resMail = await SendAccessGrantedEmail(tmpUser.Email, ctx.Org.Name, ctx.Org.Edrpou);
            if (!resMail.IsSuccess)
            {
                return new JsonResponse(-1,
                    $"Помилка відправлення email користувачу про те що йому надано доступ до організації");
            }
        }
        else
        {
            ModelState.AddModelError(string.Empty, "Такий користувач вже зареєстрований");
            return PartialView(model);
        }

        // Code 0 in JSON tells the client the user was added. Form errors come back as the partial
        // view instead.
        return new JsonResponse(0);
    }

    /// <summary>
    /// Список пользователей, для данной оргнизации, доступный только администратору организации
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    public async Task<IActionResult> GetUsersList()
    {
        var ctx = await this.Current();

        // Admin only, in cloud mode. The store's list is rendered as the GetUsersList partial, and
        // a store failure is returned as JSON.
        if (_configuration.GetValue("App:IsCloud", false) == false ||
            !await _orgStore.IsUserOrgAdminAsync(ctx.UserCode))
        {
            return new JsonResponse(-1, $"Функція доступна тільки для адміністатора");
        }

        var resGetList = await _orgStore.GetCloudOrgUsersListAsync();
        if (!resGetList.IsSuccess)
        {
            return new JsonResponse(resGetList);
        }

        return PartialView(resGetList.Value);
    }

    /// <summary>
    /// Список пользователей, для данной оргнизации, доступный аудитору организации
    /// </summary>
    /// <returns></returns>
    [HttpPost]
    public async Task<IActionResult> GetUsersListForAuditor()
    {
        var ctx = await this.Current();

        // The auditor variant renders the same GetUsersList partial but uses the auditor check and
        // the auditor list from the store.
        if (_configuration.GetValue("App:IsCloud", false) == false ||
            !await _orgStore.IsUserOrgAuditorAsync(ctx.UserCode))
        {
            return new JsonResponse(-1, "Функція доступна тільки для користувача");
        }

        var resGetList = await _orgStore.GetCloudOrgUsersListForAuditorAsync();
        if (!resGetList.IsSuccess)
        {
            return new JsonResponse(resGetList);
        }

        return PartialView("GetUsersList", resGetList.Value);
    }

    /// <summary>
    /// Метод удаления пользователя из Организации
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> DeleteUser(long id)
    {
        var ctx = await this.Current();
        // Access is recorded before deletion so the email can say whether access was closed or the
        // request was refused.
        bool userHadAccess = await _cloudSetupService.HasUserAccessAsync(id);

        // Deletion requires cloud mode, a caller who is an organisation admin, and a target who is
        // either an auditor or does not yet have access.
        if (_configuration.GetValue("App:IsCloud", false) &&
            (await _orgStore.IsUserOrgAuditorAsync(id) || !userHadAccess) &&
            await _orgStore.IsUserOrgAdminAsync(ctx.UserCode))
        {
            AppUser? user;
            try
            {
                // Any exception during lookup or deletion is answered with -1, and no email is
                // sent in that case.
                user = await _userManager.FindByIdAsync(id.ToString());
                if (user is not null)
                {
                    await _userManager.DeleteAsync(user);
                }
            }
            catch
            {
                return new JsonResponse(-1, $"Сталася помилка при видаленні користувача.");
            }

            // An id with no matching account still returns success, but no email is sent.
            if (user is not null)
            {
                var resMail = await SendAccessDeniedEmail(user.Email, ctx.Org.Name, ctx.Org.Edrpou, userHadAccess);
                if (!resMail.IsSuccess)
                {
                    return new JsonResponse(-1,
                        "Помилка відправлення email користувачу про те що йому надано доступ до організації");
                }
            }

            return new JsonResponse();
        }

        return new JsonResponse(-1, $"Операція недоступна");
    }

    /// <summary>
    /// Метод предоставления пользователю доступа к Организации
    /// </summary>
    /// <param name="id">Идентификатор пользователя</param>
    /// <returns></returns>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> GrantAccessUser(long id)
    {
        var ctx = await this.Current();

        // Granting is refused outside cloud mode, for auditors, for users who already have access,
        // and for callers who are not organisation admins.
        if (this._configuration.GetValue("App:IsCloud", defaultValue: false) == false ||
            await _orgStore.IsUserOrgAuditorAsync(id) ||
           await _cloudSetupService.HasUserAccessAsync(id)||
           !await _orgStore.IsUserOrgAdminAsync(ctx.UserCode))
        {
            return new JsonResponse(-1, $"Операція недоступна");
        }
        
        // The cloud setup grant runs first and the organisation roles second. If role assignment
        // fails, the grant is not undone here.
        var res = await _cloudSetupService.GrantAccessUser(id);
        if (!res.IsSuccess)
        {
            return new JsonResponse(res);
        }

        var resSetCloudUserOrgsRoles = await _orgStore.SetCloudUserOrgsRolesAsync(id, ctx.Org.Code);
        
        if (!resSetCloudUserOrgsRoles.IsSuccess)
        {
            return new JsonResponse(resSetCloudUserOrgsRoles);
        }
        
        var user = await _userManager.FindByIdAsync(id.ToString());
        var resMail = await SendAccessGrantedEmail(user.Email, ctx.Org.Name, ctx.Org.Edrpou);
        if (!resMail.IsSuccess)
        {
            return new JsonResponse(-1,
                "Помилка відправлення email користувачу про те що йому надано доступ до організації");
        }

        return new JsonResponse();
    }
    #endregion

    #region Вспомогательные методы

    /// <summary>
    /// Метод для получения данных о лицензии для организации или ПФУ
    /// </summary>
    /// <param name="ctx"></param>
    /// <param name="orgCode"></param>
    /// <param name="orgPFUCode"></param>
    private void GetLicence(BratavexContext ctx, long orgCode, long? orgPFUCode = null)
    {
        // Fills the three ViewBag licence fields that the OrgMain and OrgPFU views show. A PFU
        // licence is looked up only in cloud mode; otherwise the PFU is reported as not activated.
        var org = ctx.Orgs.Where(o => o.Code == orgCode).FirstOrDefault();
        BratavexContextLicence? licence = null;

        if (orgPFUCode is not null && _configuration.GetValue("App:IsCloud", false))
        {
            // Uses the same choice as GetOrgs: the lowest Module, then the latest LicDateEnd.
            licence = org.OrgsPFU.Where(p => p.Code == orgPFUCode).FirstOrDefault().Licences.OrderBy(l => l.Module)
                .ThenByDescending(l => l.LicDateEnd).FirstOrDefault();
        }

        if (orgPFUCode is null)
        {
            licence = org.Licences.OrderBy(l => l.Module).ThenByDescending(l => l.LicDateEnd).FirstOrDefault();
        }

        if (licence is not null)
        {
            ViewBag.LicenceStatus = "Активовано";
            ViewBag.LicenceType = $"{licence.Module.GetDescription()}";
            ViewBag.LicenceEndDate = $"{licence.LicDateEnd.ToShortDateString()}";
        }
        else
        {
            // With no licence, the type and end date show "-" so the view always has all three
            // values.
            ViewBag.LicenceStatus = "Не активовано";
            ViewBag.LicenceType = $"-";
            ViewBag.LicenceEndDate = $"-";
        }
    }

    private async Task<Ardalis.Result.Result> SendAccessGrantedEmail(string? userMail, string orgName, string edrpouCode)
    {
		// The AccessGrantedEmail view is rendered with a tuple of organisation name and Edrpou as
		// its model. The send result is returned so callers can report a mail failure.
		string mailText = await _viewRenderService.RenderToStringAsync("Org/AccessGrantedEmail",
						(orgName, edrpouCode));

		var res = await _emailSender.SendAsync(userMail!, $"Вам надано доступ до організації {orgName} ЄДРПОУ {edrpouCode}",
			mailText);

		return res;
	}

	private async Task<Ardalis.Result.Result> SendAccessDeniedEmail(string? userMail, string orgName, string edrpouCode,
		bool userHadAccess)
	{
		// userHadAccess is passed into the view's model tuple and also chooses the subject
		// wording: access closed when it is true, access refused when it is false.
		string mailText = await _viewRenderService.RenderToStringAsync("Org/AccessDeniedEmail",
						(orgName, edrpouCode, userHadAccess));

		var res = await _emailSender.SendAsync(userMail!, $"Вам {(userHadAccess ? "закрито доступ" : "відмовили у доступі")} до організації {orgName} ЄДРПОУ {edrpouCode}",
			mailText);
		
		return res;
	}

	#endregion Вспомогательные методы

}
