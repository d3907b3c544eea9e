/*
 * Serves the pages and JSON endpoints for a CRS report's whole life: drafting it from an
 * organisation's data, editing it and its accounts, Excel import, signing, sending it to a gate
 * over SOAP, checking, export, and showing its signature, notification and receipts. Most actions
 * first call CheckIfUserHasAccess, which refreshes the session and matches the report's
 * organisations to the user's. A failed lookup is returned as is, and a denial as code -2. Most
 * changing actions also write one audit entry. Signing sets Ready, unsigning sets New, a check
 * sets True or Erroneous and a successful send sets EnRoute; ChangePFU and ImportAccounts refuse
 * reports in forbiddenToChangeStatuses.
 */
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Services.CRS.SOAP;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Authorization;
using ComponentsCommon.Services.RefBook;
using Ardalis.Result;
using Components.Filters;
using Components.HtmlHelpers;
using Components.Utility;
using CryptoServices;
using Dapper;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Options;
using System.Data;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using ComponentsCommon.Extensions;
using CrsWeb.Models.Org;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Text;
using Microsoft.AspNetCore.Http.Extensions;
using CrsWeb.Models.PrintTmpl;
using CryptoPackedXml;
using Serilog;
using IResult = Ardalis.Result.IResult;
using CrsWeb.Models.RefBook;

namespace CrsWeb.Controllers
{
  /// <summary>
  /// Every action requires an authenticated user and passes through IfNoAccessFilter. All
  /// dependencies come in through the constructor. The only derived field is
  /// withLicenceOnlyMessage, which is looked up once and returned whenever a licence check fails.
  /// </summary>
  [Authorize]
  [IfNoAccessFilter]
  public class DocController : Controller
  {
    private readonly IOrgStore _orgStore;
    private readonly IRefBookStore _refBookStore;
    private readonly IDocService _docService;
    private readonly IImportService _importService;
    private readonly ICrypto _crypto;
    private readonly IGovGateService _govGateService;
    private readonly IPrintTmplMgr _printTmplMgr;
    private readonly IOptions<AppConfig> _appConfig;
    private readonly ILogger<DocController> _logger;
    private readonly IWebHostEnvironment _webHostEnvironment;
    private readonly ILicenceManager _licenceManager;
    private readonly ResourcesService _resources;
    /// <summary>
    /// Returned by ImportFileForm, GetXml, Send, Export and CheckLicence when the required licence
    /// is absent.
    /// </summary>
    private readonly string withLicenceOnlyMessage;

    public DocController(IOrgStore orgStore, IRefBookStore refBookStore, IDocService docService, IImportService importService, ICrypto crypto, IGovGateService govGateService, IPrintTmplMgr printTmplMgr, IOptions<AppConfig> appConfig, ILogger<DocController> logger, IWebHostEnvironment webHostEnvironment, ILicenceManager licenceManager, ResourcesService res)
    {
      _orgStore = orgStore;
      _refBookStore = refBookStore;
      _docService = docService;
      _importService = importService;
      _crypto = crypto;
      _govGateService = govGateService;
      _printTmplMgr = printTmplMgr;
      _appConfig = appConfig;
      _logger = logger;
      _webHostEnvironment = webHostEnvironment;
      _licenceManager = licenceManager;
      _resources = res;

      withLicenceOnlyMessage = _resources.Messages["withLicenceOnly"];
    }

    #region Головна сторінка з XML

    /// <summary>
    /// Handles two cases by id. With id 0 it builds a new draft from the orgCode organisation,
    /// saves it and redirects to the draft's own id; type and orgCode are required then. Any other
    /// id opens an existing report in these steps: access check, load, switch the session
    /// organisation, load the last check protocol, record the open in the audit journal, fill the
    /// dropdown lists and render the view.
    /// </summary>
    public async Task<IActionResult> Doc(long id, CrsMessageTypeIndic? type, long? orgCode)
    {
      // The session context is read once up front. The creation path needs the user and the
      // current organisation, and the open path needs them for SetOrg and the audit entry.
      var ctx = await this.Current();

      // An id of 0 means "create a new report": a draft is built from the organisation's data,
      // saved, and the browser is redirected to its real id.
      if (id == 0)
      {
        if (type == null || orgCode == null)
        {
          return NotFound();
        }

        var now = DateTime.Now;
        var year = now.Year;
        // The reporting year comes from the "Period" cookie. If the cookie is missing or not a
        // number, TryParse sets year to 0, and the next line falls back to the current year.
        Int32.TryParse(HttpContext.Request.Cookies["Period"], out year);
        if (year == 0) { year = DateTime.Now.Year; }

        // GetOrgAsync is given the user code. A null result, whatever its cause, ends the request
        // with 404 before anything is written.
        var org = await _orgStore.GetOrgAsync(orgCode.Value, ctx.UserCode);

        if (org == null)
        {
          return NotFound();
        }
        // An organisation is accepted when it is a sub-organisation (ParentId set) or when it is
        // the user's current organisation.
        if (!(org.ParentId != null || org.Code == ctx.Org.Code)) { return NotFound(); }

        // A top-level organisation passes here directly. A sub-organisation passes only if it is
        // listed among the current organisation's OrgsPFU.
        if (org.ParentId == null || ctx.Org.OrgsPFU.Any(s => org.Code == s.Code))
        {
          // Doc creates exactly one ReportInfos entry. ChangePFU and ImportAccounts later read it
          // as ReportInfos[0].
          List<CrsReportInfoDataModel> reportInfos = new List<CrsReportInfoDataModel> { };

          // DocSpec starts empty so that its DocRefId can be filled below, once the department
          // code is known.
          var reportingFI = new CrsReportInfoDataModel()
          {
            ReportingFI = new OrganisationExtension()
            {
              DocSpec = new DocSpec()
            }
          };

          // One OrganisationName is built per stored name, in the same order. ChangePFU later
          // matches names by position, so this order matters when the organisation changes.
          reportingFI.ReportingFI.Name = org.Names.Select(n =>
          {
            // Name types are stored as strings and parsed into CrsNameType. An unknown value makes
            // Enum.Parse throw, so the reference data must match the enum.
            return new OrganisationName { Value = n.Name, NameType = string.IsNullOrEmpty(n.Type) ? null : Enum.Parse<CrsNameType>(n.Type) };

          }).ToList();

          // ids is only another reference to the same OrganisationExtension, so setting
          // ResCountryCode on it fills reportingFI.ReportingFI.
          var ids = reportingFI.ReportingFI;

          var inn = new List<CrsCountryCode?> { };
          // Residency becomes a one-element list. The element is null when the stored value is
          // empty; otherwise it is the parsed country code, and Enum.Parse throws for a value that
          // is not a CrsCountryCode name.
          inn.Add(string.IsNullOrEmpty(org.Residency) ? null : Enum.Parse<CrsCountryCode>(org.Residency));
          ids.ResCountryCode = inn;

          // Адреса
          reportingFI.ReportingFI.Address = org.Addresses.Select(a =>
          {
            // Each stored address maps field by field. Type and Country are parsed like the name
            // types, and the free-form text goes to AddressFree next to the structured AddressFix.
            return new CrsRepAddress
            {
              LegalAddressTypeValue = !String.IsNullOrEmpty(a.Type) ? Enum.Parse<CrsLegalAddressType>(a.Type) : null,
              CountryCode = !String.IsNullOrEmpty(a.Country) ? Enum.Parse<CrsCountryCode>(a.Country) : null,
              AddressFix = new AddressFix()
              {
                City = a.City,
                BuildingIdentifier = a.Building,
                CountrySubentity = a.Region,
                DistrictName = a.District,
                FloorIdentifier = a.Floor,
                PostCode = a.Index,
                Street = a.Street,
                SuiteIdentifier = a.OfficeApartment,
                POB = a.Box
              },
              AddressFree = a.FreeForm
            };

          }).ToList();

          // identification numbers
          if (org.ParentId != null)
          {
            // A sub-organisation reports its own stored identification numbers, each with an
            // optional issuing country. A top-level organisation instead gets a single TIN built
            // from its EDRPOU and issued by UA. ChangePFU builds its list the same way.
            reportingFI.ReportingFI.In = org.IdentNums.Select(i =>
            {
              return new InType
              {
                INType = i.Type,
                IssuedBy = String.IsNullOrEmpty(i.Country) ? null : Enum.Parse<CrsCountryCode>(i.Country),
                Value = i.Num
              };

            }).ToList();
          }
          else
          {
            reportingFI.ReportingFI.In = new List<InType>
            {
              new InType
              {
                Value = org.Edrpou,
                IssuedBy = CrsCountryCode.UA,
                INType = "TIN"
              }
            };
          }

          reportInfos.Add(reportingFI);

          // OrgMainCode is the parent for a sub-organisation and orgCode itself otherwise, which
          // is the value CheckIfUserHasAccess compares against. For a sub-organisation,
          // EdrpouSender comes from a second lookup of the parent. ReportingPeriod is 31 December
          // of the chosen year.
          var newModel = new CrsReportDataModel
          {
            OrgPFUCode = orgCode.Value,
            OrgMainCode = org.ParentId == null ? orgCode.Value : org.ParentId.Value,
            EdrpouSender = org.ParentId != null ? (await _orgStore.GetOrgAsync(org.ParentId.Value, ctx.UserCode)).Edrpou : org.Edrpou,
            MessageTypeIndic = type.Value,
            ReportingPeriod = new DateTime(year, 12, 31),
            TransmittingCountry = CrsCountryCode.UA,
            ReceivingCountry = CrsCountryCode.UA,
            MessageType = CrsMessageType.CRS,
            Editor = ctx.UserName,
            SendingCompanyIN = org.Dept,
            Contact = org.Contacts,
            Timestamp = DateTime.Now,
            FormId = await _docService.GetFormIdByCharCodeAsync("CRS00101"),
            DocStan = DocStan.HZ,
            ReportInfos = reportInfos
          };

          // The MessageRefId has the shape UA{year}-{DEPT}-{GUID}, for example
          // "UA2024-ABC-1B2C...". Save relies on this shape to swap the year in place.
          newModel.MessageRefId = $"UA{newModel.ReportingPeriod.Value.Year}-{newModel.SendingCompanyIN.ToUpper()}-{Guid.NewGuid().ToString().ToUpper()}";
          // DocRefId has the shape "UA-{DEPT}-{GUID}", in upper case. A null SendingCompanyIN
          // would throw on ToUpper here.
          newModel.ReportInfos[0].ReportingFI.DocSpec.DocRefId = "UA-" + newModel.SendingCompanyIN.ToUpper() + "-" + Guid.NewGuid().ToString().ToUpper();

          // The file name is requested after MessageRefId is set, in case GetXmlFileName uses it.
          // The ".XML" suffix is added here; Export later lowers it to ".xml".
          newModel.XmlName = (await _docService.GetXmlFileName(newModel)) + ".XML";

          // In cloud mode ctx.UserKeyDrfo is stored as EditorIpn. Save, ChangePFU and the account
          // actions repeat this.
          if (_appConfig.Value.IsCloud)
          {
            newModel.EditorIpn = ctx.UserKeyDrfo;
          }


          // The audit "Created" action is written only after the insert succeeds, because it needs
          // newModel.Id as assigned by AddReportDataAsync.
          var addResult = await _docService.AddReportDataAsync(newModel);

          // A failed insert returns its result directly, so neither the audit entry nor the
          // redirect happens.
          if (!addResult.IsSuccess)
          {
            return new JsonResponse(addResult);
          }

          await _docService.CreateDocumentAction(new DocumentActionModel()
          {
            ReportId = newModel.Id,
            TimeStamp = DateTime.Now,
            Action = DocumentActionTypes.Created,
            UserId = ctx.UserCode,
            UserName = ctx.UserName
          });

          // After the redirect the browser holds the draft's real id. Reloading then opens the
          // saved draft through the id branch instead of creating another one.
          return RedirectToAction("Doc", new { id = newModel.Id });
        }

        // Reached when the organisation is a sub-organisation that the current organisation does
        // not list in OrgsPFU.
        return NotFound();
      }

      // A failed lookup comes back as a failed Result and is returned unchanged. A false value
      // means the report was found but the user has no right to it.
      var checkAccessResult = await CheckIfUserHasAccess(id);

      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }

      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до звіту {reportId}", id);
        return new JsonResponse(-2, $"Доступ заборонено!");
      }

      // Called without the true flag that ImportAccounts, Export, GetXml and Send pass to include
      // the accounts.
      var result = await _docService.GetReportDataAsync(id);
      if (!result.IsSuccess)
      {
        return new JsonResponse(result);
      }

      var model = result.Value;

      // Opening a report switches the session's current organisation to the report's main
      // organisation, so the views that follow run in that context.
      var mainOrg = await this.GetOrg(ctx, model.OrgMainCode);
      // If the main organisation is not found for this context, the session organisation stays as
      // it was and the report still opens.
      if (mainOrg != null)
      {
        await this.SetOrg(ctx, mainOrg, true);
      }

