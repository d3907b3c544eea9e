/*
 * MVC controller for statement documents and their attachments. It creates a draft statement for a
 * month and year, shows a statement with its rendered print form, attachments, check-protocol
 * errors and any decision, saves edits, and adds or removes attachments. Most actions follow one
 * pattern: load data or check access, call a service that returns a Result, and on failure return
 * that Result wrapped in a JsonResponse at once. After a read or change, each action writes to the
 * document journal: a recent Opened entry by the same user has its date refreshed, and otherwise a
 * new action record is added. The skipStatementJournalOperRecordAdding cookie suppresses that
 * journal step for one request in Statement and SaveStatement, and is then deleted.
 */
using Ardalis.Result;
using Ardalis.Result.AspNetCore;
using Components.Services;
using Components.Utility;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.PrintTmpl;
using CrsWeb.Models.Statement;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Services.CRS.SOAP;
using CrsWeb.Utility;
using CryptoServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Localization;
using Microsoft.Extensions.Options;
using Serilog;
using System.Text;
using System.Xml.Serialization;

namespace CrsWeb.Controllers
{
    [Authorize]
    [IfNoAccessFilter]
    public partial class StatementController : Controller
    {
        private readonly IPrintTmplMgr _printTmplMgr;
        private readonly IStatementService _statementService;
        private readonly IDocService _docService;
        private readonly AppConfig _appConfig;
        private readonly IGovGateService _govGateService;
        private readonly ICrypto _crypto;
        private readonly Models.Org.IOrgStore _orgStore;
        private readonly IWebHostEnvironment _webHostEnvironment;
        private readonly ILogger<StatementController> _logger;
        private readonly IViewRenderService _viewRenderService;
        private readonly ILicenceManager _licenceManager;
        private readonly ResourcesService _resources;
        /// <summary>
        /// Read once in the constructor from the Messages resource under the key withLicenceOnly,
        /// so requests reuse the same string.
        /// </summary>
        private readonly string withLicenceOnlyMessage;

        public StatementController(IPrintTmplMgr printTmplMgr, IStatementService statementService,
            IDocService docService, IOptions<AppConfig> appConfig,
            IGovGateService govGateService, ICrypto crypto, Models.Org.IOrgStore orgStore,
            IWebHostEnvironment webHostEnvironment, ILogger<StatementController> logger, IViewRenderService viewRenderService, ILicenceManager licenceManager, ResourcesService res)
        {
            _printTmplMgr = printTmplMgr;
            _statementService = statementService;
            _docService = docService;
            _appConfig = appConfig.Value;
            _govGateService = govGateService;
            _crypto = crypto;
            _orgStore = orgStore;
            _webHostEnvironment = webHostEnvironment;
            _logger = logger;
            _viewRenderService = viewRenderService;
            _licenceManager = licenceManager;
            _resources = res;
            withLicenceOnlyMessage = _resources.Messages["withLicenceOnly"];
        }

