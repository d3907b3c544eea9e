/*
 * Serves the receipt, notification, signing and sending details of statements and their
 * attachments, and handles deleting, restoring and exporting statements and deleting or restoring
 * decisions. Every action first runs an access check for the statement, attachment or decision it
 * names. A failed check result is passed back as JSON, and a negative answer is logged as a
 * warning and answered with code -2 and a denial message, before any data is read. Receipt HTML,
 * receipt data and notification text come from helper methods and _statementService and are
 * rendered into partial views, while changes answer with a JsonResponse. Non-permanent delete,
 * restore and export also write a document action with the current user's code and name, taken
 * from this.Current().
 */
using Ardalis.Result;

using Components.Utility;

using ComponentsCommon.Models;

using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Statement;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.SOAP;
using CrsWeb.Utility;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

using static System.Net.Mime.MediaTypeNames;

namespace CrsWeb.Controllers {
    public partial class StatementController : Controller
    {
        /// <summary>
        /// Renders the statement receipt in the shared Print partial view; the model handed to the
        /// view is a tuple of the requested code and the receipt HTML.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PrintStatementReceipt(string charCode, long statementId) {
            // The check yields a result wrapping a bool. An unsuccessful result means the check
            // itself failed and is returned as is, while a successful false means the user may not
            // open this statement.
            var accessCheckResult = await CheckIfUserHasAccess(statementId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);

                // Code -2 marks denied access here, while refusals for other reasons in these
                // actions use -1.
                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            // The receipt HTML is built only after access is granted, and charCode is handed to
            // GetStatementReceiptHtml unchanged.
            var serverHtmlString = await GetStatementReceiptHtml(charCode, statementId);

            return PartialView("Print", (charCode,serverHtmlString));
        }

        /// <summary>
        /// The parent statement is checked first and then the attachment, so the request is refused
        /// if either check fails or answers false.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ViewAttachmentReceipt(string charCode, long attachmentId, long statementId) {
            var accessCheckResultStatement = await CheckIfUserHasAccess(statementId);
            if (!accessCheckResultStatement.IsSuccess) {
                return new JsonResponse(accessCheckResultStatement);
            }
            if (!accessCheckResultStatement.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            var accessCheckResult = await CheckIfUserHasAccessToAttachment(attachmentId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            // The same helper as the print action builds the HTML; only the partial view differs,
            // ViewReceipt instead of Print.
            var serverHtmlString = await GetAttachmentReceiptHtml(charCode, attachmentId, statementId);


            return PartialView("ViewReceipt", (charCode,serverHtmlString));
        }

        /// <summary>
        /// Renders the attachment receipt in the Print partial view; access is checked against the
        /// statement id sent with the request.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> PrintAttachmentReceipt(string charCode, long attachmentId, long statementId) {
            var accessCheckResult = await CheckIfUserHasAccess(statementId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            var serverHtmlString = await GetAttachmentReceiptHtml(charCode, attachmentId, statementId);

            return PartialView("Print", (charCode,serverHtmlString));
        }

        /// <summary>
        /// The sign details come from GetSignInfo, whose action result is returned as it stands.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowStatementSignInfo(long statementId){
            var accessCheckResult = await CheckIfUserHasAccess(statementId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }

            return await GetSignInfo(statementId);
        }

        /// <summary>
        /// Follows the sign info action, but the send details come from GetSendInfo.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowStatementSendInfo(long statementId){
            var accessCheckResult = await CheckIfUserHasAccess(statementId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }

