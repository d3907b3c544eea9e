/*
 * Serves the report list page and its AJAX actions: listing reports, importing them from Excel or
 * XML, building corrective reports, copying and deleting them. Most actions load the user's
 * organisation context through RefreshCurrent and Current, check that the target organisation or
 * report belongs to it, then hand the work to IDocService or IDocsService and wrap the outcome in
 * JsonResponse. In the shown code, 0 means success, -1 means bad input or a refused import, and -2
 * means access was denied. Both imports save through AddReportDataAsync, then record an Import
 * action and stamp the editor. The crsFilter cookie links Data, which writes the filter, to Index,
 * which reads it back.
 */
using Components.HtmlHelpers;
using Components.Utility;
using ComponentsCommon.Services.RefBook;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CrsWeb.Models.RefBook;

namespace CrsWeb.Controllers;

[Authorize]
[IfNoAccessFilter]
public class DocsController : Controller
{
    private readonly IRefBookStore _refBookStore;
    private readonly IDocsService _docsService;
    private readonly IDocService _docService;
    private readonly IOrgStore _orgStore;
    private readonly IImportService _importService;
    private readonly ILicenceManager _licenceManager;
    private readonly ILogger<DocsController> _logger;
    private readonly ResourcesService _resources;
    private readonly IOptions<AppConfig> _appConfig;
    private readonly IWebHostEnvironment _webHostEnvironment;
    /// <summary>
    /// Licence-required text, read once from the Messages resources when the controller is built.
    /// Both import paths append it when the licence check fails.
    /// </summary>
    private readonly string withLicenceOnlyMessage;

    public DocsController(IRefBookStore refBookStore, IDocsService docsService, IDocService docService, IOrgStore orgStore, IImportService importService,
        IOptions<AppConfig> appConfig, ILicenceManager licenceManager, ILogger<DocsController> logger, ResourcesService res, IWebHostEnvironment webHostEnvironment)
    {
        _refBookStore = refBookStore;
        _docsService = docsService;
        _docService = docService;
        _orgStore = orgStore;
        _importService = importService;
        _licenceManager = licenceManager;
        _logger = logger;
        _appConfig = appConfig;
        _resources = res;
        _webHostEnvironment = webHostEnvironment;
        withLicenceOnlyMessage = _resources.Messages["withLicenceOnly"];
    }

    // GET
    public async Task<IActionResult> Index()
    {
        await this.RefreshCurrent();
        // Each option shows "CHARCODE - NAME" and posts only CHARCODE as its value.
        var docTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXDOCTYPES);
        ViewBag.ListTypes = docTypes.Select(i => new SelectListItem { Value = i["CHARCODE"].ToString(), Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString() }).ToList();
        
        // Builds one option per year from StartYear up to the current year, with the previous year
        // preselected. For a current year Y and a StartYear of Y-2, the options are Y-2, Y-1 and
        // Y, and Y-1 is selected. The list is empty if StartYear is later than the current year.
        var years = new List<SelectListItem>();
        var year = _appConfig.Value.StartYear;
        while (year <= DateTime.Now.Year)
        {
            years.Add(new SelectListItem { Text = year.ToString(), Value = year.ToString(), Selected = year == DateTime.Now.Year - 1 });
            year++;
        }

        ViewBag.Years = years;

        // Restores the filter that Data last saved. The year is then overwritten, so the page
        // always opens on the previous year whatever the cookie held.
        var filter = this.GetCookie<DocsFilter>("crsFilter");
        filter.YearSelected = (DateTime.Now.Year - 1).ToString();
        
        if (_appConfig.Value.IsCloud)
        {
            ViewBag.SelectedHint = 148;
        }
        else
        {
            ViewBag.SelectedHint = 251;
        }

        ViewBag.IsProduction = _webHostEnvironment.IsProduction();