        /// <summary>
        /// With id 0 this action creates a new draft and redirects to itself with the new id. With
        /// any other id it loads and displays that statement.
        /// </summary>
        public async Task<IActionResult> Statement(long id, byte? month, int? year)
        {
            var ctx = await this.Current();
            DocStatementModel newModel;

            if (id == 0)
            {
                // Creating a statement needs both period values. If either query value is missing,
                // the request gets a 404 and nothing is inserted.
                if (!month.HasValue || !year.HasValue)
                {
                    return NotFound();
                }

                // Header values for a fresh draft with Status 0. Tin and EdrpouSender both come
                // from the current organisation's Edrpou, and HKBOS comes from the user's key
                // DRFO.
                newModel = new()
                {
                    FormId = await _docService.GetFormIdByCharCodeAsync("J1308701"),
                    Editor = ctx.UserName,                    
                    Timestamp = DateTime.Now,
                    OrgMainCode = ctx.CurrentOrg,
                    EdrpouSender = ctx.Org.Edrpou,
                    Status = 0,
                    HKBOS = ctx.UserKeyDrfo,
                    Tin = ctx.Org.Edrpou,
                    CDoc = "J13",
                    CDocSub = "087",
                    CDocVer = "1",
                    CDocType = 0,
                    CReg = 99,
                    CRaj = 0,
                    PeriodMonth = month.Value,
                    PeriodType = 1,
                    PeriodYear = year.Value,
                    CStiOrig = 9900,
                    CDocStan = 1,
                    HFILL = DateTime.Now,
                    Software = "BRATAVEX"
                };

                // The sequence number is requested for this month, year and sender. If the service
                // fails, the draft is not inserted.
                var res = await _statementService.GetNextStatementsCDocCnt(newModel.PeriodMonth, newModel.PeriodYear, newModel.EdrpouSender);
                if (!res.IsSuccess)
                {
                    return new JsonResponse(res);
                }
                newModel.CDocCnt = res.Value;

                // Taken only after every header field, including CDocCnt, has been set on the
                // model.
                newModel.FileName = _statementService.GetStatementXMLFileName(newModel);

                // Only cloud deployments record the editor's tax number, taken from the signing
                // key's DRFO.
                if (_appConfig.IsCloud)
                {
                    newModel.EditorIpn = ctx.UserKeyDrfo;
                }

                // The code reads newModel.Id straight after this call for the journal entry and
                // the redirect, so it relies on the insert filling in the key.
                var result = await _statementService.InsertStatementAsync(newModel);

                if (!result.IsSuccess)
                {
                    return new JsonResponse(result);
                }

                // The Created journal record is written after the insert. A failure here returns
                // an error even though the statement row already exists.
                var res3 = await _statementService.CreateDocumentActionAsync(new()
                {
                    StatementId = newModel.Id,
                    TimeStamp = DateTime.Now,
                    Action = DocumentActionTypes.Created,
                    UserId = ctx.UserCode,
                    UserName = ctx.UserName
                });

                if (!res3.IsSuccess)
                {
                    return new JsonResponse(res3);
                }

                // The redirect sends the browser to the GET for the new id, so refreshing the page
                // reloads the statement instead of creating another draft.
                return RedirectToAction(nameof(Statement), new { id = newModel.Id });
            }

            Result<DocStatementModel> dataResult = await _statementService.GetStatementDataAsync(id);

            if (!dataResult.IsSuccess)
            {
                return new JsonResponse(dataResult);
            }

            newModel = dataResult.Value;

            // Access is checked after the data is loaded. A failed check returns its error. A
            // false result is logged and answered with code -2.
            var hasAccessResult = await CheckIfUserHasAccess(id);
            if (!hasAccessResult.IsSuccess)
            {
                return new JsonResponse(hasAccessResult);
            }

            if (!hasAccessResult.Value)
            {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", id);
                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }

            // When the statement's organisation can be resolved, it becomes the context's current
            // organisation. When it resolves to null, the current organisation stays as it was.
            var db = await this.GetOrg(ctx, newModel.OrgMainCode, false);
            if (db != null)
            {
                await this.SetOrg(ctx, db, true);
            }

            // The statement's print fields are merged into its print template to give the HTML
            // shown in the view.
            newModel.HtmlDocument = _printTmplMgr.FillDocForPrint("J1308701", newModel.PrintFields); 

            var attachmentsResult = await _statementService.GetAttachmentsAsync(newModel.Id, false);
            if (!attachmentsResult.IsSuccess)
            {
                return new JsonResponse(attachmentsResult);
            }

            newModel.Attachments = attachmentsResult.Value; 
            if (newModel.Attachments != null)
            {
                // Each attachment gets its own rendered HTML from the attachment template.
                foreach (var att in newModel.Attachments)
                {
                    att.HtmlDocument = _printTmplMgr.FillDocForPrint("J1360102", att.PrintFields); 
                }
            }

            Result<List<StatementProtocolError>> protocolRes = await _statementService.GetCheckProtocolErrorsAsync(id);
            if (!protocolRes.IsSuccess)
            {
                return new JsonResponse(protocolRes);
            }

            // While this cookie is present, the journal is not touched for this request and the
            // cookie is removed instead.
            var cookieValueFromReq = Request.Cookies["skipStatementJournalOperRecordAdding"];

            if (cookieValueFromReq == null)
            {
                var lastDocAction = await _statementService.GetLastStatementDocumentAction(id);

                if (!lastDocAction.IsSuccess)
                {
                    return new JsonResponse(lastDocAction);
                }

                // Repeated opens by the same user collapse into one record. If the last action is
                // that user's Opened entry, only its date moves; a different user, or a different
                // last action, adds a new Opened record. Errors from these two journal calls are
                // not checked.
                if (lastDocAction.Value != null && lastDocAction.Value.Action == DocumentActionTypes.Opened && lastDocAction.Value.UserId == ctx.UserCode)
                {
                    await _docService.UpdateDocumentActionDate(lastDocAction.Value.Id);
                }
                else
                {
                    await _statementService.CreateDocumentActionAsync(new()
                    {
                        StatementId = id,
                        TimeStamp = DateTime.Now,
                        Action = DocumentActionTypes.Opened,
                        UserId = ctx.UserCode,
                        UserName = ctx.UserName
                    });
                }
            }
            else
            {
                // Deleting the cookie limits the skip to a single request.
                Response.Cookies.Delete("skipStatementJournalOperRecordAdding");
            }

            // Protocol errors are shared out by AttachmentId. For example, an error with
            // AttachmentId 5 lands only on attachment 5. Errors matching no attachment stay only
            // in the full list passed to ViewBag.ProtocolTab.
            if (protocolRes.Value != null && protocolRes.Value.Count > 0 && newModel.Attachments != null)
            {
                foreach (var attachment in newModel.Attachments)
                {
                    attachment.ProtocolErrors = protocolRes.Value.Where(e => e.AttachmentId == attachment.Id).ToList();
                }
            }

            // A decision is loaded only when the statement carries a decision document code. Both
            // its metadata and its signed body must load, or the action returns the error.
            if (newModel.DecisionDocumentCode != null)
            {
                var decisionDataResult = await _statementService.GetDecisionData(newModel.DecisionDocumentCode.Value);
                if (!decisionDataResult.IsSuccess)
                {
                    return new JsonResponse(decisionDataResult);
                }
                DocDecisionDataModel decisionDataModel = decisionDataResult.Value;

                var decisionResult = await _statementService.GetSignedDesicion(newModel.DecisionDocumentCode.Value);
                if (!decisionResult.IsSuccess)
                {
                    return new JsonResponse(decisionResult);
                }

                // The signatures are stripped from the signed decision bytes, leaving the decision
                // XML. The file name comes from the decision metadata.
                var unsignedBytes = _govGateService.UnsignAll(decisionResult.Value, decisionDataModel.FileName);

                DecisionXmlModel decisionModel = null;
                using (var ms = new MemoryStream(unsignedBytes))
                using (var sr = new StreamReader(ms, Encoding.GetEncoding(1251)))
                {
                    XmlSerializer serializer = new(typeof(DecisionXmlModel));
                    decisionModel = (DecisionXmlModel)serializer.Deserialize(sr);
                }

                // The deserialised decision fields are rendered with the decision template into
                // HTML for the view.
                newModel.DecisionHtml = _printTmplMgr.FillDocForPrint("J1408701", decisionModel!.PrintFields);

            }

            ViewBag.ProtocolTab = protocolRes.Value;
            ViewBag.IsProduction = _webHostEnvironment.IsProduction();
            // The hint shown to the user depends on whether the deployment is cloud or not.
            if (_appConfig.IsCloud)
            {
                ViewBag.SelectedHint = 204;
            }
            else
            {
                ViewBag.SelectedHint = 252;
            }

            return View(newModel);
        }

