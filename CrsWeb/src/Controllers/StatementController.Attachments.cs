/*
 * Serves the attachment and signing endpoints of the statement controller: it copies, edits and
 * reads attachments, validates a statement, checks licences, serializes a statement with its
 * attachments to XML, and stores a signed result. Each action first checks the user's access and
 * answers with code -2 when access is denied. Each service call returns a Result, and the first
 * failed one is sent back as JSON, so later steps do not run and writes already made stay in
 * place. Edit actions add to the statement's journal, and GetXml tags the statement as id 0 and
 * each attachment by its own id, the same convention SaveSigned uses for attachmentId.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ardalis.Result;
using Components;
using Components.Services;
using Components.Utility;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.PrintTmpl;
using CrsWeb.Models.Statement;
using CrsWeb.Services.CRS;
using CrsWeb.Utility;
using CryptoPackedXml;
using CryptoServices;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace CrsWeb.Controllers;

public partial class StatementController : Controller
{
    /// <summary>
    /// Adds a new attachment built from an existing one. The loaded model is restamped with the
    /// current editor, the next CDocCnt for its period and TIN, a new file name and the current
    /// time, then inserted. The journal is updated, and the response carries the new id, the
    /// printed HTML and a rendered info partial.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> CopyAttachment(long id)
    {
        // A failed Result means the check itself could not run and is returned as is. A successful
        // false means the user is denied, which is logged and answered with -2.
        var checkAccess = await CheckIfUserHasAccessToAttachment(id);
        if (!checkAccess.IsSuccess) return new JsonResponse(checkAccess);
        if (!checkAccess.Value)
        {
            _logger.LogWarning("Користувач намагається зберегти/змінити документ, до якого не має доступу (attachmentId = {id}).", id);
            return new JsonResponse(-2, "Доступ до документу заборонено!");
        }

        var result = await _statementService.GetAttachmentAsync(id);
        if (!result.IsSuccess) return new JsonResponse(result);
        var attachment = result.Value;

        var statementIdResult = await _statementService.GetStatementIdByAttachmentId(id);
        if (!statementIdResult.IsSuccess) return new JsonResponse(statementIdResult);

        var ctx = await this.Current();
        attachment.Editor = ctx.UserName;
        // The editor's DRFO key is stored only in cloud mode; otherwise EditorIpn keeps whatever
        // the loaded attachment had.
        if (_appConfig.IsCloud)
            attachment.EditorIpn = ctx.UserKeyDrfo;

        // The counter is requested per period month, year and TIN of the source attachment, so a
        // copy in a different period draws from a different sequence.
        var attachmentCDocCntResult = await _statementService.GetNextAttachmentCDocCnt(attachment.PeriodMonth, attachment.PeriodYear, attachment.Tin);
        if (!attachmentCDocCntResult.IsSuccess) return new JsonResponse(attachmentCDocCntResult);
        attachment.CDocCnt = attachmentCDocCntResult.Value;

        // The file name is computed after the editor and CDocCnt fields are set on the model
        // passed in, so any part of the name built from them sees the new values.
        attachment.FileName = _statementService.GetAttachmentXMLFileName(attachment);
        attachment.Timestamp = DateTime.Now;
        var saveResult = await _statementService.InsertAttachmentAsync(attachment);
        if (!saveResult.IsSuccess) return new JsonResponse(saveResult);

        var actionResult = await _statementService.GetLastStatementDocumentAction(statementIdResult.Value);
        if (!actionResult.IsSuccess) return new JsonResponse(actionResult);
        // The journal is coalesced: if the latest action on the statement is already a Redacted
        // entry by this same user, only its date is refreshed. Otherwise, including when no action
        // exists yet, a new Redacted entry is added. Neither call's result is checked.
        if (actionResult.Value != null && actionResult.Value.Action == DocumentActionTypes.Redacted && actionResult.Value.UserId == ctx.UserCode)
            await _docService.UpdateDocumentActionDate(actionResult.Value.Id);
        else
            await _statementService.CreateDocumentActionAsync(new DocumentActionModel
            {
                StatementId = statementIdResult.Value,
                TimeStamp = DateTime.Now,
                Action = DocumentActionTypes.Redacted,
                UserId = ctx.UserCode,
                UserName = ctx.UserName,
            });

        // Fills the print template with code "J1360102" from the attachment's print fields to
        // produce the HTML returned to the client.
        var html = _printTmplMgr.FillDocForPrint("J1360102", attachment.PrintFields);

        var errorsResult = await _statementService.GetCheckProtocolErrorsAsync(statementIdResult.Value);
        if (!errorsResult.IsSuccess) return new JsonResponse(errorsResult);
        // Keeps only protocol errors whose AttachmentId matches this attachment. A null or empty
        // list leaves ProtocolErrors untouched.
        if (errorsResult.Value != null && errorsResult.Value.Count > 0)
            attachment.ProtocolErrors = errorsResult.Value.Where(e => e.AttachmentId == attachment.Id).ToList();

        var attachmentInfo = await _viewRenderService.RenderToStringAsync("Statement/_AttachmentInfo", attachment);

        return new JsonResponse(new { attachment.Id, html, attachmentInfo });
    }

    /// <summary>
    /// Replaces the stored file of an attachment with the posted bytes and name, then stamps the
    /// editor and updates the journal the same way as CopyAttachment.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> UpdateAttachmentFile(long attachmentId, byte[] data, string name)
    {
        var checkAccess = await CheckIfUserHasAccessToAttachment(attachmentId);
        if (!checkAccess.IsSuccess) return new JsonResponse(checkAccess);
        if (!checkAccess.Value)
        {
            _logger.LogWarning("Користувач намагається зберегти/змінити документ, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);
            return new JsonResponse(-2, "Доступ до документу заборонено!");
        }

        var result = await _statementService.UpdateAttachmentFileAsync(attachmentId, data, name);
        if (!result.IsSuccess) return new JsonResponse(result);

        var ctx = await this.Current();
        // Passes null as the DRFO key when not in cloud mode, so only the user name and timestamp
        // come from this request there.
        var updateEditorResult = await _statementService.UpdateAttachmentEditorTimestamp(attachmentId, ctx.UserName, _appConfig.IsCloud ? ctx.UserKeyDrfo : null);
        if (!updateEditorResult.IsSuccess) return new JsonResponse(updateEditorResult);

        var statementIdResult = await _statementService.GetStatementIdByAttachmentId(attachmentId);
        if (!statementIdResult.IsSuccess) return new JsonResponse(statementIdResult);

        var actionResult = await _statementService.GetLastStatementDocumentAction(statementIdResult.Value);
        if (!actionResult.IsSuccess) return new JsonResponse(actionResult);
        if (actionResult.Value != null && actionResult.Value.Action == DocumentActionTypes.Redacted && actionResult.Value.UserId == ctx.UserCode)
            await _docService.UpdateDocumentActionDate(actionResult.Value.Id);
        else
            await _statementService.CreateDocumentActionAsync(new DocumentActionModel
            {
                StatementId = statementIdResult.Value,
                TimeStamp = DateTime.Now,
                Action = DocumentActionTypes.Redacted,
                UserId = ctx.UserCode,
                UserName = ctx.UserName,
            });

        return new JsonResponse();
    }

    /// <summary>
    /// Returns the stored file as a pair, with the first item as the file name and the second as
    /// the content, mapped to the filename and file JSON fields.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> GetAttachmentsFile(long attachmentId)
    {
        var checkAccess = await CheckIfUserHasAccessToAttachment(attachmentId);
        if (!checkAccess.IsSuccess) return new JsonResponse(checkAccess);
        if (!checkAccess.Value)
        {
            _logger.LogWarning("Користувач намагається відкрити документ, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);
            return new JsonResponse(-2, "Доступ до документу заборонено!");
        }

        var result = await _statementService.GetAttachmentFileAsync(attachmentId);
        if (!result.IsSuccess) return new JsonResponse(result);

        return new JsonResponse(new { filename = result.Value.Item1, file = result.Value.Item2 });
    }

    /// <summary>
    /// Saves edited attachment fields, stamps the editor and, unless the client has set a specific
    /// cookie, records the edit in the statement's journal.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveAttachment(AttachmentSaveModel data)
    {
        var checkAccess = await CheckIfUserHasAccessToAttachment(data.Id);
        if (!checkAccess.IsSuccess) return new JsonResponse(checkAccess);
        if (!checkAccess.Value)
        {
            _logger.LogWarning("Користувач намагається зберегти/змінити документ, до якого не має доступу (attachmentId = {attachmentId}).", data.Id);
            return new JsonResponse(-2, "Доступ до документу заборонено!");
        }

        var result = await _statementService.UpdateAttachmentAsync(data);
        if (!result.IsSuccess) return new JsonResponse(result);

        var ctx = await this.Current();
        var updateEditorResult = await _statementService.UpdateAttachmentEditorTimestamp(data.Id, ctx.UserName, _appConfig.IsCloud ? ctx.UserKeyDrfo : null);
        if (!updateEditorResult.IsSuccess) return new JsonResponse(updateEditorResult);

        // Only the presence of the cookie matters: any value, even an empty one, skips the journal
        // step, while a missing cookie gives null and the journal is updated.
        var skipAttachmentJournalOperRecordAdding = this.Request.Cookies["skipAttachmentJournalOperRecordAdding"];
        if (skipAttachmentJournalOperRecordAdding == null)
        {
            var statementIdResult = await _statementService.GetStatementIdByAttachmentId(data.Id);
            if (!statementIdResult.IsSuccess) return new JsonResponse(statementIdResult);

            var actionResult = await _statementService.GetLastStatementDocumentAction(statementIdResult.Value);
            if (!actionResult.IsSuccess) return new JsonResponse(actionResult);
            if (actionResult.Value != null && actionResult.Value.Action == DocumentActionTypes.Redacted && actionResult.Value.UserId == ctx.UserCode)
                await _docService.UpdateDocumentActionDate(actionResult.Value.Id);
            else
                await _statementService.CreateDocumentActionAsync(new DocumentActionModel
                {
                    StatementId = statementIdResult.Value,
                    TimeStamp = DateTime.Now,
                    Action = DocumentActionTypes.Redacted,
                    UserId = ctx.UserCode,
                    UserName = ctx.UserName,
                });
        }

        return new JsonResponse();
    }

    /// <summary>
    /// Validates a statement, stores the resulting protocol, and sets the statement's status and
    /// the status of each attachment from the protocol entries.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> Check(long statementId)
    {
        var checkAccess = await CheckIfUserHasAccess(statementId);
        if (!checkAccess.IsSuccess) return new JsonResponse(checkAccess);
        if (!checkAccess.Value)
        {
            _logger.LogWarning("Користувач намагається зберегти/змінити документ, до якого не має доступу (id = {Id}).", statementId);
            return new JsonResponse(-2, "Доступ до документу заборонено!");
        }

        var checkResult = await _statementService.CheckAsync(statementId);
        if (!checkResult.IsSuccess) return new JsonResponse(checkResult);
        var checkProtocols = checkResult.Value;
        var saveErrorsResult = await _statementService.SaveCheckProtocolErrorsAsync(statementId, checkProtocols);
        if (!saveErrorsResult.IsSuccess) return new JsonResponse(saveErrorsResult);

        // The statement becomes Ready only if no protocol entry, whether on the statement or any
        // attachment, has type Error; otherwise it goes back to Edit.
        var updateStatementStatusResult = await _statementService.UpdateStatementStatusAsync(statementId, checkProtocols.All(er => er.Type != ProtocolErrorType.Error) ? ReportStatus.Ready : ReportStatus.Edit);
        if (!updateStatementStatusResult.IsSuccess) return new JsonResponse(updateStatementStatusResult);

        var attachmentsResult = await _statementService.GetAttachmentsAsync(statementId, false);
        if (!attachmentsResult.IsSuccess) return new JsonResponse(attachmentsResult);
        foreach (var attachment in attachmentsResult.Value)
        {
            // Each attachment is judged only by entries carrying its own id, and All over an empty
            // set is true. For example, with one Error on attachment 5 and only warnings
            // elsewhere, attachment 5 gets Edit, the others Ready, and the statement Edit. A
            // failed update stops the loop, leaving earlier attachments already changed.
            var updateAttachmentStatusResult = await _statementService.UpdateAttachmentStatusAsync(attachment.Id, checkProtocols.Where(er => er.AttachmentId == attachment.Id).All(er => er.Type != ProtocolErrorType.Error) ? ReportStatus.Ready : ReportStatus.Edit);
            if (!updateAttachmentStatusResult.IsSuccess) return new JsonResponse(updateAttachmentStatusResult);
        }

        return new JsonResponse();
    }

    /// <summary>
    /// Checks only the licence, with no access check. A user without one gets code -1 and the
    /// shared licence message.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> CheckLicence(long statementId)
    {
        var hasLicence = await CheckIfUserHasLicence(statementId, null);
        if (!hasLicence) return new JsonResponse(-1, withLicenceOnlyMessage);
        return new JsonResponse();
    }

    /// <summary>
    /// Same as CheckLicence, but for a decision id rather than a statement id.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> CheckDecisionLicence(long decisionId)
    {
        var hasLicence = await CheckIfUserHasLicenceForDecision(decisionId, null);
        if (!hasLicence) return new JsonResponse(-1, withLicenceOnlyMessage);
        return new JsonResponse();
    }

    /// <summary>
    /// Builds the XML payloads to be signed. After the access and licence checks, it converts and
    /// serializes the statement and then each attachment, returning a list of id and data pairs.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> GetXml(long statementId)
    {
        var checkAccess = await CheckIfUserHasAccess(statementId);
        if (!checkAccess.IsSuccess) return new JsonResponse(checkAccess);
        if (!checkAccess.Value)
        {
            _logger.LogWarning("Користувач намагається підписати документ, до якого не має доступу (id = {Id}).", statementId);
            return new JsonResponse(-2, "Доступ до документу заборонено!");
        }

        var statementResult = await _statementService.GetStatementDataAsync(statementId);
        if (!statementResult.IsSuccess) return new JsonResponse(statementResult);
        var statementModel = statementResult.Value;

        // The already-loaded statement model is passed to the licence check along with its id.
        var hasLicence = await CheckIfUserHasLicence(statementId, statementModel);
        if (!hasLicence) return new JsonResponse(-1, withLicenceOnlyMessage);

        var attachmentsResult = await _statementService.GetAttachmentsAsync(statementModel.Id, true);
        if (!attachmentsResult.IsSuccess) return new JsonResponse(attachmentsResult);
        statementModel.Attachments = attachmentsResult.Value;

        var list = new List<object>();

        // серіалізуємо Zvit
        var model = _statementService.ProcessConvertStatementDataModelToXml(statementModel);
        var data = _statementService.SerializeStatement(model);

        // Id 0 marks the statement's own payload, matching attachmentId 0 in SaveSigned.
        list.Add(new { id = 0, data });

        // серіалізуємо додатки
        if (statementModel.Attachments != null)
        {

            foreach (var attachment in statementModel.Attachments)
            {
                var aModel = _statementService.ProcessConvertAttachmentDataModelToXml(attachment, statementModel);

                var aData = _statementService.SerializeAttachment(aModel);

                list.Add(new { id = attachment.Id, data = aData });
            }
        }

        return new JsonResponse(list);
    }


    /// <summary>
    /// Stores a signed payload for either the statement or one of its attachments, chosen by
    /// attachmentId. A positive value targets that attachment, which must belong to the given
    /// statement; any other value targets the statement itself. The signer's email data is also
    /// saved.
    /// </summary>
    [HttpPost]
    [ValidateAntiForgeryToken]
    public async Task<IActionResult> SaveSigned(IFormFile data, long statementId, long attachmentId, string email, byte[] singedEmail, string edrpou)
    {
        var checkAccess = await CheckIfUserHasAccess(statementId);
        if (!checkAccess.IsSuccess) return new JsonResponse(checkAccess);
        if (!checkAccess.Value)
        {
            _logger.LogWarning("Користувач намагається підписати документ, до якого не має доступу (id = {Id}).", statementId);
            return new JsonResponse(-2, "Доступ до документу заборонено!");
        }

        if (attachmentId > 0)
        {
            var attachmentStatementIdResult = await _statementService.GetStatementIdByAttachmentId(attachmentId);
            if (!attachmentStatementIdResult.IsSuccess) return new JsonResponse(attachmentStatementIdResult);
            // The statement access check alone does not cover the attachment, so an attachment of
            // another statement is refused here with the same -2 answer.
            if (attachmentStatementIdResult.Value != statementId)
            {
                _logger.LogWarning("Користувач намагається підписати документ, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);
                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
        }

        var ctx = await this.Current();

        using var stream = data.OpenReadStream();
        using var reader = new BinaryReader(stream);

        // Reads the whole upload into memory. The length is cast to int, so the size must fit in
        // Int32.
        var buff = reader.ReadBytes((int)stream.Length);

        // The crypto service result supplies the data that is stored, the signer's subject info
        // used for the name below, and the timestamp info used for the sign date.
        var addSignTSResult = await _crypto.DfsAddSignTS(buff);

        // The stored signer name is the certificate subject's common name prefixed with "ЕП ".
        string signUserName = $"ЕП {addSignTSResult.Info.subject.commonName}";

        buff = PackedXml.PackSignBuffIfNeeded(addSignTSResult.Data);

        var saveResult = await _statementService.SaveSignedAsync(buff, statementId, attachmentId);
        if (!saveResult.IsSuccess) return new JsonResponse(saveResult);

        // The result of saving the email is not inspected, so a failure there does not stop the
        // status updates below.
        await _docService.SaveSignedEmailAsync(edrpou, email, singedEmail);

        if (attachmentId > 0)
        {
            // The timestamp's generation time is converted from UTC to server local time before
            // being stored as the attachment's sign date.
            var saveTimestampAttachmentResult = await _statementService.SetAttachmentSignDateAsync(attachmentId, addSignTSResult.SignTSInfo.genTimeUtc().Value.ToLocalTime());
            if (!saveTimestampAttachmentResult.IsSuccess) return new JsonResponse(saveTimestampAttachmentResult);

            var updateAttachmentStatusResult = await _statementService.UpdateAttachmentStatusAsync(attachmentId, ReportStatus.Ready);
            if (!updateAttachmentStatusResult.IsSuccess) return new JsonResponse(updateAttachmentStatusResult);

            var saveAttachmentResult = await _statementService.SetAttachmentSignUserName(attachmentId, signUserName);
            if (!saveAttachmentResult.IsSuccess) return new JsonResponse(saveAttachmentResult);
        }
        else
        {
            var saveTimestampStatementResult = await _statementService.SetStatementSignDateAsync(statementId, addSignTSResult.SignTSInfo.genTimeUtc().Value.ToLocalTime());
            if (!saveTimestampStatementResult.IsSuccess) return new JsonResponse(saveTimestampStatementResult);

            var updateStatementStatusResult = await _statementService.UpdateStatementStatusAsync(statementId, ReportStatus.Ready);
            if (!updateStatementStatusResult.IsSuccess) return new JsonResponse(updateStatementStatusResult);

            // Unlike edits, signing always adds a new Sign action to the journal rather than
            // refreshing an earlier one; attachment signing adds no journal entry.
            var actionResult = await _statementService.CreateDocumentActionAsync(new DocumentActionModel
            {
                StatementId = statementId,
                TimeStamp = DateTime.Now,
                Action = DocumentActionTypes.Sign,
                UserId = ctx.UserCode,
                UserName = ctx.UserName,
            });
            if (!actionResult.IsSuccess) return new JsonResponse(actionResult);

            var saveStatementResult = await _statementService.SetStatementSignUserName(statementId, signUserName);
            if (!saveStatementResult.IsSuccess) return new JsonResponse(saveStatementResult);
        }

        return new JsonResponse();
    }
}