            return await GetSendInfo(statementId);
        }

        /// <summary>
        /// Shows a statement's notification as HTML. The stored receipt bytes are decoded to text,
        /// a few known labels are turned into styled markup, and line breaks become &lt;br&gt;.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowStatementNotificationInfo(long statementId){
            var accessCheckResult = await CheckIfUserHasAccess(statementId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            // ReceiptType.Notification selects which of the statement's stored receipts is fetched
            // as raw bytes.
            var notificationBytes = await _statementService.GetStatementReceiptAsync(statementId, ReceiptType.Notification);
            //Encoding to cp1251
            var notificationText = Encoding.GetEncoding("windows-1251").GetString(notificationBytes);
            
            // The three values are taken by position, and the third one is shown as the receiver.
            var (date, fileName, receiver) = await _statementService.GetStatementNotificationDateFileNameEdrpou(statementId);

            // Each label is replaced wherever it appears and loses its colon, so "Звіт: X" becomes
            // a grey div holding Звіт followed by " X". CRLF is replaced before LF so that
            // "a\r\nb" gives "a<br>b"; replacing LF first would leave "a\r<br>b".
            return PartialView("ShowNotificationInfo", new NotificationInfoViewModel()
            {
                Date = date,
                Receiver = receiver,
                Text = notificationText.Replace("Повідомлення про отримання звітності", "<span class=\"fs-16\">Повідомлення про отримання звітності</span>")
                                       .Replace("Підприємство:", "<div class=\"text-grey mt-1\">Підприємство</div>")
                                       .Replace("Звіт:", "<div class=\"text-grey mt-1\">Звіт</div>")
                                       .Replace("Відправник:", "<div class=\"text-grey mt-1\">Відправник</div>")
                                       .Replace("\r\n", "<br>")
                                       .Replace("\n", "<br>"),
                FileName = fileName,
            });
        }

        /// <summary>
        /// Reads the first receipt through ReadStatementReceipt and shows it in ShowReceiptInfo.
        /// The second receipt action below differs only in asking for ReceiptType.Receipt2.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowStatementFirstReceiptInfo(long statementId){
            var accessCheckResult = await CheckIfUserHasAccess(statementId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            var res = await ReadStatementReceipt(statementId, ReceiptType.Receipt1);
            return PartialView("ShowReceiptInfo", res);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowStatementSecondReceiptInfo(long statementId){
            var accessCheckResult = await CheckIfUserHasAccess(statementId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            
            var res = await ReadStatementReceipt(statementId, ReceiptType.Receipt2);
            return PartialView("ShowReceiptInfo",res);
        }

        /// <summary>
        /// Attachment sign details are checked against the attachment alone, and
        /// GetSignDateAndFileName produces the returned action result.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowAttachmentSignInfo(long attachmentId){
            var accessCheckResult = await CheckIfUserHasAccessToAttachment(attachmentId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }

            return await GetSignDateAndFileName(attachmentId);
        }

        /// <summary>
        /// Same pattern as the attachment sign info, with the send details from
        /// GetSendDateAndFileName.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowAttachmentSendInfo(long attachmentId){
            var accessCheckResult = await CheckIfUserHasAccessToAttachment(attachmentId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }

            return await GetSendDateAndFileName(attachmentId);
        }

        /// <summary>
        /// Builds the attachment notification the same way as the statement version, but from the
        /// attachment's receipt and details. The label replacements are duplicated, so both copies
        /// must be changed together for the two views to render alike.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowAttachmentNotificationInfo(long attachmentId){
            var accessCheckResult = await CheckIfUserHasAccessToAttachment(attachmentId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            var notificationBytes = await _statementService.GetAttachmentReceiptAsync(attachmentId, ReceiptType.Notification);
            //Encoding to cp1251
            var notificationText = Encoding.GetEncoding("windows-1251").GetString(notificationBytes);
            
            var (date, fileName, receiver) = await _statementService.GetAttachmentNotificationDateFileNameEdrpou(attachmentId);

            return PartialView("ShowNotificationInfo", new NotificationInfoViewModel()
            {
                Date = date,
                Receiver = receiver,
                Text = notificationText.Replace("Повідомлення про отримання звітності", "<span class=\"fs-16\">Повідомлення про отримання звітності</span>")
                                       .Replace("Підприємство:", "<div class=\"text-grey mt-1\">Підприємство</div>")
                                       .Replace("Звіт:", "<div class=\"text-grey mt-1\">Звіт</div>")
                                       .Replace("Відправник:", "<div class=\"text-grey mt-1\">Відправник</div>")
                                       .Replace("\r\n", "<br>")
                                       .Replace("\n", "<br>"),
                FileName = fileName,
            });
        }

        /// <summary>
        /// Receipt data for attachments comes from ReadReceipt rather than ReadStatementReceipt,
        /// and it is shown in the same ShowReceiptInfo view.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowAttachmentFirstReceiptInfo(long attachmentId){
            var accessCheckResult = await CheckIfUserHasAccessToAttachment(attachmentId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            var res = await ReadReceipt(attachmentId, ReceiptType.Receipt1);

            return PartialView("ShowReceiptInfo", res);
        }

        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> ShowAttachmentSecondReceiptInfo(long attachmentId){
            var accessCheckResult = await CheckIfUserHasAccessToAttachment(attachmentId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            var res=await ReadReceipt(attachmentId, ReceiptType.Receipt2);

            return PartialView("ShowReceiptInfo", res);
        }

        

        /// <summary>
        /// Marks the statement as deleted through DeleteStatementAsync and, on success, records a
        /// Deleted action for the current user.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> DeleteStatement(long id){
            var accessCheckResult = await CheckIfUserHasAccess(id);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", id);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            var res=await _statementService.DeleteStatementAsync(id);
            // The action is logged only after a successful delete. If logging then fails, its
            // error is returned even though the statement is already deleted; if the delete fails,
            // its result goes back and nothing is logged.
            if(res.IsSuccess) {
                var currContext = await this.Current();
                // TimeStamp is the server's local time from DateTime.Now.
                var resAction = await _statementService.CreateDocumentActionAsync(new DocumentActionModel
                {
                    StatementId=id,
                    TimeStamp=DateTime.Now,
                    Action = DocumentActionTypes.Deleted, 
                    UserId = currContext.UserCode,
                    UserName = currContext.UserName
                });
                if(!resAction.IsSuccess) {
                    return new JsonResponse(resAction);
                }
            }
            return new JsonResponse(res);
        }

        /// <summary>
        /// Mirrors DeleteStatement: it restores the statement and logs a Restored action. A failed
        /// log entry is reported after the restore has already taken effect.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> RestoreStatement(long id){
            var accessCheckResult = await CheckIfUserHasAccess(id);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", id);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            var res = await _statementService.RestoreStatementAsync(id);
            if(res.IsSuccess) {
                var currContext = await this.Current();
                var resAction = await _statementService.CreateDocumentActionAsync(new DocumentActionModel
                {
                    StatementId=id,
                    TimeStamp=DateTime.Now,
                    Action = DocumentActionTypes.Restored, 
                    UserId = currContext.UserCode,
                    UserName = currContext.UserName
                });
                if(!resAction.IsSuccess) {
                    return new JsonResponse(resAction);
                }
            }
            return new JsonResponse(res);
        }

        /// <summary>
        /// Removes a statement permanently, and only when its status is one of the four listed and
        /// it has already been marked deleted. No document action is written for this removal.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> DeleteStatementPermanently(long id)
        {
            var accessCheckResult = await CheckIfUserHasAccess(id);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", id);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            // The statement is loaded to read its Status and Deleted flag.
            var statementResult = await _statementService.GetStatementDataAsync(id);
            if (!statementResult.IsSuccess)
            {
                return new JsonResponse(statementResult);
            }

            // These are the statuses that allow permanent removal, compared as ints against the
            // statement's Status.
            var list = new List<int>()
            {
                (int)StatementProcessingStage.Error,
                (int)StatementProcessingStage.NoProcessing, // Не заповнено
                (int)StatementProcessingStage.FormedCorrect,
                (int)StatementProcessingStage.FormedWithErrors // Сформовано з помилками
            };
            // Status is checked before the Deleted flag. For example, a FormedCorrect statement
            // not yet deleted gets the -1 message asking to delete it first, while a statement
            // with any unlisted status gets the status refusal whether or not it is deleted.
            if (list.Contains(statementResult.Value.Status))
            {
                if (!statementResult.Value.Deleted)
                {
                    return new JsonResponse(-1, "Остаточне видалення заяви можливо тільки коли вона видалена і знаходиться в розділі \"Видалені\"");
                }
                var res = await _statementService.DeleteStatementPermanently(id);
            
                if (!res.IsSuccess)
                {
                    return new JsonResponse(res);
                }

                // An empty JsonResponse signals success to the client.
                return new JsonResponse();
            }

            return new JsonResponse(-1, "Остаточне видалення заяви з таким статусом заборонено");
        }
        
        /// <summary>
        /// Decisions use their own access check, and the id here is a decision id. Unlike statement
        /// deletion, no document action is written.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> DeleteDecision(long id){
            var accessCheckResult = await CheckIfUserHasAccessToDecisionAccess(id);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається доступ до рішення, до якого не має доступу (id = {Id}).", id);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            
            var resService=await _statementService.DeleteDecisionAsync(id);
            if(!resService.IsSuccess) {
                return new JsonResponse(resService);
            }
            return new JsonResponse();
        }

        /// <summary>
        /// Restores a decision under the same decision access check; again no action is logged.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<JsonResult> RestoreDecision(long id){
            var accessCheckResult = await CheckIfUserHasAccessToDecisionAccess(id);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається доступ до рішення, до якого не має доступу (id = {Id}).", id);
                
                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            

            var resService=await _statementService.RestoreDecisionAsync(id);
            if(!resService.IsSuccess) {
                return new JsonResponse(resService);
            }
            return new JsonResponse();
        }

        /// <summary>
        /// Exports the statement as its XML file or, when it has attachments, as a zip of the
        /// statement XML plus one XML per attachment. Access and licence are checked first, and an
        /// Exported action is logged in either case.
        /// </summary>
        [HttpPost]
        [ValidateAntiForgeryToken]
        public async Task<IActionResult> Export(long statementId){
            var accessCheckResult = await CheckIfUserHasAccess(statementId);
            if(!accessCheckResult.IsSuccess) {
                return new JsonResponse(accessCheckResult);
            }
            if(!accessCheckResult.Value) {
                _logger.LogWarning("Користувач намагається підписати документ, до якого не має доступу (id = {Id}).", statementId);

                return new JsonResponse(-2, "Доступ до документу заборонено!");
            }
            
            // The statement data is needed both for the licence check and for building the XML.
            var resService=await _statementService.GetStatementDataAsync(statementId);
            if(!resService.IsSuccess) {
                return new JsonResponse(resService);
            }
            var statementModel = resService.Value;

            // Without a licence the user gets -1 with withLicenceOnlyMessage, and nothing is
            // exported or logged.
            var hasLicence = await CheckIfUserHasLicence(statementId, statementModel);
            if (!hasLicence)
            {
                return new JsonResponse(-1, withLicenceOnlyMessage);
            }
            
            
            var resAttachmentsService= await _statementService.GetAttachmentsAsync(statementModel.Id, true);
            if(!resAttachmentsService.IsSuccess) {
                return new JsonResponse(resAttachmentsService);
            }
            // Attachments are stored on the model before conversion, and the same model is passed
            // to the statement conversion and to each attachment conversion.
            statementModel.Attachments=resAttachmentsService.Value;

            // The current context is read once and used for the log entry in either branch.
            var currContext = await this.Current();

            // Files are collected in order: the statement first, then each attachment in the order
            // the service returned them.
            List<DocFileResult> files = new List<DocFileResult>();
            
            // The statement is converted to its XML model and serialized to bytes; these same
            // bytes are returned directly when there are no attachments.
            var statementXmlModel=_statementService.ProcessConvertStatementDataModelToXml(statementModel);
            byte[] statementXmlArray = _statementService.SerializeStatement(statementXmlModel);
            files.Add(new DocFileResult
            {
                FileName = statementModel.FileName,
                FileData = statementXmlArray
            });

            // A null or empty attachment list takes the single-file branch.
            if (statementModel.Attachments != null && statementModel.Attachments.Count>0)
            {
                foreach(var attach in statementModel.Attachments) {
                    var attachmentXmlModel = _statementService.ProcessConvertAttachmentDataModelToXml(attach, statementModel);
                    byte[] attachmentXmlArray = _statementService.SerializeAttachment(attachmentXmlModel);

                    files.Add(new DocFileResult
                    {
                        FileName = attach.FileName,
                        FileData = attachmentXmlArray
                    });
                }
                // All collected files, the statement included, are packed into one archive
                // returned as application/zip.
                byte[] zip = Utils.Packing(files);
            
                // The result of writing the Exported action is not checked, so a failed log entry
                // still lets the export reach the client.
                await _statementService.CreateDocumentActionAsync(new DocumentActionModel
                {
                    StatementId=statementId,
                    TimeStamp=DateTime.Now,
                    Action = DocumentActionTypes.Exported, 
                    UserId = currContext.UserCode,
                    UserName = currContext.UserName
                });
                // The zip name is the statement file name with ".XML" replaced. Replace is
                // case-sensitive, so "REPORT.XML" gives "REPORT.zip", while a name ending in
                // lower-case ".xml" passes through unchanged.
                return new JsonResponse((statementModel.FileName.Replace(".XML",".zip"), zip, "application/zip"));
            }
            else
            {
                
                await _statementService.CreateDocumentActionAsync(new DocumentActionModel
                {
                    StatementId=statementId,
                    TimeStamp=DateTime.Now,
                    Action = DocumentActionTypes.Exported, 
                    UserId = currContext.UserCode,
                    UserName = currContext.UserName
                });
            
                // Without attachments, the serialized statement bytes go out under the statement's
                // own file name as text/xml.
                return new JsonResponse((statementModel.FileName, statementXmlArray, "text/xml"));  
            }
        }
    }
}