        /// <summary>
        /// Saves edits to an existing statement. It checks access first, then updates the data,
        /// then stamps the editor and time, then writes to the journal. Any failing step returns
        /// its error and the later steps do not run.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> SaveStatement(SaveStatementModel data)
        {
            var hasAccessResult = await CheckIfUserHasAccess(data.Id);
            if (!hasAccessResult.IsSuccess)
            {
                return new JsonResponse(hasAccessResult);
            }

            if (!hasAccessResult.Value)
            {
                _logger.LogWarning("Користувач намагається зберегти/змінити документ, до якого не має доступу (id = {Id}).", data.Id);
                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }

            var res = await _statementService.UpdateStatementAsync(data);
            if (!res.IsSuccess)
            {
                return new JsonResponse(res);
            }

            var ctx = await this.Current();
            // The editor's tax number is passed only in cloud mode; otherwise null is passed.
            var res2 = await _statementService.UpdateStatementEditorTimestamp(data.Id, ctx.UserName, (_appConfig.IsCloud ? ctx.UserKeyDrfo : null));
            if (!res2.IsSuccess)
            {
                return new JsonResponse(res2);
            }

            var cookieValueFromReq = Request.Cookies["skipStatementJournalOperRecordAdding"];

            if (cookieValueFromReq == null)
            {
                var lastDocAction = await _statementService.GetLastStatementDocumentAction(data.Id);

                if (!lastDocAction.IsSuccess)
                {
                    return new JsonResponse(lastDocAction);
                }

                // An edit right after this user's own open only refreshes the Opened record's
                // date. Otherwise a Redacted record is added.
                if (lastDocAction.Value != null && lastDocAction.Value.Action == DocumentActionTypes.Opened && lastDocAction.Value.UserId == ctx.UserCode)
                {
                    await _docService.UpdateDocumentActionDate(lastDocAction.Value.Id);
                }
                else
                {
                    await _statementService.CreateDocumentActionAsync(new()
                    {
                        StatementId = data.Id,
                        TimeStamp = DateTime.Now,
                        Action = DocumentActionTypes.Redacted,
                        UserId = ctx.UserCode,
                        UserName = ctx.UserName
                    });
                }
            }
            else
            {
                Response.Cookies.Delete("skipStatementJournalOperRecordAdding");
            }

            // An empty JsonResponse signals success to the client.
            return new JsonResponse();
        }

