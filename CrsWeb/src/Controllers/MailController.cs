/*
 * Serves mail-exchange endpoints for the caller's organization: listing incoming files, starting
 * and running processing of an incoming message, rendering a protocol of processed receipts,
 * listing notifications and deleting receipts. Most actions resolve the caller's organization and
 * user through this.Current() and pass the data work to the injected gateway service.
 * MessagesProcessResult takes a JSON list of processing results and loads each receipt. It strips
 * the receipt's header block and, for non-notification types, checks and unwraps its signature
 * through the crypto service. It then parses the windows-1251 XML body into HTML view fields for a
 * partial view.
 */
using CrsWeb.Models;
using CrsWeb.Models.Mail;
using CrsWeb.Services.CRS.SOAP;
using CrsWeb.Utility;
using CryptoServices;
using CSPLibNET;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace CrsWeb.Controllers
{
    /// <summary>
    /// Applies to every action below, so each one requires an authenticated user.
    /// </summary>
    [Authorize]
    public class MailController : Controller
    {
        private readonly IGovGateService _govGateService;
        private readonly ICrypto _crypto;
        private readonly ILogger<MailController> _logger;

        public MailController(IGovGateService govGateService, ICrypto crypto, ILogger<MailController> logger) 
        {
            _govGateService = govGateService;
            _crypto = crypto;
            _logger = logger;
        }

        [HttpPost]
        public async Task<IActionResult> GetList()
        {
            // Returns the organization's identifiers together with its file list so the client can
            // label the list.
            var ctx = await this.Current();
            return new JsonResult(new
            {
                Edrpou = ctx.Org.Edrpou,
                OrgName = ctx.Org.Name,
                Messages = await _govGateService.GetFilesListAsync(ctx.Org)
            });
        }

        [HttpPost]
        public async Task<IActionResult> BeginProcMessage(IncommingMailMessageModel message)
        {
            // Unlike the other actions, this one does not resolve the caller's context and
            // forwards the posted message unchanged.
            var result = await _govGateService.BeginProcMessageAsync(message);

            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<IActionResult> ProcMessage(IncommingMailMessageModel message)
        {
            var ctx = await this.Current();
            // The user name from the current context is passed along with the message.
            var result = await _govGateService.ProcMessageAsync(message, ctx.UserName);

            return new JsonResult(result);
        }

        [HttpPost]
        public async Task<IActionResult> MessagesProcessResult(string data)
        {
            // data is a JSON array of processing results; each element yields exactly one receipt
            // entry, in the same order.
            List<ProcMessageResult>? processedMessages = JsonConvert.DeserializeObject<List<ProcMessageResult>>(data);

            var ctx = await this.Current();
            var protocol = new ProtocolViewModel();
            protocol.OrgName = ctx.Org.Name;
            protocol.Receipts = new List<ReceiptViewModel>();

            foreach (var message in processedMessages)
            {
                var msg = new ReceiptViewModel();

                // A positive ReceiptId means a receipt was produced; otherwise the result's Text
                // is shown as the error, with the file name from its header.
                if (message.ReceiptId > 0)
                {
                    // Decision fields are used first. Only when there is no decision is the
                    // receipt checked against the organization's code before it is loaded.
                    if (message.DecisionId > 0)
                    {
                        msg.DecisionId = message.DecisionId;
                        msg.Title = message.DecisionTitle;
                        msg.Edrpou = message.DecisionNumPfu;
                        msg.Text1 = message.DecisionReason;
                    }
                    else if (!await _govGateService.IsOrgReceiptAsync(message.ReceiptId, ctx.Org.Code))
                    {
                        msg.ErrorText = "Доступ до документу заборонено!";
                    }
                    else
                    {
                        msg.Title = message.MailHeader.GetValue(MailHeader.HeaderKeys.SUBJECT);
                        msg.Edrpou = message.MailHeader.GetValue(MailHeader.HeaderKeys.RCV_EDRPOU);
                        msg.FileName = message.MailHeader.GetValue(MailHeader.HeaderKeys.FILENAME);

                        // The KVTNUM header value is converted to an integer and cast to
                        // ReceiptType, which picks signed or plain-text handling below.
                        var receiptType = (ReceiptType)Convert.ToInt32(message.MailHeader.GetValue(MailHeader.HeaderKeys.KVTNUM));

                        var receipt = await _govGateService.GetReceiptAsync(message.ReceiptId); // квитанция с заголовком
                        var bReceipt = receipt;
                        var headerReceipt = new MailHeader();
                        byte[] bNewReceipt;

                        // If the receipt starts with a mail header block, ParseBlock returns the
                        // bytes after it; otherwise the stored bytes are used as they are.
                        if (headerReceipt.ParseBlock(bReceipt, out bNewReceipt))
                        {
                            bReceipt = bNewReceipt;
                        }

                        

                        if (receiptType != ReceiptType.Notification)
                        {
                            CryptoServices.CryptoResult result;
                            UATSInfo? signerInfoTS;
                            byte[]? signerInfo;
                            byte[]? contentBytes;

                            // The result code is used only for logging; content and timestamp
                            // signer details come back through the out parameters.
                            result = _crypto.DfsCheckSign(bReceipt, out signerInfo,
                                out _, out signerInfoTS, out _, out contentBytes);

                            if (signerInfoTS != null)
                            {
                                // Each non-empty issuer field is added with a trailing space and
                                // the whole string is HTML-encoded. The raw <br> and the UTC
                                // timestamp converted to local time come after the encoding.
                                msg.Sign = WebUtility.HtmlEncode(
                                           (!string.IsNullOrEmpty(signerInfoTS.signerIssuer?.commonName) ? $"{signerInfoTS.signerIssuer.commonName} " : string.Empty) +
                                           (!string.IsNullOrEmpty(signerInfoTS.signerIssuer?.organizationName) ? $"{signerInfoTS.signerIssuer.organizationName} " : string.Empty) +
                                           (!string.IsNullOrEmpty(signerInfoTS.signerIssuer?.organizationalUnitName) ? $"{signerInfoTS.signerIssuer.organizationalUnitName} " : string.Empty) +
                                           (!string.IsNullOrEmpty(signerInfoTS.signerIssuer?.serialNumber) ? $"{signerInfoTS.signerIssuer.serialNumber}" : string.Empty)) +
                                           "<br>" +
                                           (signerInfoTS.genTimeLocal.HasValue ? $"Позначка часу: {signerInfoTS.genTimeUtc()?.ToLocalTime()}" : string.Empty);
                            }

                            // If no content could be unwrapped, the raw receipt bytes are parsed
                            // as XML instead and the failure is logged with the crypto result.
                            if (contentBytes == null)
                            {
                                contentBytes = bReceipt;
                                _logger.LogError("Помилка при знятті підпису з квитанції №{ReceiptId}. Результат зняття підпису: code={Code}, message={Message}", message.ReceiptId, result.Code, result.Message);
                            }

                            var receiptText = Encoding.GetEncoding(1251).GetString(contentBytes);
                            var xmlDoc = new XmlDocument();
                            xmlDoc.LoadXml(receiptText);

                            // Text1 is still null here, so += just assigns. Each XML value is
                            // HTML-encoded before <br> is added, so only the inserted tags stay as
                            // markup.
                            msg.Text1 += WebUtility.HtmlEncode(xmlDoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HRESULT").InnerText) + "<br>";

                            // Every T1RXXXXG1S node becomes one line of Errors.
                            var errors = xmlDoc.DocumentElement.SelectNodes("/DECLAR/DECLARBODY/T1RXXXXG1S");
                            foreach (XmlNode error in errors)
                            {
                                msg.Errors += WebUtility.HtmlEncode(error.InnerText) + "<br>";
                            }

                            msg.Text2 += WebUtility.HtmlEncode(xmlDoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HSENDER").InnerText) + "<br><br>";
                            msg.Text2 += WebUtility.HtmlEncode(xmlDoc.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/TEXT").InnerText);

                            // Line breaks are converted after encoding so the tags are not
                            // escaped. CRLF is replaced first so that "a\r\nb" becomes "a<br>b"
                            // rather than getting two tags.
                            msg.Text1 = msg.Text1.Replace("\r\n", "<br>").Replace("\n", "<br>");
                            msg.Text2 = msg.Text2.Replace("\r\n", "<br>").Replace("\n", "<br>");

                            // Errors stays null when the receipt has no error nodes, and this
                            // guard keeps Replace from being called on it.
                            if (!string.IsNullOrEmpty(msg.Errors))
                            {
                                msg.Errors = msg.Errors.Replace("\r\n", "<br>").Replace("\n", "<br>");
                            }
                        }
                        else
                        {
                            // Notification receipts skip signature checking and are shown as
                            // encoded text with line breaks converted.
                            var receiptText = Encoding.GetEncoding(1251).GetString(bReceipt);
                            msg.Text1 = WebUtility.HtmlEncode(receiptText).Replace("\r\n", "<br>").Replace("\n", "<br>");
                        }

                        // The source document is searched by file name: first as a report, then as
                        // a statement, then as a statement attachment. DocType is overwritten at
                        // each fallback step, so it names the last lookup that was tried.
                        msg.ReportId = await _govGateService.GetReportIdByXmlFileNameAsync(msg.FileName);

                        msg.DocType = "Звіт про підзвітні рахунки";

                        if (msg.ReportId == null)
                        {
                            msg.StatementId = await _govGateService.GetStatementIdByXmlFileNameAsync(msg.FileName);

                            msg.DocType = "Заява про взяття на облік/зняття з обліку підзвітної фінансової установи";

                            if (msg.StatementId == null)
                            {
                                var statement = await _govGateService.GetStatementAndAttachmentIdByXmlFileNameAsync(msg.FileName);
                                msg.AttachmentId = statement.AttachmentId;
                                msg.StatementId = statement.StatementId;

                                msg.DocType = "Заява про взяття на облік/зняття з обліку підзвітної фінансової установи (Пов'язані документи)";
                            }
                        }
                    }
                }
                else
                {
                    msg.ErrorText = message.Text;
                    msg.FileName = message.MailHeader.GetValue(MailHeader.HeaderKeys.FILENAME);
                }

                protocol.Receipts.Add(msg);
            }           

            // One partial view shows every entry, whether it is an error, a decision or a parsed
            // receipt.
            return PartialView(protocol);
        }

        [HttpPost]
        public async Task<IActionResult> Notifications()
        {
            var ctx = await this.Current();
            // Notifications are fetched for the organization from the current context only.
            var messages = await _govGateService.GetNotificationsAsync(ctx.Org);

            return PartialView(messages);
        }

        [HttpPost]
        public async Task<IActionResult> DeleteReceipt(string fileName, string reason)
        {
            var ctx = await this.Current();
            // The deletion is made under the organization's EDRPOU and the acting user's code.
            // Success returns an empty response; otherwise the service result is wrapped so the
            // client can show the failure.
            var result = await _govGateService.DeleteReceipt(ctx.Org.Edrpou, fileName, reason, ctx.UserCode);
            if (result.IsSuccess)
                return new Components.Utility.JsonResponse();
            else
                return new Components.Utility.JsonResponse(result);
        }

        /// <summary>
        /// This action has no HttpPost attribute, so it also answers GET and only returns the
        /// confirmation popup markup.
        /// </summary>
        public IActionResult DeleteReceiptPopUp()
        {
            return PartialView("_DeleteReceiptPopUp");
        }

    }
}