        return View(filter);
    }

    [HttpPost]
    public async Task<IActionResult> Data(DocsFilter filter)
    {
        await this.RefreshCurrent();
        var ctx = await this.Current();
        
        // Saves the posted filter for one day, scoped to the Index URL, so the next visit to Index
        // reopens with the same criteria.
        this.SetCookie("crsFilter", filter, DateTime.Now.AddDays(1), Url.Action("Index"));

        // Reports are fetched for the current organisation and user, not for any organisation
        // named in the filter.
        var data = await _docsService.GetDocsAsync(filter, ctx.Org.Code, ctx.UserCode);

        return new JsonResponse(data);
    }

    [HttpPost]
    public IActionResult CreateDoc()
    {
        return PartialView();
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    [RequestFormLimits(ValueLengthLimit = 314572800, MultipartBodyLengthLimit = 314572800L)]
    public async Task<IActionResult> ImportExcelDoc(DocExcelImport model)
    {
        if (!ModelState.IsValid)
        {
            return new JsonResponse(-1, ModelState.ErrorsMessage());
        }

        // A missing or zero organisation code is rejected before any context lookup or file
        // parsing.
        if (model.OrgPFUCode == null || model.OrgPFUCode == 0)
        {
            return new JsonResponse(-1, $"Передано невірні дані OrgPFUCode {model.OrgPFUCode}.");
        }

        await this.RefreshCurrent();
        var ctx = await this.Current();

        // Import is allowed into the user's own organisation or into any organisation listed in
        // its OrgsPFU.
        var hasAccess = ctx.Org.Code == model.OrgPFUCode.Value || ctx.Org.OrgsPFU.Any(c => c.Code == model.OrgPFUCode.Value);
        if (!hasAccess)
        {
            _logger.LogWarning("Користувач намагається імпортувати звіт для організації, до якої не має доступу (OrgPFUCode = {OrgPFUCode}).", model.OrgPFUCode.Value);
            return new JsonResponse(-2, "Доступ до організації заборонено!");
        }
        
        var org = await _orgStore.GetOrgAsync(model.OrgPFUCode.Value, ctx.UserCode);

        // The target organisation's Dept is passed to the parser. A parse failure is returned as
        // is, and nothing is saved.
        var accountsResult = _importService.GetAccountsFromFile(model, org.Dept);
        if (!accountsResult.IsSuccess)
        {
            return new JsonResponse(accountsResult);
        }

        // For an organisation with a parent, the sender code comes from the user's current
        // organisation. Otherwise it comes from the target organisation itself.
        string? edrpouSender = org.ParentId.HasValue ? ctx.Org.Edrpou : org.Edrpou;

        // Files with more than 50 accounts are always refused in cloud mode. On-premise they pass
        // only if CheckActive400Presence reports an active licence. For example, 51 accounts
        // on-premise with no active licence returns -1. Exactly 50 accounts always passes this
        // check.
        if (accountsResult.Value.Count > 50)
        {
            if (_appConfig.Value.IsCloud || !await _licenceManager.CheckActive400Presence())
            {
                var msg = new System.Text.StringBuilder();
                msg.AppendLine("<div class=\"text-start\">");
                msg.AppendLine($"<b>Результат обробки:</b> файл не завантажено.{Environment.NewLine}");
                msg.AppendLine($"Кількість рахунків в імпортованому excel-файлі не може бути більше 50.");
                msg.AppendLine("</div>");
                return new JsonResponse(-1, msg.ToString());
            }
        }

        // A missing or non-numeric Period cookie leaves period at 0, which falls back to the
        // current year below. A cookie of "2023" would give period 2023.
        int.TryParse(Request.Cookies["Period"], out int period);

        var reportResult = await _docService.CreateNewReportModelAsync(ctx.UserName, org, edrpouSender, period == 0 ? DateTime.Now.Year : period, CrsMessageTypeIndic.CRS701);
        if (!reportResult.IsSuccess) { 
            return new JsonResponse(reportResult);
        }

        // The parsed accounts are attached to the first report block, and the status is set to 1
        // before saving.
        var report = reportResult.Value;
        report.ReportInfos.First().AccountReports = accountsResult.Value;
        report.Status = 1;

        var result = await _docService.AddReportDataAsync(report);
        if (!result.IsSuccess)
        {
            return new JsonResponse(result);
        }

        // One timestamp is shared by the Import action record and the editor stamp, so the two
        // match exactly.
        var timeStamp = DateTime.Now;
        await _docService.CreateDocumentAction(new DocumentActionModel { ReportId = report.Id, TimeStamp = timeStamp, Action = DocumentActionTypes.Import, UserId = ctx.UserCode, UserName = ctx.UserName });

        // The key identifier is only passed in cloud mode; on-premise the editor is stamped with a
        // null key.
        string? KeyDrfo = null;
        if (_appConfig.Value.IsCloud)
        {
            KeyDrfo = ctx.UserKeyDrfo;
        }

        await _docService.UpdateTimestampEditorAsync(report.Id, ctx.UserName, KeyDrfo, timeStamp);

        return new JsonResponse(0, "Дані успішно завантажено.", report.Id);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    [RequestFormLimits(ValueLengthLimit = 314572800, MultipartBodyLengthLimit = 314572800L)]
    public async Task<IActionResult> ImportXmlDoc(DocXmlImport model)
    {
        if (!ModelState.IsValid)
        {
            return new JsonResponse(-1, ModelState.ErrorsMessage());
        }

        await this.RefreshCurrent();
        var ctx = await this.Current();

        // Unlike the Excel import, the organisation and sender come from the XML content itself,
        // which is read against the user's organisation.
        var reportResult = await _importService.GetCrsReportFromFile(model, ctx.Org, ctx.UserName);
        if (!reportResult.IsSuccess) {
            return new JsonResponse(reportResult);
        }

        var report = reportResult.Value;

        // This prefix is shared by every refusal below; each branch appends its own reason and
        // closes the div.
        var msg = new System.Text.StringBuilder();
        msg.AppendLine("<div class=\"text-start\">");
        msg.AppendLine($"<b>Результат обробки:</b> файл не завантажено.{Environment.NewLine}");

        // Cloud mode accepts the file in three cases. The first is the user's own organisation
        // holding a main or additional cloud licence. The second is a listed PFU organisation
        // holding a sub-organisation licence. The third is a sender and PFU number pair configured
        // in ImportXmlOrgs. Only after passing one of these does the 50-account limit apply.
        if (_appConfig.Value.IsCloud)
        {
            bool hasLicense = false;
            if (ctx.Org.Code == report.OrgPFUCode
                && ctx.Org.Licences.Exists(l => l.Module == PriceListModule.CloudMainOrg || l.Module == PriceListModule.CloudAdditional))
            {
                hasLicense = true;
            }
            else if (ctx.Org.OrgsPFU.Find(o => o.Code == report.OrgPFUCode)?.Licences.Find(l => l.Module == PriceListModule.CloudSubOrg) != null) // license for PFU
            {
                hasLicense = true;
            }
            else if (_appConfig.Value.ImportXmlOrgs.Exists(x => x.Edrpou == report.EdrpouSender && x.PfuNums.Exists(n => n == report.SendingCompanyIN)))
            {
                hasLicense = true;
            }
            if (!hasLicense)
            {
                msg.AppendLine(withLicenceOnlyMessage);
                msg.AppendLine("</div>");
                return new JsonResponse(-1, msg.ToString());
            }

            if (report.ReportInfos[0].AccountReports.Count > 50)
            {
                msg.AppendLine($"Кількість рахунків в імпортованому xml-файлі не може бути більше 50.");
                msg.AppendLine("</div>");
                return new JsonResponse(-1, msg.ToString());
            }
        }
        else
        {
            // On-premise mode needs an active licence from CheckActive400Presence and has no
            // account limit.
            if (!await _licenceManager.CheckActive400Presence())
            {
                msg.AppendLine(withLicenceOnlyMessage);
                msg.AppendLine("</div>");
                return new JsonResponse(-1, msg.ToString());
            }
        }

        var result = await _docService.AddReportDataAsync(report);
        if (!result.IsSuccess)
        {
            return new JsonResponse(result);
        }

        var timeStamp = DateTime.Now;
        await _docService.CreateDocumentAction(new DocumentActionModel { ReportId = report.Id, TimeStamp = timeStamp, Action = DocumentActionTypes.Import, UserId = ctx.UserCode, UserName = ctx.UserName });

        string? KeyDrfo = null;
        if (_appConfig.Value.IsCloud)
        {
            KeyDrfo = ctx.UserKeyDrfo;
        }

        await _docService.UpdateTimestampEditorAsync(report.Id, ctx.UserName, KeyDrfo, timeStamp);

        // The success text comes from the import service's result, not from a fixed message.
        return new JsonResponse(0, reportResult.SuccessMessage, report.Id);
    }

    [HttpPost]
    public async Task<IActionResult> CorrDocStep1(long reportId)
    {
        // A zero id is rejected and logged before the access check.
        if (reportId == 0)
        {
            _logger.LogWarning("Користувач намагається створити коригуючий звіт на основі звіту з id = {reportId}", reportId);
            return new JsonResponse(-1, "Введено невірні дані.");
        }

        // Each wizard step repeats the access check, because the report id is sent again by the
        // client at every step.
        var accessResult = await CheckIfUserHasAccess(reportId);
        if (!accessResult.IsSuccess)
        {
            return new JsonResponse(accessResult);
        }

        if (!accessResult.Value)
        {
            _logger.LogWarning("Користувач намагається створити коригуючий звіт на основі звіту, до якого немає доступу (id = {reportId})", reportId);
            return new JsonResponse(-2, "Доступ заборонено!");
        }

        var model = new CorrDocModel { ReportId = reportId };

        return PartialView(model);
    }

    [HttpPost]
    public async Task<IActionResult> CorrDocStep2(CorrDocModel model)
    {
        // CorrDocStep2 runs the same id and access checks as step 1 before showing the next
        // partial view.
        if (!model.ReportId.HasValue || model.ReportId.Value == 0)
        {
            _logger.LogWarning("Користувач намагається створити коригуючий звіт на основі звіту з id = {reportId}", model.ReportId.HasValue ? model.ReportId.Value : "null");
            return new JsonResponse(-1, "Введено невірні дані.");
        }

        var accessResult = await CheckIfUserHasAccess(model.ReportId.Value);
        if (!accessResult.IsSuccess)
        {
            return new JsonResponse(accessResult);
        }

        if (!accessResult.Value)
        {
            _logger.LogWarning("Користувач намагається створити коригуючий звіт на основі звіту, до якого немає доступу (id = {reportId})", model.ReportId.Value);
            return new JsonResponse(-2, "Доступ заборонено!");
        }

        return PartialView(model);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> CorrDoc(CorrDocModel model)
    {
        // CorrDoc builds a corrective report by changing the loaded original report in memory and
        // then saving it.
        if (model.ReportId == null || model.ReportId == 0)
        {
            _logger.LogWarning("Користувач намагається створити коригуючий звіт на основі звіту з id = {reportId}", model.ReportId.HasValue ? model.ReportId.Value : "null");
            return new JsonResponse(-1, "Введено невірні дані.");
        }

        var accessResult = await CheckIfUserHasAccess(model.ReportId.Value);
        if (!accessResult.IsSuccess)
        {
            return new JsonResponse(accessResult);
        }

        if (!accessResult.Value)
        {
            _logger.LogWarning("Користувач намагається створити коригуючий звіт на основі звіту, до якого немає доступу (id = {reportId})", model.ReportId.Value);
            return new JsonResponse(-2, "Доступ заборонено!");
        }

        var getReportResult = await _docService.GetReportDataAsync(model.ReportId.Value, true);
        if (!getReportResult.IsSuccess)
        {
            return new JsonResponse(getReportResult);
        }

        var reportOriginal = getReportResult.Value;

        // The corrective copy is reset to status 0 and to document state HZU.
        reportOriginal.Status = 0;
        reportOriginal.DocStan = DocStan.HZU;

        // If no account ids are posted, accReports stays null and the corrective report carries no
        // account reports.
        List<CrsAccountReportDataModel>? accReports = null;

        if (!string.IsNullOrEmpty(model.AccountsReportIds))
        {
            // Ids arrive as a comma-separated list, such as "12,15". Each entry goes through
            // Convert.ToInt64, so a non-numeric entry throws.
            var accountReportIds = model.AccountsReportIds.Split(",").Select(x => Convert.ToInt64(x)).ToList();

            var getAccountsResult = await _docService.GetSelectedAccountReportsDataAsync(accountReportIds, reportOriginal.ReportInfos[0].ReportingFI.Id);
            if (!getAccountsResult.IsSuccess)
            {
                return new JsonResponse(getAccountsResult);
            }

            accReports = getAccountsResult.Value;
            foreach (var accountReport in accReports)
            {
                // Each selected account points back to its previous DocRefId through CorrDocRefId
                // and gets a new DocRefId of the form "UA-{SendingCompanyIN in upper case}-{GUID
                // in upper case}". Its DocTypeIndic is cleared.
                accountReport.DocSpec.CorrDocRefId = accountReport.DocSpec.DocRefId;
                accountReport.DocSpec.DocRefId = "UA-" + reportOriginal.SendingCompanyIN.ToUpper() + "-" + Guid.NewGuid().ToString().ToUpper();
                accountReport.DocSpec.DocTypeIndic = null;
            }
        }

        reportOriginal.MessageTypeIndic = CrsMessageTypeIndic.CRS702;
        var ctx = await this.Current();
        reportOriginal.Editor = ctx.UserName;
        reportOriginal.Timestamp = DateTime.Now;
        reportOriginal.ReportInfos[0].AccountReports = accReports;

        // The reporting institution's DocSpec is created if it is missing, and its type is always
        // set to the chosen model.Type.
        if (reportOriginal.ReportInfos[0].ReportingFI.DocSpec == null)
        {
            reportOriginal.ReportInfos[0].ReportingFI.DocSpec = new DocSpec { DocTypeIndic = model.Type };
        }
        else
        {
            reportOriginal.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic = model.Type;
        }

        // For any type other than OECD0, the institution gets a new DocRefId and keeps the old one
        // as CorrDocRefId. For OECD0 it keeps its DocRefId and CorrDocRefId is set to an empty
        // string.
        var orgFIDocRefId = reportOriginal.ReportInfos[0].ReportingFI.DocSpec.DocRefId;
        if (model.Type != CrsDocTypeIndic.OECD0)
        {
            reportOriginal.ReportInfos[0].ReportingFI.DocSpec.DocRefId = "UA-" + reportOriginal.SendingCompanyIN + "-" + Guid.NewGuid().ToString().ToUpper();
        }
        else
        {
            reportOriginal.ReportInfos[0].ReportingFI.DocSpec.DocRefId = orgFIDocRefId;
        }

        if (model.Type == CrsDocTypeIndic.OECD0)
        {
            reportOriginal.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId = string.Empty;
        }
        else
        {
            reportOriginal.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId = orgFIDocRefId;
        }

        // A new message reference of the form "UA{reporting year}-{SendingCompanyIN}-{GUID}" is
        // generated. Both receipts, the gate id and the deleted flag are reset so the copy starts
        // unsent.
        reportOriginal.MessageRefId = $"UA{reportOriginal.ReportingPeriod.Value.Year}-{reportOriginal.SendingCompanyIN}-{Guid.NewGuid().ToString().ToUpper()}";
        reportOriginal.ReceiptFirstDate = null;
        reportOriginal.ReceiptFirstAccepted = false;
        reportOriginal.ReceiptSecondDate = null;
        reportOriginal.ReceiptSecondAccepted = false;
        // The XML file name is derived from the already changed report, so it reflects the CRS702
        // type and the new references.
        reportOriginal.XmlName = await _docService.GetXmlFileName(reportOriginal) + ".XML";
        reportOriginal.GateId = null;
        reportOriginal.Deleted = false;

        var result = await _docService.AddReportDataAsync(reportOriginal);

        if (!result.IsSuccess)
        {
            return new JsonResponse(result);
        }

        // Returns the Id read from reportOriginal after saving, as plain JSON rather than a
        // JsonResponse.
        return Json(reportOriginal.Id);
    }

    [HttpPost]
    public async Task<IActionResult> GetAccountReports(DataTablesRequest state, long reportId)
    {
        var accessResult = await CheckIfUserHasAccess(reportId);
        if (!accessResult.IsSuccess)
        {
            return new JsonResponse(accessResult);
        }

        if (!accessResult.Value)
        {
            _logger.LogWarning("Користувач не має доступу до рахунків звіту {reportId}", reportId);
            return new JsonResponse(-2, "Доступ до рахунків заборонено!");
        }
        
        // Accounts are looked up through the report's reporting institution id, not the report id.
        var reportingFiId = await _docService.GetReportingFiIdByReportIdAsync(reportId); // ID звітуючої фінустанови

        // Fixed zero arguments, an empty search list and null are passed. The DataTables state
        // only shapes the response, with Item1 as the count and Item2 as the rows.
        var result = await _docService.GetAccountsViewModelAsync(reportingFiId, 0, 0, new List<Tuple<string, DataTablesSearch>>(), null);
        if (!result.IsSuccess)
        {
            return new JsonResponse(result);
        }

        var data = result.Value.Item2;

        return new JsonResponse(state.response(data, result.Value.Item1, 0));
    }

    public IActionResult UserOrgs(string? subtitle, string? attention)
    {
        // The two optional strings are passed to the view together as a tuple model.
        return PartialView((subtitle, attention));
    }

    [HttpPost]
    public async Task<IActionResult> GetUserOrgs()
    {
        var ctx = await this.Current();

        // Returns the organisations for the user and the current organisation. GetUserMainOrgs
        // below filters by user only.
        var orgs = await _docsService.GetUserOrgsAsync(ctx.UserCode, ctx.Org.Code);

        return new JsonResponse(orgs);
    }

    [HttpPost]
    public async Task<IActionResult> GetUserMainOrgs()
    {
        var ctx = await this.Current();

        var orgs = await _docsService.GetUserMainOrgsAsync(ctx.UserCode);

        return new JsonResponse(orgs);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public IActionResult CopyPopup()
    {
        // Unlike Index, the copy dialog offers years up to the next one and preselects the current
        // year.
        ViewBag.Years = GetYears();

        return PartialView("_CopyPopup");
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Copy(long id, int year)
    {
        // A zero id is rejected and logged before the access check.
        if (id == 0)
        {
            _logger.LogWarning("Користувач намагається скопіювати звіт з id = {reportId}", id);
            return new JsonResponse(-1, "Введено невірні дані.");
        }

        var accessResult = await CheckIfUserHasAccess(id);
        if (!accessResult.IsSuccess)
        {
            return new JsonResponse(accessResult);
        }

        if (!accessResult.Value)
        {
            _logger.LogWarning("Користувач намагається скопіювати звіт, до якого немає доступу (id = {reportId})", id);
            return new JsonResponse(-2, "Доступ заборонено!");
        }

        var ctx = await this.Current();
        string userName = ctx.UserName;
        // As in the imports, the key identifier goes to CopyAsync only in cloud mode.
        string? keyDrfo = null;
        if (_appConfig.Value.IsCloud)
        {
            keyDrfo = ctx.UserKeyDrfo;
        }

        var res = await _docsService.CopyAsync(id, userName, keyDrfo, year);

        // The Created action is logged against res.Value, which is the id that CopyAsync returns.
        await _docService.CreateDocumentAction(new DocumentActionModel { ReportId = res.Value, TimeStamp = DateTime.Now, Action = DocumentActionTypes.Created, UserId = ctx.UserCode, UserName = ctx.UserName });

        return new JsonResponse(res);
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Delete(List<long> ids)
    {
        // An empty id list is rejected before any lookup.
        if (ids.Count < 1)
        {
            return new JsonResponse(-1, "Введено невірні дані.");
        }

        var accessResult = await _docsService.GetReportsDataForAccessCheckAsync(ids);
        if (!accessResult.IsSuccess)
        {
            return new JsonResponse(accessResult);
        }

        var reports = accessResult.Value;

        await this.RefreshCurrent();
        var ctx = await this.Current();
        
        // Access to all the reports is required: the list must be non-empty, and every report must
        // belong to the user's main organisation with its PFU organisation either equal to it or
        // listed in OrgsPFU. This is the same rule as CheckIfUserHasAccess, checked for every
        // report.
        var hasAccess = reports.Any() && !reports.Any(r => ctx.Org.Code != r.OrgMainCode || r.OrgMainCode != r.OrgPFUCode && !ctx.Org.OrgsPFU.Any(s => s.Code == r.OrgPFUCode));
        // Any requested id that the access lookup did not return also denies the whole request, so
        // unknown ids cannot slip through.
        if (!hasAccess || ids.Except(reports.Select(r => r.Id)).Any())
        {
            _logger.LogWarning("Користувач намагається видалити звіти, до яких немає доступу (ids = {reportId})", string.Join(',', ids));
            return new JsonResponse(-2, "Ви не маєте доступу до всіх звітів!");
        }

        var res = await _docsService.DeleteAsync(ids);

        if (res.IsSuccess)
        {
            // A Deleted action is recorded for each posted id, but only after DeleteAsync
            // succeeds. A duplicated id is logged once for each time it appears in the list.
            foreach (var id in ids)
            {
                await _docService.CreateDocumentAction(new DocumentActionModel { ReportId = id, TimeStamp = DateTime.Now, Action = DocumentActionTypes.Deleted, UserId = ctx.UserCode, UserName = ctx.UserName });
            }
        }

        return new JsonResponse(res);
    }

    /// <summary>
    /// Returns a failed result if the report lookup fails, otherwise a success holding the access
    /// decision. Callers send failures back unchanged and treat a false value as -2. Access is
    /// granted only when the user's organisation is the report's main organisation and the report's
    /// PFU organisation is that same organisation or one listed in OrgsPFU.
    /// </summary>
    private async Task<Ardalis.Result.Result<bool>> CheckIfUserHasAccess(long reportId)
    {
        await this.RefreshCurrent();
        var ctx = await this.Current();

        var reportResult = await _docService.GetReportDataForAccessCheckAsync(reportId);
        if (!reportResult.IsSuccess)
        {
            // Converts the failed lookup into a failed Result<bool> so it can travel through the
            // same JsonResponse path.
            return Ardalis.Result.ResultExtensions.Map<DocInfoForAccessCheck, bool>(reportResult, null);
        }

        var report = reportResult.Value;

        var hasAccess = ctx.Org.Code == report.OrgMainCode && (report.OrgMainCode == report.OrgPFUCode || ctx.Org.OrgsPFU.Any(c => c.Code == report.OrgPFUCode));
        return Ardalis.Result.Result<bool>.Success(hasAccess);
    }

    /// <summary>
    /// Builds options from StartYear up to the year after the current one, with the current year
    /// selected. For a current year Y and a StartYear of Y-1, the options are Y-1, Y and Y+1.
    /// </summary>
    private List<SelectListItem> GetYears()
    {
        var years = new List<SelectListItem>();
        var year = _appConfig.Value.StartYear;
        while (year < DateTime.Now.Year + 2)
        {
            years.Add(new SelectListItem { Text = year.ToString(), Value = year.ToString(), Selected = year == DateTime.Now.Year });
            year++;
        }

        return years;
    }
}