        /// <summary>
        /// Adds a new attachment to a statement and returns its id, its rendered print HTML and the
        /// HTML of the attachment info partial view. The client can insert these without reloading
        /// the page.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> CreateAttachment(long statementId)
        {
            // The statement is loaded before the access check because its period, Tin and sender
            // feed the attachment header.
            var statementResult = await _statementService.GetStatementDataAsync(statementId);
            if (!statementResult.IsSuccess)
            {
                return new JsonResponse(statementResult);
            }

            var ctx = await this.Current();

            var hasAccessResult = await CheckIfUserHasAccess(statementId);
            if (!hasAccessResult.IsSuccess)
            {
                return new JsonResponse(hasAccessResult); 
            }

            if (!hasAccessResult.Value)
            {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);
                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }


            var statement = statementResult.Value;
            // Existing attachments are loaded only to work out the next attachment number.
            var attachmentsResult = await _statementService.GetAttachmentsAsync(statement.Id, false);
            if (!attachmentsResult.IsSuccess)
            {
                return new JsonResponse(attachmentsResult);
            }

            statement.Attachments = attachmentsResult.Value;

            // HNUM is the highest existing HNUM plus one. For example, attachments numbered 1 and
            // 3 give 4, and no attachments give 1. Gaps left by deleted attachments are not
            // reused.
            DocAttachmentStmtModel model = new()
            {
                Editor = ctx.UserName,
                Tin = statement.Tin,
                CDoc = "J13",
                CDocSub = "601",
                CDocVer = "2",
                CDocType = 0,
                CReg = 99,
                CRaj = 0,
                PeriodMonth = statement.PeriodMonth,
                PeriodType = 1,
                PeriodYear = statement.PeriodYear,
                CStiOrig = 9900,
                CDocStan = 1,
                HFILL = DateTime.Now,
                ParentCode = statement.Id,
                HNUM = statement.Attachments == null || statement.Attachments.Count == 0 ? 1 : statement.Attachments.MaxBy(x => x.HNUM).HNUM + 1,
                Status = 0,
                Timestamp = DateTime.Now,
                Software = "BRATAVEX",
                HTIN = ctx.Org.Edrpou,
                HSTI = "ДЕРЖАВНА ПОДАТКОВА СЛУЖБА УКРАЇНИ"
            };

            if (_appConfig.IsCloud)
            {
                model.EditorIpn = ctx.UserKeyDrfo;
            }

            // The attachment sequence number is keyed on the parent statement's period and sender,
            // not on the current organisation.
            var res = await _statementService.GetNextAttachmentCDocCnt(model.PeriodMonth, model.PeriodYear, statement.EdrpouSender);
            if (!res.IsSuccess)
            {
                return new JsonResponse(res);
            }
            model.CDocCnt = res.Value;