      // Протокол перевірки помилок
      var protocolErrors = await _docService.GetCheckProtocolErrorsAsync(id);

      if (!protocolErrors.IsSuccess)
      {
        return new JsonResponse((IResult)protocolErrors);
      }

      // The tab shows the protocol saved by the last CheckReportAsync run, so opening a report
      // does not run the check again.
      ViewBag.ProtocolTab = protocolErrors.Value;

      // When the "skipJournalOperRecordAdding" cookie is present, no audit entry is written this
      // once, and the cookie is removed so the next request is logged again.
      if (HttpContext.Request.Cookies["skipJournalOperRecordAdding"] == null)
      {
        // Only the latest audit entry is consulted. If it belongs to another user or is not
        // Opened, a new Opened entry is added. Save, ChangePFU and the account actions use the
        // same test but write Redacted.
        var lastDocAct = await _docService.GetLastDocumentAction(id);

        if (!lastDocAct.IsSuccess)
        {
          return new JsonResponse((IResult)lastDocAct);
        }

        // Repeated opens by the same user refresh the date of their last "Opened" entry, so the
        // audit journal is not flooded with duplicates.
        if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
          && lastDocAct.Value.UserId == ctx.UserCode)
        {
          await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
        }
        else
        {
          await _docService.CreateDocumentAction(new DocumentActionModel()
          {
            ReportId = model.Id,
            TimeStamp = DateTime.Now,
            Action = DocumentActionTypes.Opened,
            UserId = ctx.UserCode,
            UserName = ctx.UserName
          });
        }
      }
      else
      {
        // Deleting the cookie in the response means only this one request skips the journal. Save
        // does the same.
        HttpContext.Response.Cookies.Delete("skipJournalOperRecordAdding");
      }

      // GetLists puts the name-type and address-type lists into ViewBag for the view's dropdowns.
      await GetLists();

      ViewBag.IsProduction = _webHostEnvironment.IsProduction();

      // These numbers are hint identifiers shown in the view. Cloud and on-premise builds use
      // different ones.
      if (_appConfig.Value.IsCloud)
      {
        ViewBag.SelectedHint = 148;
      }
      else
      {
        ViewBag.SelectedHint = 251;
      }

      return View(model);
    }

    /// <summary>
    /// ValueCountLimit is raised to int.MaxValue because a report with many accounts posts far more
    /// form fields than the default limit allows.
    /// </summary>
    [ValidateAntiForgeryToken]
    [HttpPost]
    [RequestFormLimits(ValueCountLimit = int.MaxValue)]
    public async Task<IActionResult> Save(CrsReportDataModel model)
    {
      // The posted Id is checked against the stored report. A form posted for a report the user
      // cannot reach is refused before anything is read or written.
      var checkAccessResult = await CheckIfUserHasAccess(model.Id);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається зберегти/змінити звіт, до якого не має доступу (id = {Id}).", model.Id);
        return new JsonResponse(-2, "Доступ до звіту заборонено!");
      }

      var getReportDataResult = await _docService.GetReportDataAsync(model.Id);
      if (!getReportDataResult.IsSuccess)
      {
        return new JsonResponse((IResult)getReportDataResult);
      }
      // The stored version supplies the previous year, status, file name and message type. The
      // steps below compare against these or copy them back.
      var oldModel = getReportDataResult.Value;

      // When the reporting year changes, a MessageRefId in the generated format gets its year
      // rewritten in place.
      if (oldModel.ReportingPeriod.Value.Year != model.ReportingPeriod.Value.Year)
      {
        // The pattern matches UA, four digits, the department code, and a GUID. SendingCompanyIN
        // is inserted without escaping, so regex characters in it change the match.
        var regex = "^(UA\\d{4}\\-" + model.SendingCompanyIN + "\\-[\\da-fA-F]{8}\\-[\\da-fA-F]{4}\\-[\\da-fA-F]{4}\\-[\\da-fA-F]{4}\\-[\\da-fA-F]{12})$";
        // A MessageRefId that does not match the generated format, such as one entered by hand, is
        // kept as posted even when the year changes.
        if (!string.IsNullOrEmpty(model.MessageRefId))
        {
          if (Regex.IsMatch(model.MessageRefId, regex))
          {
            // Substring(6) drops "UA" plus the four-digit year. For example, "UA2023-ABC-..." with
            // year 2024 becomes "UA2024-ABC-...".
            model.MessageRefId = $"UA{model.ReportingPeriod.Value.Year}" + model.MessageRefId.Substring(6);
          }
        }
      }

      // The file name is regenerated only when the status or the year changes. Otherwise the
      // stored name is kept, so the exported file name stays stable.
      if (model.DocStan != oldModel.DocStan || (model.ReportingPeriod.Value.Year != oldModel.ReportingPeriod.Value.Year))
      {
        // GetXmlFileName sees the posted model, so the new status and year go into the name. The
        // suffix is added the same way as in Doc.
        model.XmlName = (await _docService.GetXmlFileName(model)) + ".XML";
      }
      else
      {
        model.XmlName = oldModel.XmlName;
      }

      // The message type and the countries are always taken from the server, never from the posted
      // form.
      model.MessageTypeIndic = oldModel.MessageTypeIndic;
      model.TransmittingCountry = CrsCountryCode.UA;
      model.ReceivingCountry = CrsCountryCode.UA;

      // Editor and Timestamp come from the session and the server clock, replacing anything the
      // form posted.
      var ctx = await this.Current();
      model.Editor = ctx.UserName;
      model.Timestamp = DateTime.Now;

      if (_appConfig.Value.IsCloud)
      {
        model.EditorIpn = ctx.UserKeyDrfo;
      }

      // A failed update returns here, before the read-back and before any audit entry.
      var modelResult = await _docService.UpdateReportDataAsync(model);

      if (!modelResult.IsSuccess)
      {
        return new JsonResponse((IResult)modelResult);
      }

      var settings = new JsonSerializerSettings();
      // The reloaded report is serialized with attribute-driven JSON settings bypassed and the
      // *Specified flags left out, so the client receives plain property names.
      settings.ContractResolver = new IgnoreJsonAttributesResolver() { IgnoreIsSpecifiedMembers = true };

      // The report is read back after the update, so the client receives the stored state rather
      // than an echo of its own form.
      var ret = await _docService.GetReportDataAsync(model.Id);

      if (!ret.IsSuccess)
      {
        return new JsonResponse((IResult)ret);
      }

      // The audit step matches Doc, but a new entry here is Redacted. When the last entry is this
      // user's own Opened one, only its date is refreshed. A save right after opening therefore
      // leaves an Opened entry with a newer time, not a Redacted one.
      if (HttpContext.Request.Cookies["skipJournalOperRecordAdding"] == null)
      {
        var lastDocAct = await _docService.GetLastDocumentAction(model.Id);

        if (!lastDocAct.IsSuccess)
        {
          return new JsonResponse((IResult)lastDocAct);
        }

        if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
          && lastDocAct.Value.UserId == ctx.UserCode)
        {
          await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
        }
        else
        {
          await _docService.CreateDocumentAction(new DocumentActionModel()
          {
            ReportId = model.Id,
            TimeStamp = DateTime.Now,
            Action = DocumentActionTypes.Redacted,
            UserId = ctx.UserCode,
            UserName = ctx.UserName
          });
        }
      }
      else
      {
        HttpContext.Response.Cookies.Delete("skipJournalOperRecordAdding");
      }

      // Code 0 marks success. The third argument carries the report already serialized with the
      // settings above, so the client gets a JSON string in that field.
      return new JsonResponse(0, null, JsonConvert.SerializeObject(ret.Value, settings));
    }

    /// <summary>
    /// Заповнення даних підприємства для нового зміненого Центру обробки даних з вебсервісу
    /// </summary>
    /// <param name="id">ід поточного звіту</param>
    /// <param name="orgPFUCode">код організації</param>
    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> ChangePFU(long id, long orgPFUCode)
    {
      // This checks access to the report only. Access to the target organisation is tested
      // separately, once the report is known to be changeable.
      var checkAccessResult = await CheckIfUserHasAccess(id);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається зберегти/змінити звіт, до якого не має доступу (id = {Id}).", id);
        return new JsonResponse(-2, "Доступ до звіту заборонено!");
      }

      var getReportDataResult = await _docService.GetReportDataAsync(id);
      if (!getReportDataResult.IsSuccess)
      {
        return new JsonResponse((IResult)getReportDataResult);
      }

      var report = getReportDataResult.Value;

      // ChangePFU refuses reports that are signed, sent or answered, because it regenerates
      // references that may already have been submitted.
      if (forbiddenToChangeStatuses.Contains((ReportStatus)report.Status))
      {
        return new JsonResponse(-1, $"Звіт знаходиться в статусі '{((ReportStatus)report.Status).GetDescription()}' і не може бути змінений.");
      }

      var ctx = await this.Current();

      // The target organisation is looked up with the user code. A null result is treated as no
      // access to it and answered with code -2.
      var org = await _orgStore.GetOrgAsync(orgPFUCode, ctx.UserCode);
      if (org == null)
      {
        _logger.LogWarning("Користувач намагається завантажити дані організації, до якої не має доступу (Code = {orgPFUcode}).", orgPFUCode);
        return new JsonResponse(-2, $"Доступ до організації заборонено!");
      }

      // A CRS702 report is tied to the organisation it was created for. Switching it to another
      // organisation is refused.
      if (report.MessageTypeIndic == CrsMessageTypeIndic.CRS702 && report.OrgPFUCode != orgPFUCode)
      {
        // The message names the report type and the organisation the report belongs to. If that
        // lookup returns null, the name part is empty.
        var test = report.MessageTypeIndic.GetDescription();
        var curOrg = await _orgStore.GetOrgAsync(report.OrgPFUCode, ctx.UserCode);
        return new JsonResponse(-1, $"Для звітів з типом звіту '{test}' не можна вказати іншу організацію. Звіт було створено для {curOrg?.Name}.");
      }

      // This is the same main-organisation rule as in Doc: the parent for a sub-organisation, and
      // the organisation itself otherwise.
      report.OrgPFUCode = org.Code;
      report.OrgMainCode = org.ParentId == null ? org.Code : org.ParentId.Value;
      // For a sub-organisation, the sender EDRPOU is taken from the session's current
      // organisation, not looked up from the parent as in Doc.
      report.EdrpouSender = org.ParentId != null ? ctx.Org.Edrpou : org.Edrpou; // ЄДРПОУ відправника
      report.SendingCompanyIN = org.Dept; // Код підрозділу
      report.Contact = org.Contacts; // Контакти
      // Changing the organisation produces a new MessageRefId and a new DocRefId, with fresh
      // GUIDs.
      report.MessageRefId = $"UA{report.ReportingPeriod.Value.Year}-{report.SendingCompanyIN?.ToUpper()}-{Guid.NewGuid().ToString().ToUpper()}";
      report.TransmittingCountry = CrsCountryCode.UA;
      report.ReceivingCountry = CrsCountryCode.UA;

      // Юрособа або фізособа-підприємець
      var reportingFI = report.ReportInfos[0].ReportingFI;
      // With the ?. operator, a null department code gives an empty middle part ("UA--" followed
      // by the GUID) instead of an exception.
      reportingFI.DocSpec.DocRefId = "UA-" + report.SendingCompanyIN?.ToUpper() + "-" + Guid.NewGuid().ToString().ToUpper();

      // names
      if (reportingFI.Name.Count == org.Names.Count)
      {
        // Names are reconciled by position. Shared positions are overwritten and marked Edited,
        // surplus organisation names are appended as Added, and surplus existing names are kept
        // but marked Deleted. For example, 2 existing and 3 new names give Edited, Edited, Added,
        // while 3 existing and 1 new give Edited, Deleted, Deleted.
        for (int i = 0; i < reportingFI.Name.Count; i++)
        {
          reportingFI.Name[i].Action = RecordAction.Edited;
          reportingFI.Name[i].Value = org.Names[i].Name; // Повне найменування
          reportingFI.Name[i].NameType = string.IsNullOrEmpty(org.Names[i].Type) ? null : Enum.Parse<CrsNameType>(org.Names[i].Type); // Тип найменування                
        }
      }
      else if (reportingFI.Name.Count < org.Names.Count)
      {
        for (int i = 0; i < reportingFI.Name.Count; i++)
        {
          reportingFI.Name[i].Action = RecordAction.Edited;
          reportingFI.Name[i].Value = org.Names[i].Name; // Повне найменування
          reportingFI.Name[i].NameType = string.IsNullOrEmpty(org.Names[i].Type) ? null : Enum.Parse<CrsNameType>(org.Names[i].Type); // Тип найменування
        }

        // Positions past the existing count exist only in the organisation data, so they become
        // new entries marked Added.
        for (int i = reportingFI.Name.Count; i < org.Names.Count; i++)
        {
          reportingFI.Name.Add(new OrganisationName
          {
            Action = RecordAction.Added,
            NameType = string.IsNullOrEmpty(org.Names[i].Type) ? null : Enum.Parse<CrsNameType>(org.Names[i].Type), // Тип найменування
            Value = org.Names[i].Name // Повне найменування
          });
        }
      }
      else
      {
        for (int i = 0; i < org.Names.Count; i++)
        {
          reportingFI.Name[i].Action = RecordAction.Edited;
          reportingFI.Name[i].Value = org.Names[i].Name; // Повне найменування
          reportingFI.Name[i].NameType = string.IsNullOrEmpty(org.Names[i].Type) ? null : Enum.Parse<CrsNameType>(org.Names[i].Type); // Тип найменування                
        }

        // Entries beyond the organisation's names are not removed from the list. Only their Action
        // changes to Deleted, so they stay in the list with that marker.
        for (int i = org.Names.Count; i < reportingFI.Name.Count; i++)
        {
          reportingFI.Name[i].Action = RecordAction.Deleted;
        }
      }

      // ids: TIN, LEI, COUNTRY
      var newIds = org.ParentId != null ? org.IdentNums.Select(i =>
      {
        // Built exactly as in Doc: the stored numbers for a sub-organisation, otherwise a single
        // UA-issued TIN from EDRPOU. The new list is only a source; its values are copied onto the
        // existing entries below.
        return new InType
        {
          INType = i.Type,
          IssuedBy = String.IsNullOrEmpty(i.Country) ? null : Enum.Parse<CrsCountryCode>(i.Country),
          Value = i.Num
        };

      }).ToList() : new List<InType>
      {
          new InType
          {
            Value = org.Edrpou,
            IssuedBy = CrsCountryCode.UA,
            INType = "TIN"
          }
      };

      // Identification numbers are reconciled by position with the same Edited, Added and Deleted
      // rule used for names.
      if (reportingFI.In.Count == newIds.Count)
      {
        for (int i = 0; i < reportingFI.In.Count; i++)
        {
          reportingFI.In[i].Action = RecordAction.Edited;
          reportingFI.In[i].Value = newIds[i].Value;
          reportingFI.In[i].IssuedBy = newIds[i].IssuedBy;
          reportingFI.In[i].INType = newIds[i].INType;
        }
      }
      else if (reportingFI.In.Count < newIds.Count)
      {
        for (int i = 0; i < reportingFI.In.Count; i++)
        {
          reportingFI.In[i].Action = RecordAction.Edited;
          reportingFI.In[i].Value = newIds[i].Value;
          reportingFI.In[i].IssuedBy = newIds[i].IssuedBy;
          reportingFI.In[i].INType = newIds[i].INType;
        }

        for (int i = reportingFI.In.Count; i < newIds.Count; i++)
        {
          reportingFI.In.Add(new InType
          {
            Action = RecordAction.Added,
            Value = newIds[i].Value,
            IssuedBy = newIds[i].IssuedBy,
            INType = newIds[i].INType
          });
        }
      }
      else
      {
        for (int i = 0; i < newIds.Count; i++)
        {
          reportingFI.In[i].Action = RecordAction.Edited;
          reportingFI.In[i].Value = newIds[i].Value;
          reportingFI.In[i].IssuedBy = newIds[i].IssuedBy;
          reportingFI.In[i].INType = newIds[i].INType;
        }

        // For example, 2 existing numbers and a top-level organisation's single TIN leave the
        // first entry Edited to that TIN and the second marked Deleted.
        for (int i = newIds.Count; i < reportingFI.In.Count; i++)
        {
          reportingFI.In[i].Action = RecordAction.Deleted;
        }
      }

      // Residency is replaced outright with a fresh one-element list rather than reconciled by
      // position.
      var resCountryCode = new List<CrsCountryCode?> { };
      resCountryCode.Add(String.IsNullOrEmpty(org.Residency) ? null : Enum.Parse<CrsCountryCode>(org.Residency));
      reportingFI.ResCountryCode = resCountryCode;

      // adresses
      var newAdresses = org.Addresses.Select(a =>
      {
        return new CrsRepAddress
        {
          LegalAddressTypeValue = !String.IsNullOrEmpty(a.Type) ? Enum.Parse<CrsLegalAddressType>(a.Type) : null,
          CountryCode = !String.IsNullOrEmpty(a.Country) ? Enum.Parse<CrsCountryCode>(a.Country) : null,
          AddressFix = new AddressFix()
          {
            City = a.City,
            BuildingIdentifier = a.Building,
            CountrySubentity = a.Region,
            DistrictName = a.District,
            FloorIdentifier = a.Floor,
            PostCode = a.Index,
            Street = a.Street,
            SuiteIdentifier = a.OfficeApartment,
            POB = a.Box
          },
          AddressFree = a.FreeForm
        };

      }).ToList();

      // Addresses are reconciled by position with the same rule. AddressFix objects are shared
      // with the freshly built list, not copied.
      if (reportingFI.Address.Count == newAdresses.Count)
      {
        for (int i = 0; i < reportingFI.Address.Count; i++)
        {
          reportingFI.Address[i].Action = RecordAction.Edited;
          reportingFI.Address[i].LegalAddressTypeValue = newAdresses[i].LegalAddressTypeValue;
          reportingFI.Address[i].CountryCode = newAdresses[i].CountryCode;
          reportingFI.Address[i].AddressFix = newAdresses[i].AddressFix;
          reportingFI.Address[i].AddressFree = newAdresses[i].AddressFree;
        }
      }
      else if (reportingFI.Address.Count < newAdresses.Count)
      {
        for (int i = 0; i < reportingFI.Address.Count; i++)
        {
          reportingFI.Address[i].Action = RecordAction.Edited;
          reportingFI.Address[i].LegalAddressTypeValue = newAdresses[i].LegalAddressTypeValue;
          reportingFI.Address[i].CountryCode = newAdresses[i].CountryCode;
          reportingFI.Address[i].AddressFix = newAdresses[i].AddressFix;
          reportingFI.Address[i].AddressFree = newAdresses[i].AddressFree;
        }

        for (int i = reportingFI.Address.Count; i < newAdresses.Count; i++)
        {
          reportingFI.Address.Add(new CrsRepAddress
          {
            Action = RecordAction.Added,
            LegalAddressTypeValue = newAdresses[i].LegalAddressTypeValue,
            CountryCode = newAdresses[i].CountryCode,
            AddressFix = newAdresses[i].AddressFix,
            AddressFree = newAdresses[i].AddressFree
          });
        }
      }
      else
      {
        for (int i = 0; i < newAdresses.Count; i++)
        {
          reportingFI.Address[i].Action = RecordAction.Edited;
          reportingFI.Address[i].LegalAddressTypeValue = newAdresses[i].LegalAddressTypeValue;
          reportingFI.Address[i].CountryCode = newAdresses[i].CountryCode;
          reportingFI.Address[i].AddressFix = newAdresses[i].AddressFix;
          reportingFI.Address[i].AddressFree = newAdresses[i].AddressFree;
        }

        for (int i = newAdresses.Count; i < reportingFI.Address.Count; i++)
        {
          reportingFI.Address[i].Action = RecordAction.Deleted;
        }
      }

      // update docrefid for edited and created accounts 
      var resUpdateAccDocRefId = await _docService.UpdateAccountsDocRefId(reportingFI.Id, report.SendingCompanyIN);

      // UpdateAccountsDocRefId is given the ReportingFI id and the new department code. If it
      // fails, the report update below is not attempted.
      if (!resUpdateAccDocRefId.IsSuccess)
      {
        return new JsonResponse((IResult)resUpdateAccDocRefId);
      }

      report.Editor = ctx.UserName;
      report.Timestamp = DateTime.Now;

      if (_appConfig.Value.IsCloud)
      {
        report.EditorIpn = ctx.UserKeyDrfo;
      }

      // The update result is returned at the end, but the audit entry is written even when the
      // update fails.
      var res = await _docService.UpdateReportDataAsync(report);

      // A failure while reading the last audit entry is returned in place of the update result.
      var lastDocAct = await _docService.GetLastDocumentAction(id);

      if (!lastDocAct.IsSuccess)
      {
        return new JsonResponse((IResult)lastDocAct);
      }

      if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
        && lastDocAct.Value.UserId == ctx.UserCode)
      {
        await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
      }
      else
      {
        await _docService.CreateDocumentAction(new DocumentActionModel()
        {
          ReportId = id,
          TimeStamp = DateTime.Now,
          Action = DocumentActionTypes.Redacted,
          UserId = ctx.UserCode,
          UserName = ctx.UserName
        });
      }

      return new JsonResponse(res);
    }


    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<JsonResult> Delete(long id)
    {
      // Only a successful delete writes a Deleted audit entry. Restore reverses it, and
      // DeletePermanently proceeds only once the report's Deleted flag is set.
      var checkAccessResult = await CheckIfUserHasAccess(id);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається видалитии звіт, до якого не має доступу (id = {Id}).", id);
        return new JsonResponse(-2, "Доступ до звіту заборонено!");
      }

      var res = await _docService.DeleteReportAsync(id);

      if (res.IsSuccess)
      {
        var ctx = await this.Current();

        await _docService.CreateDocumentAction(new DocumentActionModel()
        {
          ReportId = id,
          TimeStamp = DateTime.Now,
          Action = DocumentActionTypes.Deleted,
          UserId = ctx.UserCode,
          UserName = ctx.UserName
        });
      }

      return new JsonResponse(res);
    }

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<JsonResult> Restore(long id)
    {
      var checkAccessResult = await CheckIfUserHasAccess(id);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається відновити з видалених звіт, до якого не має доступу (id = {Id}).", id);
        return new JsonResponse(-2, "Доступ до звіту заборонено!");
      }

      var ctx = await this.Current();

      // A failed restore is returned without an audit entry, even though the context was already
      // read.
      var res = await _docService.RestoreReportAsync(id);

      if (res.IsSuccess)
      {
        await _docService.CreateDocumentAction(new DocumentActionModel()
        {
          ReportId = id,
          TimeStamp = DateTime.Now,
          Action = DocumentActionTypes.Restored,
          UserId = ctx.UserCode,
          UserName = ctx.UserName
        });
      }

      return new JsonResponse(res);
    }

    #endregion


    #region CrsAccount of Doc

    /// <summary>
    /// Returns the account editor partial. An id of 0 means a new account under reportingFiId; any
    /// other id means the existing account with that id. In both cases access is checked against
    /// the owning report, found from the account or from the ReportingFi.
    /// </summary>
    public async Task<IActionResult> Account(long id, long? reportingFiId, string sendingCompanyIN, bool isCorrDoc)
    {
      // The default is "no access" (false), so every branch has to set a real result.
      Result<bool> checkAccessResult = new Result<bool>(false);

      if (id != 0)
      {
        // GetReportIdByAccountIdAsync maps the account to its report, so the access check covers
        // the report that owns the account.
        var reportId = await _docService.GetReportIdByAccountIdAsync(id);
        checkAccessResult = await CheckIfUserHasAccess(reportId);
      }
      else
      {
        // For a new account, reportingFiId must be supplied. Reading .Value on null throws.
        var reportId = await _docService.GetReportIdByReportingFiId(reportingFiId.Value);
        checkAccessResult = await CheckIfUserHasAccess(reportId);
      }

      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до рахунку {Id}, підзвітна організація {reportingFiId}", id, reportingFiId);
        return new JsonResponse(-2, $"Доступ заборонено!");
      }

      var model = new CrsAccountReportDataModel();
      if (id == 0)
      {
        // A new account is pre-filled with one empty entry in each nested list, so the partial
        // view has one row of each to render and bind.
        model = new CrsAccountReportDataModel
        {
          IsJur = true,
          ReportingFiId = reportingFiId.Value,
          DocSpec = new DocSpec
          {
            DocRefId = "UA-" + sendingCompanyIN?.ToUpper() + "-" + Guid.NewGuid().ToString().ToUpper(),
          },
          Organisation = new Organisation
          {
            Name = new List<OrganisationName> { new OrganisationName() },
            In = new List<InType> { new InType() },
            Address = new List<CrsRepAddress> { new CrsRepAddress() { AddressFix = new AddressFix() } },
          },
          Individual = new Person
          {
            Tin = new List<Tin> { new Tin() },
            Address = new List<CrsRepAddress> { new CrsRepAddress() { AddressFix = new AddressFix() } },
            BirthInfo = new BirthInfo { CountryInfo = new CountryInfo() }
          },
          AccountBalance = new Amount()
        };
      }
      else
      {
        // Existing accounts are loaded without their payments. The Payments action serves those to
        // the payments table separately.
        model = await _docService.GetAccountReportRepDataNoPaymentsAsync(id);
      }

      // IsCorrDoc is only passed through to the view.
      ViewBag.IsCorrDoc = isCorrDoc;
      // GetAccountLists fills the account-number, controlling-person, name and address dropdowns.
      await GetAccountLists();

      return PartialView(model);
    }


    [ValidateAntiForgeryToken]
    [HttpPost]
    [RequestFormLimits(ValueCountLimit = int.MaxValue)]
    public async Task<IActionResult> Account(CrsAccountReportDataModel model, bool isCorrDoc)
    {
      // reportId is declared outside the branches because the audit entry at the end needs it for
      // both new and existing accounts.
      var reportId = 0L;
      var checkAccessResult = new Result<bool>(false);
      if (model.Id != 0)
      {
        reportId = await _docService.GetReportIdByAccountIdAsync(model.Id);
        checkAccessResult = await CheckIfUserHasAccess(reportId);
      }
      else
      {
        reportId = await _docService.GetReportIdByReportingFiId(model.ReportingFiId);
        checkAccessResult = await CheckIfUserHasAccess(reportId);
      }

      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до рахунку {Id}, підзвітна організація {ReportingFiId}", model.Id, model.ReportingFiId);
        return new JsonResponse(-2, $"Доступ заборонено!");
      }
      ViewBag.IsCorrDoc = isCorrDoc;
      // If validation fails, the partial is rendered again with the posted data and errors. The
      // dropdown lists are reloaded first because ViewBag does not carry over between requests.
      if (ModelState.IsValid)
      {
        if (model.Id == 0)
        {
          // A new account goes through the same bulk AddAccountsAsync that import uses, as a
          // one-item list under its ReportingFiId.
          var addingAccounts = await _docService.AddAccountsAsync(new List<CrsAccountReportDataModel> { model }, model.ReportingFiId);
          if (!addingAccounts.IsSuccess)
          {
            return new JsonResponse(addingAccounts);
          }
        }
        else
        {
          var resp = await _docService.UpdateAccountAsync(model);

          if (!resp.IsSuccess)
          {
            return new JsonResponse(resp);
          }
        }

        var ctx = await this.Current();
        string? editorIpn = null;
        if (_appConfig.Value.IsCloud)
        {
          editorIpn = ctx.UserKeyDrfo;
        }
        // One timestamp is shared by the report's editor stamp and the audit entry, so both show
        // the same moment.
        var date = DateTime.Now;

        // The report id is looked up again by account id. For a newly added account model.Id is
        // still 0, whereas reportId from above is already known.
        var updateTimestampResult = await _docService.UpdateTimestampEditorAsync(await _docService.GetReportIdByAccountIdAsync(model.Id), ctx.UserName, editorIpn, date);
        if (!updateTimestampResult.IsSuccess)
        {
          return new JsonResponse((IResult)updateTimestampResult);
        }

        var lastDocAct = await _docService.GetLastDocumentAction(reportId);

        if (!lastDocAct.IsSuccess)
        {
          return new JsonResponse((IResult)lastDocAct);
        }

        if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
          && lastDocAct.Value.UserId == ctx.UserCode)
        {
          await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
        }
        else
        {
          await _docService.CreateDocumentAction(new DocumentActionModel()
          {
            ReportId = reportId,
            TimeStamp = date,
            Action = DocumentActionTypes.Redacted,
            UserId = ctx.UserCode,
            UserName = ctx.UserName
          });
        }

        // Success answers with a bare code 0. The partial is returned only when validation fails.
        return new JsonResponse(0);
      }

      await GetAccountLists();
      return PartialView(model);
    }

    /// <summary>
    /// Returns the partial for one new controlling person at position index of the account form.
    /// Nothing is read from or written to storage.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> CtrlPerson(int index, bool isCorrDoc)
    {
      var model = new CrsAccountReportDataModel
      {
        ControllingPerson = new List<ControllingPerson> { }
      };

      // Placeholder entries fill indices 0 to index-1, so the new person is rendered at position
      // index and its form field names line up with rows already on the page.
      for (var i = 0; i < index; i++)
      {
        model.ControllingPerson.Add(new ControllingPerson());
      }

      // For index 2 the list becomes placeholder, placeholder, new person. Only the last entry has
      // Action Added and empty nested TIN, address and birth info for the view to render.
      model.ControllingPerson.Add(new ControllingPerson
      {
        Action = RecordAction.Added,
        Individual = new Person
        {
          Tin = new List<Tin> { new Tin() },
          Address = new List<CrsRepAddress> { new CrsRepAddress() { AddressFix = new AddressFix() } },
          BirthInfo = new BirthInfo { CountryInfo = new CountryInfo() }
        }
      });

      ViewBag.Index = index;
      ViewBag.IsCorrDoc = isCorrDoc;
      await GetAccountLists();
      return PartialView(model);
    }

    /// <summary>
    /// Returns the name editor partial for the posted name, normalised so that the view can render
    /// every part.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> AccountName(Name model)
    {
      // The filter keeps rows that have a CHARCODE key whose value is not OECD201. Rows without
      // that key are dropped as well.
      var listNamesTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXNAMES, true);
      // OECD201 is left out of the name-type choices for people, using the same filter as
      // GetLists.
      ViewBag.ListNamesTypes = listNamesTypes.Where(s => s.Any(d => d.Key == "CHARCODE" && d.Value.ToString() != "OECD201")).Select(i => new SelectListItem
      {
        Value = i["CHARCODE"].ToString(),
        Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString()
      });

      // A single blank entry posted from the form is treated as absent, so that an empty element
      // is not kept.
      if (model.Title != null && model.Title.Count == 1 && string.IsNullOrEmpty(model.Title[0]))
      {
        model.Title = null;
      }
      if (model.GenerationIdentifier != null && model.GenerationIdentifier.Count == 1 && string.IsNullOrEmpty(model.GenerationIdentifier[0]))
      {
        model.GenerationIdentifier = null;
      }
      if (model.Suffix != null && model.Suffix.Count == 1 && string.IsNullOrEmpty(model.Suffix[0]))
      {
        model.Suffix = null;
      }
      // An empty or absent middle-name list gets one blank entry, so the view has one middle-name
      // input to show.
      if (model.MiddleName == null || model.MiddleName.Count == 0)
      {
        model.MiddleName = new List<Name_MiddleName>
        {
          new Name_MiddleName()
        };
      }
      // The view reads these parts directly, so a name posted without a prefix (or a new, empty name) gets empty parts.
      model.FirstName ??= new Name_FirstName();
      model.LastName ??= new Name_LastName();
      model.NamePrefix ??= new Name_NamePrefix();

      // The view is addressed by its full path under the Doc area's component folder, not by this
      // controller's default view lookup.
      return PartialView("~/Areas/Doc/Views/Record/Components/NameContextMenu/AccountName.cshtml", model);
    }

    [HttpPost]
    public async Task<JsonResult> Payments(DataTablesRequest state, long accountId)
    {
      // Account id 0 (an unsaved account) skips the access check and still queries payments for id
      // 0.
      if (accountId != 0)
      {
        var reportId = await _docService.GetReportIdByAccountIdAsync(accountId);
        var checkAccessResult = await CheckIfUserHasAccess(reportId);
        if (!checkAccessResult.IsSuccess)
        {
          return new JsonResponse((IResult)checkAccessResult);
        }
        if (!checkAccessResult.Value)
        {
          _logger.LogWarning("Користувач не має доступу виплат по рахунку {Id}", accountId);
          return new JsonResponse(-2, "Доступ до звіту заборонено!");
        }
      }
      // The whole payment list is returned, and its count is passed as the total. In Accounts, by
      // contrast, the service returns the total and the page separately.
      var models = await _docService.GetPaymentsViewModelAsync(accountId);
      return new JsonResponse(state.response(models, models.Count()));
    }
    #endregion

    #region Accounts of Doc

    /// <summary>
    /// Get accounts list
    /// </summary>
    [HttpPost]
    public async Task<JsonResult> Accounts(DataTablesRequest state, long reportingFiId)
    {
      // The ReportingFi is mapped to its report for the access check.
      var reportId = await _docService.GetReportIdByReportingFiId(reportingFiId);
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до рахунків підзвітної організації {reportingFiId}", reportingFiId);
        return new JsonResponse(-2, "Доступ до рахунків заборонено!");
      }
      // Paging, per-column search and ordering are passed down to the service. Its result is a
      // pair: Item1 is the total count and Item2 is the page of rows, both fed to the DataTables
      // response.
      var result = await _docService.GetAccountsViewModelAsync(reportingFiId, state.start, state.length, state.columns.Select(s => new Tuple<string, DataTablesSearch>(s.name, s.search)).ToList(), state.order);
      if (!result.IsSuccess)
      {
        return new JsonResponse(result);
      }
      var models = result.Value.Item2;
      return new JsonResponse(state.response(models, result.Value.Item1));
    }

    /// <summary>
    /// Partial for _DocPayment
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Payment(PaymentViewModel model)
    {
      // Only reference data is loaded. The posted payment model is rendered back as the partial's
      // model.
      var listPaymentTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXPAYMENTTYPES, true);
      ViewBag.ListPaymentTypes = listPaymentTypes.Select(i => new SelectListItem
      {
        Value = i["CHARCODE"].ToString(),
        Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString()
      });
      return PartialView(model);
    }

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<JsonResult> CopyAccount(long id)
    {
      // Access is checked on the report that owns the source account. That report's timestamp and
      // audit entry are updated on success.
      var reportId = await _docService.GetReportIdByAccountIdAsync(id);
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається скопіювати рахунок, до якого не має доступу (id = {Id}).", id);
        return new JsonResponse(-2, $"Доступ заборонено!");
      }
      var copyResult = await _docService.CopyAccountAsync(id);
      if (copyResult.IsSuccess)
      {

        var ctx = await this.Current();
        string? editorIpn = null;
        if (_appConfig.Value.IsCloud)
        {
          editorIpn = ctx.UserKeyDrfo;
        }
        var date = DateTime.Now;
        var updateTimestampResult = await _docService.UpdateTimestampEditorAsync(reportId, ctx.UserName, editorIpn, date);
        if (!updateTimestampResult.IsSuccess)
        {
          return new JsonResponse((IResult)updateTimestampResult);
        }

        var lastDocAct = await _docService.GetLastDocumentAction(reportId);

        if (!lastDocAct.IsSuccess)
        {
          return new JsonResponse((IResult)lastDocAct);
        }

        if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
          && lastDocAct.Value.UserId == ctx.UserCode)
        {
          await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
        }
        else
        {
          await _docService.CreateDocumentAction(new DocumentActionModel()
          {
            ReportId = reportId,
            TimeStamp = date,
            Action = DocumentActionTypes.Redacted,
            UserId = ctx.UserCode,
            UserName = ctx.UserName
          });
        }
      }

      return new JsonResponse(copyResult);
    }

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> DeleteAccounts(List<long> ids)
    {
      var reportId = 0L;
      // reportId ends up holding the last account's report. The timestamp and audit entry below go
      // to that report only, so all ids are assumed to belong to one report.
      foreach (var item in ids)
      {
        // Each account's report is checked on its own. The first denied or failed check stops the
        // loop before anything is deleted.
        reportId = await _docService.GetReportIdByAccountIdAsync(item);
        var checkAccessResult = await CheckIfUserHasAccess(reportId);
        if (!checkAccessResult.IsSuccess)
        {
          return new JsonResponse((IResult)checkAccessResult);
        }
        if (!checkAccessResult.Value)
        {
          _logger.LogWarning("Користувач намагається видалити рахунок, до якого не має доступу (id={id}).", item);
          return new JsonResponse(-2, $"Доступ заборонено!");
        }
      }

      // A failed delete is returned unchanged, with no timestamp update and no audit entry.
      var delResult = await _docService.DeleteAccountsAsync(ids);
      if (delResult.IsSuccess)
      {
        var ctx = await this.Current();
        string? editorIpn = null;
        if (_appConfig.Value.IsCloud)
        {
          editorIpn = ctx.UserKeyDrfo;
        }
        var date = DateTime.Now;
        var updateTimestampResult = await _docService.UpdateTimestampEditorAsync(reportId, ctx.UserName, editorIpn, date);
        if (!updateTimestampResult.IsSuccess)
        {
          return new JsonResponse((IResult)updateTimestampResult);
        }

        var lastDocAct = await _docService.GetLastDocumentAction(reportId);

        if (!lastDocAct.IsSuccess)
        {
          return new JsonResponse((IResult)lastDocAct);
        }

        if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
          && lastDocAct.Value.UserId == ctx.UserCode)
        {
          await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
        }
        else
        {
          await _docService.CreateDocumentAction(new DocumentActionModel()
          {
            ReportId = reportId,
            TimeStamp = date,
            Action = DocumentActionTypes.Redacted,
            UserId = ctx.UserCode,
            UserName = ctx.UserName
          });
        }

        // An empty JsonResponse signals success here.
        return new JsonResponse();
      }

      return new JsonResponse(delResult);
    }

    /// <summary>
    /// Підготовка до групового заповнення полів таблиці рахунків
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> SelectedGroupEditingAccounts()
    {
      // This action and GroupEditingAccounts render the same partial. They differ only in title
      // and message, and this message refers to the selected accounts.
      ViewBag.Title = "Вибіркове заповнення даних";
      ViewBag.Message = "Вказані вами дані будуть автоматично заповнені у всіх обраних рахунках";

      var listAccontNumberTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXACCOUNTNUMBERTYPES, true);
      ViewBag.ListAccontNumberTypes = listAccontNumberTypes.Select(i => new SelectListItem
      {
        Value = i["CHARCODE"].ToString(),
        Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString()
      });

      return PartialView("GroupEditingAccounts");
    }

    /// <summary>
    /// Підготовка до групового заповнення полів таблиці рахунків
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> GroupEditingAccounts()
    {
      // This uses the same partial as SelectedGroupEditingAccounts. Here the message warns that
      // every account of the report will be filled.
      ViewBag.Title = "Групове заповнення даних";
      ViewBag.Message = "<span class=\"fw-bold\">Зверніть увагу!</span><br>Вказані вами дані будуть автоматично заповнені у всіх рахунках";

      var listAccontNumberTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXACCOUNTNUMBERTYPES, true);
      ViewBag.ListAccontNumberTypes = listAccontNumberTypes.Select(i => new SelectListItem
      {
        Value = i["CHARCODE"].ToString(),
        Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString()
      });

      return PartialView("GroupEditingAccounts");
    }

    /// <summary>
    /// Процес вибіркового групового заповнення даних вибраних рахунків 
    /// </summary>
    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<JsonResult> ProcessSelectedGroupEditingAccounts(List<long> ids, long reportId, string? groupAccountDocTypeIndic, string? groupAccountNumberType)
    {
      // Access is checked once, on reportId. The ids are passed to the service together with that
      // report id.
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагаєтсья зробити вибіркове заповнення даних рахунків в звіті, до якого не має доступу (id = {Id}).", reportId);
        return new JsonResponse(-2, "Доступ до звіту заборонено!");
      }

      // The form sends "0" for "not chosen", so it is turned into empty, meaning "leave
      // unchanged".
      if (Int32.TryParse(groupAccountDocTypeIndic, out var intDocType) && intDocType == 0) groupAccountDocTypeIndic = string.Empty;
      if (Int32.TryParse(groupAccountNumberType, out var intNumType) && intNumType == 0) groupAccountNumberType = string.Empty;

      // Non-empty values must be names of enum members. Enum.IsDefined with a string is
      // case-sensitive.
      var valid1 = string.IsNullOrEmpty(groupAccountDocTypeIndic) || Enum.IsDefined(typeof(CrsDocTypeIndic), groupAccountDocTypeIndic);
      // For example, "0" and "00" both parse to 0 and become empty, meaning unchanged. A non-zero
      // number such as "3" stays as a string, and Enum.IsDefined then looks for a member named
      // "3", so it fails validation. Any other text must equal a member name exactly.
      var valid2 = string.IsNullOrEmpty(groupAccountNumberType) || Enum.IsDefined(typeof(CrsAcctNumberType), groupAccountNumberType);
      // The non-short-circuit & is harmless here because both sides are already computed bools. An
      // empty selection is rejected.
      if (valid1 & valid2 && ids.Any())
      {
        // Either value may be empty at this point; the service receives both as they are.
        var result = await _docService.SelectedGroupEditingAccounts(ids, reportId, groupAccountDocTypeIndic, groupAccountNumberType);
        if (result.IsSuccess)
        {
          var ctx = await this.Current();
          string? editorIpn = null;
          if (_appConfig.Value.IsCloud)
          {
            editorIpn = ctx.UserKeyDrfo;
          }
          var date = DateTime.Now;
          var updateTimestampResult = await _docService.UpdateTimestampEditorAsync(reportId, ctx.UserName, editorIpn, date);
          if (!updateTimestampResult.IsSuccess)
          {
            return new JsonResponse((IResult)updateTimestampResult);
          }

          var lastDocAct = await _docService.GetLastDocumentAction(reportId);

          if (!lastDocAct.IsSuccess)
          {
            return new JsonResponse((IResult)lastDocAct);
          }

          if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
            && lastDocAct.Value.UserId == ctx.UserCode)
          {
            await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
          }
          else
          {
            await _docService.CreateDocumentAction(new DocumentActionModel()
            {
              ReportId = reportId,
              TimeStamp = date,
              Action = DocumentActionTypes.Redacted,
              UserId = ctx.UserCode,
              UserName = ctx.UserName
            });
          }
        }
        // The service result is returned whether or not it succeeded. The timestamp and audit
        // entry are written only on success.
        return new JsonResponse(result);
      }
      // Reached when a value is not a member name or the id list is empty.
      return new JsonResponse(-1, "Виникла помилка, передано невірні параметри.");
    }

    /// <summary>
    /// Процес вибіркового групового заповнення даних вибраних рахунків 
    /// </summary>
    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<JsonResult> ProcessGroupEditingAccounts(long reportId, string? groupAccountDocTypeIndic, string? groupAccountNumberType)
    {
      // Same flow as ProcessSelectedGroupEditingAccounts, but the service applies the values to
      // every account of the report. There is therefore no id list and no check for an empty
      // selection.
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагаєтсья зробити групове заповнення даних рахунків в звіті, до якого не має доступу (id = {Id}).", reportId);
        return new JsonResponse(-2, "Доступ до звіту заборонено!");
      }

      if (Int32.TryParse(groupAccountDocTypeIndic, out var intDocType) && intDocType == 0) groupAccountDocTypeIndic = string.Empty;
      if (Int32.TryParse(groupAccountNumberType, out var intNumType) && intNumType == 0) groupAccountNumberType = string.Empty;

      var valid1 = string.IsNullOrEmpty(groupAccountDocTypeIndic) || Enum.IsDefined(typeof(CrsDocTypeIndic), groupAccountDocTypeIndic);
      var valid2 = string.IsNullOrEmpty(groupAccountNumberType) || Enum.IsDefined(typeof(CrsAcctNumberType), groupAccountNumberType);
      if (valid1 & valid2)
      {
        var result = await _docService.GroupEditingAccounts(reportId, groupAccountDocTypeIndic, groupAccountNumberType);
        if (result.IsSuccess)
        {
          var ctx = await this.Current();
          string? editorIpn = null;
          if (_appConfig.Value.IsCloud)
          {
            editorIpn = ctx.UserKeyDrfo;
          }
          var date = DateTime.Now;
          var updateTimestampResult = await _docService.UpdateTimestampEditorAsync(reportId, ctx.UserName, editorIpn, date);
          if (!updateTimestampResult.IsSuccess)
          {
            return new JsonResponse((IResult)updateTimestampResult);
          }

          var lastDocAct = await _docService.GetLastDocumentAction(reportId);

          if (!lastDocAct.IsSuccess)
          {
            return new JsonResponse((IResult)lastDocAct);
          }

          if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
            && lastDocAct.Value.UserId == ctx.UserCode)
          {
            await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
          }
          else
          {
            await _docService.CreateDocumentAction(new DocumentActionModel()
            {
              ReportId = reportId,
              TimeStamp = date,
              Action = DocumentActionTypes.Redacted,
              UserId = ctx.UserCode,
              UserName = ctx.UserName
            });
          }
        }
        return new JsonResponse(result);
      }
      return new JsonResponse(-1, "Виникла помилка, передано невірні параметри.");
    }

    #endregion

    #region Import excel and xml

    /// <summary>
    /// Return form with parameters for import
    /// </summary>
    public async Task<IActionResult> ImportFileForm(long? reportId, long? orgPFUCode, string fileType)
    {
      // fileType selects the partial. "excel" gives the Excel form with the report and
      // organisation prefilled, and "xml" gives the XML form. Null or empty returns 400 here, and
      // any other value returns 400 in the default branch.
      if (string.IsNullOrEmpty(fileType))
      {
        return BadRequest();
      }
      switch (fileType)
      {
        case "excel":
          return PartialView("_ImportExcelFile", new DocExcelImport
          {
            ReportId = reportId,
            OrgPFUCode = orgPFUCode
          });
        case "xml":
          // XML import on-premise requires an active key licence. Cloud skips this check.
          if (!_appConfig.Value.IsCloud)
          {
            var licWithKey = await _licenceManager.CheckActive400Presence();
            if (!licWithKey)
            {
              // This branch answers with JSON instead of a partial, so the caller has to handle
              // both shapes.
              return new JsonResponse(-1, withLicenceOnlyMessage);
            }
          }
          return PartialView("_ImportXmlFile", new DocXmlImport());
        default:
          return BadRequest();
      }
    }

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> ImportAccounts(DocExcelImport model)
    {
      // Model validation errors are joined into one message and returned with code -1.
      if (!ModelState.IsValid)
      {
        return new JsonResponse(-1, ModelState.ErrorsMessage());
      }

      // A null or zero ReportId cannot identify a report, so it is refused before the access
      // check.
      if (model.ReportId == null || model.ReportId == 0)
      {
        return new JsonResponse(-1, $"Передано невірні дані ReportId {model.ReportId}.");
      }

      var checkAccessResult = await CheckIfUserHasAccess((long)model.ReportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається імпортувати рахунки до звіту, до якого не має доступу (id = {reportId}).",
          model.ReportId.Value);

        return new JsonResponse(-2, $"Доступ до звіту {model.ReportId} заборонено!");
      }

      // The second argument loads the full report, including its accounts, which the replace step
      // below needs.
      var docResult = await _docService.GetReportDataAsync((long)model.ReportId, true);

      if (!docResult.IsSuccess)
      {
        return new JsonResponse(docResult);
      }

      // This is the same status list that ChangePFU uses, so a signed, sent or answered report
      // cannot take imported accounts.
      if (forbiddenToChangeStatuses.Contains((ReportStatus)docResult.Value.Status))
      {
        return new JsonResponse(-1, $"Звіт знаходиться в статусі '{((ReportStatus)docResult.Value.Status).GetDescription()}' і не може бути змінений.");
      }

      // Account DocRefIds are derived from the report's department code during parsing.
      var accRes = _importService.GetAccountsFromFile(model, docResult.Value.SendingCompanyIN);

      // A failure to parse the file is returned as is; nothing has been written at this point.
      if (!accRes.IsSuccess)
      {
        return new JsonResponse(accRes);
      }

      // The context is refreshed and read here because the editor stamp and the audit entry below
      // use it.
      await this.RefreshCurrent();
      var ctx = await this.Current();

      // Files with more than 50 accounts are accepted only on-premise with an active key licence.
      // Cloud always has the limit of 50.
      if (accRes.Value.Count > 50)
      {
        // For example, 51 accounts are refused in cloud and on-premise without an active key
        // licence. 50 or fewer pass this check everywhere.
        if (_appConfig.Value.IsCloud || !await _licenceManager.CheckActive400Presence())
        {
          var sb = new StringBuilder();
          sb.AppendLine($"<div class=\"text-start\">");
          sb.AppendLine($"<b>Результат обробки:</b> файл не завантажено.{Environment.NewLine}");
          sb.AppendLine($"Кількість рахунків в імпортованому excel-файлі не може бути більше 50.");
          sb.AppendLine($"</div>");

          return new JsonResponse(-1, sb.ToString());
        }
      }

      // oldIds stays null when the report has no accounts or when appending applies. For example,
      // on-premise, 10 existing and 20 imported accounts leave 20. In cloud for a listed
      // department, the report ends with 30.
      List<long>? oldIds = null;
      if (docResult.Value.ReportInfos[0].AccountReports != null)
      {
        if (docResult.Value.ReportInfos[0].AccountReports.Count > 0)
        {
          // Import replaces existing accounts, except in cloud for departments listed in
          // ImportExcelOrgs, where new accounts are appended to the existing ones.
          if (!_appConfig.Value.IsCloud ||
            (_appConfig.Value.IsCloud && (_appConfig.Value.ImportExcelOrgs == null || !_appConfig.Value.ImportExcelOrgs.Exists(x => x == docResult.Value.SendingCompanyIN))))
          {
            // Existing accounts are deleted after the new ones are added, so a failed import
            // keeps them.
            oldIds = docResult.Value.ReportInfos[0].AccountReports.Select(x => x.Id).ToList();
          }
        }
      }


      // The new accounts are added under the report's single ReportingFI before any old account is
      // touched.
      var addingAccounts = await _docService.AddAccountsAsync(accRes.Value, docResult.Value.ReportInfos[0].ReportingFI.Id);
      if (!addingAccounts.IsSuccess)
      {
        return new JsonResponse(addingAccounts);
      }

      if (oldIds != null)
      {
        var delOldResult = await _docService.DeleteAccountsAsync(oldIds);
        if (!delOldResult.IsSuccess)
        {
          // The old accounts stay, so the newly added ones are removed again.
          var reloaded = await _docService.GetReportDataAsync((long)model.ReportId, true);
          // The new accounts are identified as those whose ids are not in oldIds. If the reload
          // fails, they stay next to the old ones.
          if (reloaded.IsSuccess && reloaded.Value.ReportInfos[0].AccountReports != null)
          {
            await _docService.DeleteAccountsAsync(
              reloaded.Value.ReportInfos[0].AccountReports.Select(x => x.Id).Where(i => !oldIds.Contains(i)).ToList());
          }
          return new JsonResponse(delOldResult);
        }
      }

      string? editorIpn = null;
      if (_appConfig.Value.IsCloud)
      {
        editorIpn = ctx.UserKeyDrfo;
      }
      var date = DateTime.Now;

      var updateTimestampResult = await _docService.UpdateTimestampEditorAsync((long)model.ReportId, ctx.UserName, editorIpn, date);
      if (!updateTimestampResult.IsSuccess)
      {
        return new JsonResponse((IResult)updateTimestampResult);
      }

      var lastDocAct = await _docService.GetLastDocumentAction((long)model.ReportId);

      if (!lastDocAct.IsSuccess)
      {
        return new JsonResponse((IResult)lastDocAct);
      }

      if (lastDocAct.Value != null && lastDocAct.Value.Action == DocumentActionTypes.Opened
        && lastDocAct.Value.UserId == ctx.UserCode)
      {
        await _docService.UpdateDocumentActionDate(lastDocAct.Value.Id);
      }
      else
      {
        await _docService.CreateDocumentAction(new DocumentActionModel()
        {
          ReportId = (long)model.ReportId,
          TimeStamp = date,
          Action = DocumentActionTypes.Redacted,
          UserId = ctx.UserCode,
          UserName = ctx.UserName
        });
      }

      return new JsonResponse(0, $"Дані успішно завантажено.");
    }
    #endregion

    #region Sign and send
    /// <summary>
    /// Returns the report serialized to CRS XML in the JSON body; the licence check comes before
    /// the access check. SaveSigned later receives a signed file for the same report.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> GetXml(long reportId)
    {
      var check = await CheckIfUserHasLicence(reportId);
      if (!check)
      {
        return new JsonResponse(-1, withLicenceOnlyMessage);
      }

      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається підписати звіт, до якого не має доступу (id = {reportId}).", (long)reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      // .Value is read without checking IsSuccess, so a failed load passes null into the
      // conversion.
      var model = (await _docService.GetReportDataAsync(reportId, true)).Value;

      // Conversion to the XML model and serialization are the same two steps Export uses, so both
      // produce the same document for a report.
      var xmlModel = _docService.ProcessConvertReportDataModelToXml(model);

      return new JsonResponse(_docService.SerializeCrsRep(xmlModel));
    }

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> SaveSigned(IFormFile data, long reportId, string edrpou, string email, byte[] singedEmail)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається підписати звіт, до якого не має доступу (id = {reportId}).", (long)reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      // The uploaded file is read fully into memory before any processing.
      using (var stream = data.OpenReadStream())
      {
        using (var reader = new BinaryReader(stream))
        {
          // The upload is read in one go, so its length must fit in an int.
          var signedXml = reader.ReadBytes((int)stream.Length);
          // A timestamp is added to the signature. Its generation time, converted to local time,
          // becomes both the sign date and the audit time.
          var addSignTSResult = await _crypto.DfsAddSignTS(signedXml);
          await _docService.SetSignDateAsync(reportId, addSignTSResult.SignTSInfo.genTimeUtc().Value.ToLocalTime());

          // The buffer is packed before storing. Readers call UnPackSignBuffIfNeeded to get it
          // back.
          signedXml = PackedXml.PackSignBuffIfNeeded(addSignTSResult.Data);
          await _docService.SaveSignedAsync(signedXml, reportId);
          // The signed email bytes are stored under the given EDRPOU and email, apart from the
          // report.
          await _docService.SaveSignedEmailAsync(edrpou, email, singedEmail);
          // After signing, the report moves to Ready, which is one of the statuses ChangePFU and
          // import refuse to modify.
          var res = await _docService.UpdateReportStatusAsync(reportId, ReportStatus.Ready);

          var ctx = await this.Current();
          await _docService.CreateDocumentAction(new DocumentActionModel()
          {
            ReportId = reportId,
            TimeStamp = addSignTSResult.SignTSInfo.genTimeUtc().Value.ToLocalTime(),
            Action = DocumentActionTypes.Sign,
            UserId = ctx.UserCode,
            UserName = ctx.UserName
          });

          // The response carries only the result of the status update.
          return new JsonResponse(res);
        }
      }
    }

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> RemoveSigned(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається змінити звіт, до якого не має доступу (id = {reportId}).", (long)reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      await _docService.RemoveSignedAsync(reportId);
      // Removing the signature returns the report to New and clears its sign date, reversing
      // SaveSigned.
      var res = await _docService.UpdateReportStatusAsync(reportId, ReportStatus.New);

      var ctx = await this.Current();
      await _docService.CreateDocumentAction(new DocumentActionModel()
      {
        ReportId = reportId,
        TimeStamp = DateTime.Now,
        Action = DocumentActionTypes.TakeOutSign,
        UserId = ctx.UserCode,
        UserName = ctx.UserName
      });

      // The sign date is cleared last, after the status change and the TakeOutSign audit entry.
      await _docService.SetSignDateAsync(reportId, null);

      return new JsonResponse(res);
    }

    [HttpPost]
    public async Task<IActionResult> GatesTable()
    {
      // Lists the available gates as a partial; no report is read.
      var model = await _docService.GetGatesAsync();

      return PartialView(model);
    }

    [HttpPost]
    public async Task<IActionResult> GetSignedReport(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається відправити звіт, до якого не має доступу (id = {reportId}).", (long)reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }
      // The stored signed buffer is returned as it is, without UnPackSignBuffIfNeeded, as the
      // payload of a code 0 response.
      var model = await _docService.GetSignedReportAsync(reportId);

      return new JsonResponse(0, null, model);
    }

    [HttpPost]
    public async Task<string> GetGateCert(int id)
    {
      // Returns the certificate for the gate id as the raw response string.
      var result = await _govGateService.GetGateCertAsync(id);
      return result;
    }

    [HttpPost]
    [ValidateAntiForgeryToken]
    [RequestFormLimits(ValueLengthLimit = 314572800, MultipartBodyLengthLimit = 314572800)]
    public async Task<string> Send(long reportId, int gateId, byte[] data)
    {
      // Send answers with plain strings, not JsonResponse. It returns either the gate's result
      // message from a completed call or a text saying why it stopped. The context is read first
      // because the audit entries after a successful send need it.
      var ctx = await this.Current();
      var check = await CheckIfUserHasLicence(reportId);
      if (!check)
      {
        return withLicenceOnlyMessage;
      }

      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return checkAccessResult.Errors.FirstOrDefault();
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається відправити звіт, до якого не має доступу (id = {reportId}).", (long)reportId);
        return "Користувач намагається відправити звіт, до якого не має доступу";
      }

      // The full report supplies the file name for the header and the SOAP call, the sender
      // EDRPOU, and the main organisation, whose name goes into SND_NAME.
      var reportData = (await _docService.GetReportDataAsync(reportId, true)).Value;
      var curOrg = await _orgStore.GetOrgAsync(reportData.OrgMainCode);
      var fileName = reportData.XmlName;
      var gateUrl = await _govGateService.GetGateUrlAsync(gateId);
      // The gate is recorded before the send is attempted, so it is stored even when sending
      // fails.
      await _docService.SetGateIdAsync(gateId, reportId);
      // The sender email is used in SND_EMAIL and in the SOAP call. If it is empty, Send stops
      // here with the gate id already recorded.
      var senderEmail = await _govGateService.GetSenderEmail();
      if (string.IsNullOrEmpty(senderEmail)) { return "Email відправника пустий"; }
      // шлюз 
      var gateInfo = await _govGateService.GetGateInfoAsync(gateId);

      // заголовок повідомлення
      var mailHdr = new MailHeader
      {
        { MailHeader.HeaderKeys.FILENAME, fileName },
        { MailHeader.HeaderKeys.EDRPOU, reportData.EdrpouSender },
        { MailHeader.HeaderKeys.SND_EDRPOU, reportData.EdrpouSender },
        { MailHeader.HeaderKeys.SND_NAME, curOrg.Name},
        { MailHeader.HeaderKeys.SND_EMAIL, senderEmail },
        { MailHeader.HeaderKeys.RCV_EDRPOU, gateInfo.CertSerial },
        { MailHeader.HeaderKeys.RCV_EMAIL, gateInfo.Email },
        { MailHeader.HeaderKeys.SND_DATE, DateTime.Now.ToString("yyyyMMddHHmmss") },
      };

      // The message sent to the gate is the header block followed directly by the signed data.
      var msgBlock = GenerateMsgBlock(mailHdr, data);

      // The header built above carries the report's EdrpouSender as both EDRPOU and SND_EDRPOU,
      // the gate's CertSerial as RCV_EDRPOU and the local send time formatted as yyyyMMddHHmmss.
      // The client uses the SOAP 1.2 endpoint configuration with the URL from GetGateUrlAsync.
      var gateClient = new GateSoapClient(GateSoapClient.EndpointConfiguration.GateSoap12, gateUrl);

      try
      {
        var response = await gateClient.SendAsync(fileName, senderEmail, msgBlock);

        string result;
        // Only GATE_OK changes anything: it adds an audit entry, sets status EnRoute and stores
        // the send date. Any other result is only turned into a message and logged.
        if (response.Body.SendResult == govgate.ProcessResult.GATE_OK)
        {
          var status = await _docService.GetStatusAsync(reportId);
          if (!status.IsSuccess)
          {
            return status.Errors.FirstOrDefault();
          }
          // A send made after the second receipt was already reached is logged as SendAgain
          // instead of Send.
          if (status.Value >= ReportStatus.Waiting2)
          {
            // The comparison uses the enum's numeric order, so every status numbered at or above
            // Waiting2 counts as a repeated send.
            await _docService.CreateDocumentAction(new DocumentActionModel()
            {
              ReportId = reportId,
              TimeStamp = DateTime.Now,
              Action = DocumentActionTypes.SendAgain,
              UserId = ctx.UserCode,
              UserName = ctx.UserName
            });
          }
          else
          {
            await _docService.CreateDocumentAction(new DocumentActionModel()
            {
              ReportId = reportId,
              TimeStamp = DateTime.Now,
              Action = DocumentActionTypes.Send,
              UserId = ctx.UserCode,
              UserName = ctx.UserName
            });
          }
          // The status becomes EnRoute before the send date is stored.
          await _docService.UpdateReportStatusAsync(reportId, ReportStatus.EnRoute);
          await _docService.SetSendDateAsync(reportId);
        }

        // SoapResult turns the gate's result code into the text returned to the client, for
        // GATE_OK as for any other code.
        result = SoapResult.GetResultMessage(response.Body.SendResult);
        _logger.LogInformation("Статус відправки звіту {fileName} = {sendResult}", fileName, result);
        return result;
      }
      catch (Exception e)
      {
        _logger.LogError(e, "Відправка звіту. Шлюз {gateUrl} недоступний", gateUrl);
        // Any exception, including a failure while updating status, is reported to the user as the
        // gate being unavailable.
        return "Шлюз ДПС недоступний<br>Спробуйте повторити спробу відправки через 15 хвилин";
      }
    }

    public async Task<string> GetSenderEmail(long orgCode)
    {
      var email = await _govGateService.GetSenderEmail();
      return email;
    }

    /// <summary>
    /// Restricted to the Developer role. It asks the gate service for receipts and returns them as
    /// plain text after "OK".
    /// </summary>
    [Roles("Developer")]
    public async Task<IActionResult> TestJob()
    {
      string? receipts = await _govGateService.GetReceiptsAsync();
      return Content($"OK\n{receipts}");
    }


    [HttpPost]
    public async Task<IActionResult> ViewReceipt(string charCode, long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);

      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }

      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається відкрити квитанції звіту, до якого не має доступу (id = {reportId}).", reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      // ViewReceipt and Print build the same HTML and render it in their own views. The model is a
      // tuple of the receipt code and its HTML; the HTML is null for an unsupported code or for a
      // receipt that is not found.
      var docHtml = await GetReceiptHtml(charCode, reportId);
      var model = (charCode, docHtml);
      return PartialView(model);
    }

    [HttpPost]
    public async Task<IActionResult> Print(string charCode, long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається роздрукувати звіт, до якого не має доступу (id = {reportId}).", reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      var docHtml = await GetReceiptHtml(charCode, reportId);

      var model = (charCode, docHtml);
      return PartialView(model);
    }
    #endregion

    #region Check doc

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> Check(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається перевірити звіт, до якого не має доступу (id = {reportId}).", (long)reportId);
        return new JsonResponse(-2, $"Доступ заборонено!");
      }

      // CheckReportAsync does more than validate: it stores the protocol and may change the report
      // status, so this POST changes the report.
      var result = await CheckReportAsync(reportId);

      if (!result.IsSuccess)
      {
        return new JsonResponse((IResult)result);
      }

      return PartialView(result.Value);
    }

    [HttpPost]
    public JsonResult GetProtocolErrorInfo(string errorCode)
    {
      // Looks the code up in ProtocolErrorInfo. An unknown code gets code -1 and a generic
      // message.
      var protErrInfo = ProtocolErrorInfo.GetProtocolErrorInfo(errorCode);
      if (protErrInfo == null)
      {
        return new JsonResponse(-1, "Виникла помилка і відповідної інформації не знайдено. Перевірте документ ще раз або зверніться в службу підтримки.");
      }
      return new JsonResponse(protErrInfo);
    }

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<JsonResult> CheckIfTrue(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається перевірити звіт, до якого не має доступу (id = {reportId}).", (long)reportId);
        return new JsonResponse(-2, $"Доступ заборонено!");
      }

      // Runs the same full check as Check, including saving the protocol and the possible status
      // change, but returns only a boolean.
      var result = await CheckReportAsync(reportId);
      if (!result.IsSuccess)
      {
        return new JsonResponse((IResult)result);
      }

      // True when no entry has type Error. A protocol with only entries of other types, or an
      // empty one, also yields true.
      return new JsonResponse(result.Value.All(e => e.Type != ProtocolErrorType.Error));
    }
    #endregion
    [HttpPost]
    public async Task<IActionResult> Export(long id)
    {
      // The context is read before the checks because the Exported audit entry at the end needs
      // it.
      var ctx = await this.Current();
      var check = await CheckIfUserHasLicence(id);
      if (!check)
      {
        return new JsonResponse(-1, withLicenceOnlyMessage);
      }

      var checkAccessResult = await CheckIfUserHasAccess(id);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до звіту {reportId}", id);
        return new JsonResponse(-2, $"Доступ заборонено!");
      }
      var dataResult = await _docService.GetReportDataAsync(id, true);
      if (!dataResult.IsSuccess)
      {
        return new JsonResponse((IResult)dataResult);
      }
      CrsReportDataModel data = dataResult.Value;

      var model = _docService.ProcessConvertReportDataModelToXml(data);
      var xmlData = _docService.SerializeCrsRep(model);
      // For example, "REPORT.XML" becomes "REPORT.xml". Replace changes every occurrence of
      // ".XML", not only the suffix, and it is case-sensitive, so ".Xml" is left alone.
      var xmlName = data.XmlName.Replace(".XML", ".xml");

      // Every export writes its own Exported entry. The last-Opened refresh used elsewhere does
      // not apply here.
      await _docService.CreateDocumentAction(new DocumentActionModel()
      {
        ReportId = id,
        TimeStamp = DateTime.Now,
        Action = DocumentActionTypes.Exported,
        UserId = ctx.UserCode,
        UserName = ctx.UserName
      });
      return new JsonResponse(new
      {
        xmlName = xmlName,
        xmlData = xmlData,
        contentType = "text/xml"
      });
    }
    public async Task<IActionResult> CheckLicence(long reportId)
    {
      // Lets the client test the licence for a report before starting an action. It returns an
      // empty response when allowed and code -1 with the licence message otherwise.
      var check = await CheckIfUserHasLicence(reportId);
      if (!check)
      {
        return new JsonResponse(-1, withLicenceOnlyMessage);
      }
      return new JsonResponse();
    }

    [ValidateAntiForgeryToken]
    [HttpPost]
    public async Task<IActionResult> DeletePermanently(long id)
    {
      var checkAccessResult = await CheckIfUserHasAccess(id);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається остаточно видалити звіт, до якого не має доступу (id = {Id}).", id);
        return new JsonResponse(-2, "Доступ до звіту заборонено!");
      }

      var getReportDataResult = await _docService.GetReportDataAsync(id);
      if (!getReportDataResult.IsSuccess)
      {
        return new JsonResponse((IResult)getReportDataResult);
      }

      // Permanent deletion is allowed only for reports not yet submitted, and only once they are
      // already in the "Deleted" section.
      var forbideStatuses = new List<int> { (int)ReportStatus.New, (int)ReportStatus.Ready, (int)ReportStatus.True, (int)ReportStatus.Erroneous };
      // For example, a Ready report that is not in Deleted gets the first message. An EnRoute or
      // Accepted report is refused whatever its Deleted flag.
      if (forbideStatuses.Contains(getReportDataResult.Value.Status))
      {
        if (!getReportDataResult.Value.Deleted)
        {
          return new JsonResponse(-1, "Остаточне видалення звіту можливо тільки коли він видалений і знаходиться в розділі \"Видалені\"");
        }
        else
        {
          var result = await _docService.DeleteReportPermanently(id);
          if (!result.IsSuccess)
          {
            return new JsonResponse(result);
          }

          return new JsonResponse();
        }
      }
      else
      {
        return new JsonResponse(-1, "Остаточне видалення звіту з таким статусом заборонено");
      }
    }

    public async Task<IActionResult> ShowSignInfo(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до звіту {reportId}", reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      // Item1 is the sign date and Item2 the file name.
      var date = await _docService.GetSignDateAndFileName(reportId);

      var xml = await _docService.GetSignedReportAsync(reportId);
      var xmlObj = PackedXml.UnPackSignBuffIfNeeded(xml);

      // The signature check result is not used. This call serves to extract the signer's
      // certificate and the signed content.
      var checkResult = _crypto.DfsCheckSign(xmlObj, out var signerCert, out var tsInfo, out var ocspInfo, out var publicKeyCert, out var fileData);
      // The certificate's subject gives the DRFO and common name shown, and its issuer and serial
      // number form CertInfo.
      var certInfo = _crypto.GetCertificateInfo(signerCert, false);

      var model = new SignInfoViewModel
      {
        Date = date.Item1,
        Ipn = certInfo.Info.subject.DRFO,
        Username = certInfo.Info.subject.commonName,
        CertInfo = $"{certInfo.Info.issuer}, SN:{certInfo.Info.serialNumber}",
        FileName = date.Item2
      };

      return PartialView(model);
    }

    public async Task<IActionResult> ShowSendInfo(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до звіту {reportId}", reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      // Item1 is the send date and Item2 the file name, as stored for the report.
      var date = await _docService.GetSendDateAndFileName(reportId);

      var xml = await _docService.GetSignedReportAsync(reportId);
      var xmlObj = PackedXml.UnPackSignBuffIfNeeded(xml);

      // Besides the signer certificate, the check yields the signed content in fileData, which is
      // shown as UTF-8 text.
      var checkResult = _crypto.DfsCheckSign(xmlObj, out var signerCert, out var tsInfo, out var ocspInfo, out var publicKeyCert, out var fileData);

      var certInfo = _crypto.GetCertificateInfo(signerCert, false);

      var model = new SendInfoViewModel
      {
        Date = date.Item1,
        Text = Encoding.UTF8.GetString(fileData),
        FileName = date.Item2,
        Sign = $"{certInfo.Info.subject.DRFO} {certInfo.Info.subject.commonName}"
      };

      return PartialView(model);
    }

    public async Task<IActionResult> ShowNotificationInfo(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до звіту {reportId}", reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      // The notification bytes are decoded directly, without the signature check that
      // GetReceiptInfoViewModel applies to receipts.
      var byteData = await _docService.GetReceiptAsync(reportId, ReceiptType.Notification);

      // Notifications and receipts are decoded as windows-1251, not UTF-8.
      var notificationText = Encoding.GetEncoding("windows-1251").GetString(byteData);

      // The tuple holds the date, the file name and the enterprise, in that order.
      var data = await _docService.GetNotificationDateFileNameEdrpou(reportId);

      var date = data.Item1;
      var fileName = data.Item2;
      var enterprise = data.Item3;

      var model = new NotificationInfoViewModel();
      model.Date = date;
      model.Receiver = enterprise;
      // Known captions are wrapped in markup and line breaks turned into <br>. The text is not
      // HTML-encoded.
      model.Text = notificationText.Replace("Повідомлення про отримання звітності", "<span class=\"fs-16\">Повідомлення про отримання звітності</span>")
                                    .Replace("Підприємство:", "<div class=\"text-grey mt-1\">Підприємство</div>")
                                    .Replace("Звіт:", "<div class=\"text-grey mt-1\">Звіт</div>")
                                    .Replace("Відправник:", "<div class=\"text-grey mt-1\">Відправник</div>")
                                    .Replace("\r\n", "<br>")
                                    .Replace("\n", "<br>");
      model.FileName = fileName;

      return PartialView(model);
    }

    public async Task<IActionResult> ShowFirstReceiptInfo(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до звіту {reportId}", reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      // The first and second receipts share one view. The receipt type set in the model tells them
      // apart.
      var receiptFirstModel = await GetReceiptInfoViewModel(reportId, ReceiptType.Receipt1);
      return PartialView("ShowReceiptInfo", receiptFirstModel);
    }

    public async Task<IActionResult> ShowSecondReceiptInfo(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до звіту {reportId}", reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      var receiptSecondModel = await GetReceiptInfoViewModel(reportId, ReceiptType.Receipt2);
      return PartialView("ShowReceiptInfo", receiptSecondModel);
    }

    public async Task UpdateNote(string note, long reportId)
    {
      // UpdateNote returns nothing. A denied or failed access check therefore only produces a log
      // entry, and the note is left unchanged without any reply to the client.
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess || !checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач намагається змінити звіт, до якого не має доступу (id = {reportId}).", reportId);
        return;
      }

      await _docService.UpdateNote(note, reportId);
    }

    [HttpPost]
    public async Task<JsonResult> DocumentActions(DataTablesRequest state, long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);

      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }

      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до журналу операцій звіту {reportId}", reportId);
        return new JsonResponse(-2, $"Доступ до журналу операцій заборонено!");
      }

      // The whole action list is returned, and its count is passed as the table's total.
      var result = await _docService.GetDocumentActions(reportId);
      if (!result.IsSuccess)
      {
        return new JsonResponse(result);
      }

      return new JsonResponse(state.response(result.Value, result.Value.Count));
    }

    public async Task<JsonResponse> GetTimestamp(long reportId)
    {
      var checkAccessResult = await CheckIfUserHasAccess(reportId);
      if (!checkAccessResult.IsSuccess)
      {
        return new JsonResponse((IResult)checkAccessResult);
      }
      if (!checkAccessResult.Value)
      {
        _logger.LogWarning("Користувач не має доступу до звіту {reportId}", reportId);
        return new JsonResponse(-2, $"Доступ до звіту заборонено!");
      }

      // The stored timestamp result is returned as is, including a failure.
      var getTimestampResult = await _docService.GetTimeStamp(reportId);
      return new JsonResponse(getTimestampResult);
    }

    #region Private
    /// <summary>
    /// Builds the receipt view from a signed receipt. The signature check unwraps the content and
    /// yields the signer certificate and OCSP data. The content is then decoded as windows-1251 XML
    /// and read by fixed paths under /DECLAR.
    /// </summary>
    private async Task<ReceiptInfoViewModel> GetReceiptInfoViewModel(long reportId, ReceiptType receiptType)
    {
      var byteData = await _docService.GetReceiptAsync(reportId, receiptType);

      var checkResult = _crypto.DfsCheckSign(byteData, out var signerCert, out var tsInfo, out var ocspInfo, out var publicKeyCert, out var fileData);
      var certInfo = _crypto.GetCertificateInfo(signerCert, false);

      // The tuple is ordered date, file name, receiver. Below, Item3 goes to Receiver and Item2 to
      // FileName.
      var data = await _docService.GetReceiptDateFileNameEdrpou(reportId, receiptType);

      var receiptString = Encoding.GetEncoding("windows-1251").GetString(fileData);

      var date = data.Item1;
      var receiver = data.Item3;
      var fileName = data.Item2;

      var receiptFirstModel = new ReceiptInfoViewModel();
      receiptFirstModel.Type = receiptType;
      receiptFirstModel.ReceiveDate = date;
      receiptFirstModel.Receiver = receiver;
      receiptFirstModel.FileName = fileName;

      var xdoc = new XmlDocument();
      xdoc.LoadXml(receiptString);

      // Enterprise comes from TIN in the header, and the receipt's own file name from HFILENAME in
      // the body.
      receiptFirstModel.Enterprise = xdoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARHEAD/TIN").InnerText;
      receiptFirstModel.ReceiptFileName = xdoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HFILENAME").InnerText;
      // HDATE is assumed to be ddMMyyyy. Dots are inserted after characters 2 and 5, for example
      // "31122024" becomes "31.12.2024".
      receiptFirstModel.DeliveryDate = xdoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HDATE").InnerText.Insert(2, ".").Insert(5, ".") + " в " + xdoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HTIME").InnerText;
      receiptFirstModel.Text1 = xdoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HRESULT").InnerText.Replace("\r\n", "<br>").Replace("\n", "<br>");

      // Every T1RXXXXG1S node is an error row. They are concatenated, each followed by <br>.
      var xmlErrors = xdoc.DocumentElement.SelectNodes("/DECLAR/DECLARBODY/T1RXXXXG1S");
      foreach (XmlNode xmlError in xmlErrors)
      {
        // Whether Errors starts null or empty, the result is the same: two rows "A" and "B" give
        // "A<br>B<br>".
        receiptFirstModel.Errors = receiptFirstModel.Errors + xmlError.InnerText + "<br>";
      }

      // Text2 is the sender line, a blank line, then the TEXT body with its line breaks turned
      // into <br>.
      receiptFirstModel.Text2 = xdoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HSENDER").InnerText + "<br><br>";
      receiptFirstModel.Text2 = receiptFirstModel.Text2 + xdoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/TEXT").InnerText.Replace("\r\n", "<br>").Replace("\n", "<br>");

      // Each present subject part (title, EDRPOU, common name) is followed by a space. Then comes
      // a line break, and, when genTimeLocal is set, the OCSP time converted to local dd.MM.yyyy
      // HH:mm after the time label.
      receiptFirstModel.Sign = (!string.IsNullOrEmpty(certInfo.Info.subject.title) ? $"{certInfo.Info.subject.title} " : string.Empty)
                              + (!string.IsNullOrEmpty(certInfo.Info.subject.EDRPOU) ? $"{certInfo.Info.subject.EDRPOU} " : string.Empty)
                              + (!string.IsNullOrEmpty(certInfo.Info.subject.commonName) ? $"{certInfo.Info.subject.commonName} " : string.Empty)
                              + "<br>"
                              + (ocspInfo.genTimeLocal == null ? string.Empty : "Позначка часу: " + ocspInfo.genTimeUtc()?.ToLocalTime().ToString("dd.MM.yyyy HH:mm"));

      receiptFirstModel.FileName = fileName;

      return receiptFirstModel;
    }

    private async Task<Result<IEnumerable<ProtocolError>>> CheckReportAsync(long reportId)
    {
      // The steps run in this order: check, save the protocol, ask whether the status may change,
      // update the status. A failure at any step stops the chain, so a failed save leaves the
      // status untouched.
      var checkRes = await _docService.CheckAsync(reportId);

      if (!checkRes.IsSuccess)
      {
        return checkRes;
      }

      var checkProtocols = checkRes.Value;

      var saveRes = await _docService.SaveCheckProtocolErrorsAsync(reportId, checkProtocols);
      if (!saveRes.IsSuccess)
      {
        // Errors from saving the protocol are flattened into one string separated by ';'.
        return Result<IEnumerable<ProtocolError>>.Error(string.Join(';', saveRes.Errors));
      }

      var canBeChangeStatus = await _docService.CanStatusBeChangedByCheckAsync(reportId);
      if (!canBeChangeStatus.IsSuccess)
      {
        // On a failed result, Map does not call the function. The null delegate is never invoked,
        // and the failure's status and errors carry over.
        return canBeChangeStatus.Map((Func<bool, IEnumerable<ProtocolError>>)null);
      }

      // Checking updates the status only when the service allows it. It becomes Checked if there
      // are no Error-type entries, otherwise Error.
      if (canBeChangeStatus.Value)
      {
        var updateStatusRes = await _docService.UpdateReportStatusAsync(reportId, checkProtocols.All(er => er.Type != ProtocolErrorType.Error) ? ReportStatus.True : ReportStatus.Erroneous);
        if (!updateStatusRes.IsSuccess)
        {
          return Result<IEnumerable<ProtocolError>>.Error(string.Join(';', updateStatusRes.Errors));
        }
      }

      // The original check result is returned, so callers get the protocol entries even when the
      // status was not changed.
      return checkRes;
    }

    /// <summary>
    /// Each supported code fetches its receipt data and fills the print template of the same code
    /// with its PrintFields.
    /// </summary>
    private async Task<string> GetReceiptHtml(string charCode, long reportId)
    {
      string? docHtml = null;

      // Only these two receipt form codes are supported. Any other code returns null HTML.
      if (charCode == "J1499102")
      {
        var receiptFirst = await _docService.ViewProtocolKvt1Async(reportId);

        if (receiptFirst != null)
        {
          docHtml = _printTmplMgr.FillDocForPrint("J1499102", receiptFirst.PrintFields);
        }
      }
      else if (charCode == "J1499202")
      {
        var receiptSecond = await _docService.ViewProtocolKvt2Async(reportId);

        if (receiptSecond != null)
        {
          docHtml = _printTmplMgr.FillDocForPrint("J1499202", receiptSecond.PrintFields);
        }
      }

      return docHtml;
    }

    /// <summary>
    /// Отримати списки для змінних
    /// </summary>
    private async Task GetLists()
    {
      var listNamesTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXNAMES, true);
      ViewBag.ListNamesTypes = listNamesTypes.Where(s => s.Any(d => d.Key == "CHARCODE" && d.Value.ToString() != "OECD201")).Select(i => new SelectListItem
      {
        Value = i["CHARCODE"].ToString(),
        Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString()
      });

      var listAddressTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXADDRESSES, true);
      // The address list starts with a "0" entry, so the dropdown opens with nothing chosen; the
      // real types follow it.
      ViewBag.ListAddressTypes = new List<SelectListItem>()
      {
        new SelectListItem{Value = "0", Text = "Оберіть..."}
      };
      // ViewBag is dynamic, and AddRange works because the value stored just above is a
      // List<SelectListItem>.
      ViewBag.ListAddressTypes.AddRange(listAddressTypes.Select(i => new SelectListItem
      {
        Value = i["CHARCODE"].ToString(),
        Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString()
      }));
    }
    /// <summary>
    /// Отримати списки для змінних для рахунків
    /// </summary>
    private async Task GetAccountLists()
    {
      var listAccontNumberTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXACCOUNTNUMBERTYPES, true);
      ViewBag.ListAccontNumberTypes = listAccontNumberTypes.Select(i => new SelectListItem
      {
        Value = i["CHARCODE"].ToString(),
        Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString()
      });

      var listCtrlPersonTypes = await _refBookStore.GetSprAsync((int)RefBookType.HBMIXCTRLPERSONTYPES, true);
      ViewBag.ListCtrlPersonTypes = listCtrlPersonTypes.Select(i => new SelectListItem
      {
        Value = i["CHARCODE"].ToString(),
        Text = i["CHARCODE"].ToString() + " - " + i["NAME"].ToString()
      });

      // GetLists runs last, so the account partials also get the name-type and address-type lists.
      await GetLists();
    }

    /// <summary>
    /// Joins the mail header and the data in one MsgBlock
    /// </summary>
    private byte[] GenerateMsgBlock(MailHeader mailHdr, byte[] data)
    {
      byte[] hdrBuf = mailHdr.GetBlock();
      // The block is allocated at exactly header length plus data length, with the header at
      // offset 0 and the data right after it.
      byte[] msgBlock = new byte[hdrBuf.Length + data.Length];
      hdrBuf.CopyTo(msgBlock, 0);
      // For example, a 200-byte header and 1000 bytes of data give a 1200-byte block with the data
      // starting at offset 200.
      data.CopyTo(msgBlock, hdrBuf.Length);
      return msgBlock;
    }
    #endregion


    /// <summary>
    /// Reports in any of these statuses are treated as read-only: ChangePFU and ImportAccounts
    /// refuse to modify them. Save and the account endpoints do not consult this list.
    /// </summary>
    private readonly List<ReportStatus> forbiddenToChangeStatuses = new List<ReportStatus> {
        ReportStatus.OnTheSignature,
        ReportStatus.Ready,
        ReportStatus.EnRoute,
        ReportStatus.Waiting1,
        ReportStatus.Waiting2,
        ReportStatus.Unaccepted,
        ReportStatus.Accepted
    };
    /// <summary>
    /// Check is the user and current organization have access to report
    /// </summary>
    private async Task<Result<bool>> CheckIfUserHasAccess(long reportId)
    {
      // The session context is refreshed before every check, so membership or sub-organisation
      // changes made since login take effect on the next request.
      await this.RefreshCurrent();
      var ctx = await this.Current();

      // Only the fields needed for the check are loaded, not the whole report.
      var getReportDataForAccessCheckResult = await _docService.GetReportDataForAccessCheckAsync(reportId);
      if (!getReportDataForAccessCheckResult.IsSuccess)
      {
        // A failed lookup is passed through as a failure, not as "no access", so callers must
        // check IsSuccess before reading Value.
        return getReportDataForAccessCheckResult.Map((Func<DocInfoForAccessCheck, bool>)null);
      }
      var report = getReportDataForAccessCheckResult.Value;

      var access = false;
      // Access is granted only when one of the user's organisations is the report's main
      // organisation. If the report belongs to a sub-organisation (OrgPFUCode differs from
      // OrgMainCode), that sub-organisation must also be listed under the user's organisation.
      foreach (var org in ctx.Orgs)
      {
        // For example, the user has organisation A, which lists sub-organisation S. A report with
        // main A and PFU A, or main A and PFU S, is allowed. Main A with PFU T is not allowed, and
        // neither is main B, whatever its PFU.
        if (org.Code == report.OrgMainCode)
        {
          if (report.OrgMainCode != report.OrgPFUCode && !org.OrgsPFU.Any(s => s.Code == report.OrgPFUCode))
          {
            continue;
          }
          else
          {
            access = true;
            break;
          }
        }
      }

      // A false value means the report exists but the user has no right to it. Callers answer with
      // code -2 and log a warning.
      return Result<bool>.Success(access);
    }
    private async Task<bool> CheckIfUserHasLicence(long reportId)
    {
      // The default is false, so any path that finds no match denies the licence.
      var access = false;

      await this.RefreshCurrent();
      var ctx = await this.Current();

      var getReportDataResult = await _docService.GetReportDataForAccessCheckAsync(reportId);
      if (!getReportDataResult.IsSuccess)
      {
        // This converts the failed Result to bool through its implicit conversion, not through an
        // explicit access decision.
        return getReportDataResult.Map((Func<DocInfoForAccessCheck, bool>)null);
      }
      var report = getReportDataResult.Value;


      // The matching organisation is found either by its own EDRPOU or by a sub-organisation whose
      // Dept equals the report's SendingCompanyIN. The first match in ctx.Orgs wins.
      var org = ctx.Orgs.Find(o => o.Edrpou.Equals(report.SendingCompanyIN) || o.OrgsPFU.Find(pfu => pfu.Dept.Equals(report.SendingCompanyIN)) != null);

      // A SendingCompanyIN equal to an organisation's EDRPOU picks that organisation; one equal to
      // a sub-organisation's Dept picks its parent. The same field is compared with both EDRPOU
      // and Dept.
      if (org == null) return access;

      // In cloud mode, the licence required depends on whether the report was sent by the main
      // organisation itself or by one of its sub-organisations.
      if (_appConfig.Value.IsCloud)
      {
        if (org.Edrpou.Equals(report.SendingCompanyIN))
        {
          // A report sent by the main organisation itself passes with either CloudMainOrg or
          // CloudAdditional.
          if (org.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg || l.Module == PriceListModule.CloudAdditional))
          {
            access = true;
          }
        }
        else
        {
          // A sub-organisation report needs two licences: CloudMainOrg on the parent and
          // CloudSubOrg on the sub-organisation. CloudAdditional alone is not enough here.
          var pfu = org.OrgsPFU.Where(p => p.Dept.Equals(report.SendingCompanyIN)).FirstOrDefault();
          if (org.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg))
          {
            if (pfu != null)
            {
              // If the sub-organisation is found but lacks CloudSubOrg, the report is refused even
              // when the parent has CloudMainOrg.
              if (pfu.Licences.Any(l => l.Module == PriceListModule.CloudSubOrg))
              {
                access = true;
              }
            }

          }
        }
      }
      else
      {
        // For on-premise installs, Pro is sufficient by itself. ProAdditional also requires an
        // active key licence, as reported by CheckActive400Presence.
        if (org.Licences.Any(l => l.Module == PriceListModule.Pro))
        {
          access = true;
        }
        else if (org.Licences.Any(l => l.Module == PriceListModule.ProAdditional))
        {
          var licWithKey = await _licenceManager.CheckActive400Presence();
          if (licWithKey)
          {
            access = true;
          }
        }
      }
      return access;
    }
  }
}