            // Built after CDocCnt has been assigned, from the completed model.
            model.FileName = _statementService.GetAttachmentXMLFileName(model);

            var result = await _statementService.InsertAttachmentAsync(model);

            if (!result.IsSuccess)
            {
                return new JsonResponse(result);
            }

            // The journal step here runs whatever the cookie says. Adding an attachment counts as
            // a Redacted change to the parent statement unless it refreshes this user's last
            // Opened record.
            var lastDocAction = await _statementService.GetLastStatementDocumentAction(statementId);

            if (!lastDocAction.IsSuccess)
            {
                return new JsonResponse(lastDocAction);
            }

            if (lastDocAction.Value != null && lastDocAction.Value.Action == DocumentActionTypes.Opened && lastDocAction.Value.UserId == ctx.UserCode)
            {
                await _docService.UpdateDocumentActionDate(lastDocAction.Value.Id);
            }
            else
            {
                await _statementService.CreateDocumentActionAsync(new()
                {
                    StatementId = statementId,
                    TimeStamp = DateTime.Now,
                    Action = DocumentActionTypes.Redacted,
                    UserId = ctx.UserCode,
                    UserName = ctx.UserName
                });
            }

            string html = _printTmplMgr.FillDocForPrint("J1360102", model.PrintFields);

            Result<List<StatementProtocolError>> protocolRes = await _statementService.GetCheckProtocolErrorsAsync(statementId);
            if (!protocolRes.IsSuccess)
            {
                return new JsonResponse(protocolRes);
            }

            // Errors are matched against model.Id, the id of the attachment just inserted.
            if (protocolRes.Value != null && protocolRes.Value.Count > 0)
            {
                model.ProtocolErrors = protocolRes.Value.Where(e => e.AttachmentId == model.Id).ToList();
            }

            // The partial view is rendered to a string so the client can add the new attachment
            // block without reloading the page.
            string viewHtml = await _viewRenderService.RenderToStringAsync("Statement/_AttachmentInfo", model);

            return new JsonResponse(new { model.Id, html, viewHtml });
        }

        /// <summary>
        /// Deletes an attachment after checking access to the attachment itself, then writes a
        /// journal entry against the parent statement.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteAttachment(long id)
        {
            var hasAccessResult = await CheckIfUserHasAccessToAttachment(id);
            if (!hasAccessResult.IsSuccess)
            {
                return new JsonResponse(hasAccessResult);
            }
            if (!hasAccessResult.Value)
            {
                _logger.LogWarning("Користувач намагається зберегти/змінити документ, до якого не має доступу (attachmentId = {id}).", id);
                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }

            // Looked up before the delete so the parent statement's id is at hand for the journal
            // entry afterwards.
            var statementIdResult = await _statementService.GetStatementIdByAttachmentId(id);
            if (!statementIdResult.IsSuccess)
            {
                return new JsonResponse(statementIdResult); 
            }

            var res = await _statementService.DeleteAttachmentAsync(id);
            if (!res.IsSuccess)
            {
                return new JsonResponse(res);
            }

            // The journal lookup happens after the delete. If it fails, the attachment is already
            // gone and an error is still returned.
            var lastDocActionResult = await _statementService.GetLastStatementDocumentAction(statementIdResult.Value);
            if (!lastDocActionResult.IsSuccess)
            {
                return new JsonResponse(lastDocActionResult);
            }

            // The user context is fetched only here because it is needed just for the journal
            // comparison and record.
            var ctx = await this.Current();

            if (lastDocActionResult.Value != null && lastDocActionResult.Value.Action == DocumentActionTypes.Opened && lastDocActionResult.Value.UserId == ctx.UserCode)
            {
                await _docService.UpdateDocumentActionDate(lastDocActionResult.Value.Id);
            }
            else
            {
                await _statementService.CreateDocumentActionAsync(new()
                {
                    StatementId = statementIdResult.Value,
                    TimeStamp = DateTime.Now,
                    Action = DocumentActionTypes.Redacted,
                    UserId = ctx.UserCode,
                    UserName = ctx.UserName
                });
            }

            return new JsonResponse();
        }
    }
}
