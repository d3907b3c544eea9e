/*
 * Builds view models that describe the signed receipts and signed attachments of statements. Each
 * method loads signed bytes from _statementService and passes them to _crypto.DfsCheckSign, which
 * returns the signer certificate, the timestamps and the enclosed payload; it then reads the
 * subject from _crypto.GetCertificateInfo. The two receipt readers decode the payload as
 * Windows-1251 XML and copy fixed elements into a ReceiptInfoViewModel, HTML-encoding the free
 * text and turning line breaks into <br>. The two attachment methods check the user's access first
 * and return a JSON error instead of the partial view when the check fails or access is denied.
 */
using Ardalis.Result;
using Components.Utility;
using CryptoPackedXml;
using CryptoServices;
using CrsWeb.Models.Doc;
using CrsWeb.Services.CRS.SOAP;
using CSPLibNET;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using System.Xml;

namespace CrsWeb.Controllers
{
    /// <summary>
    /// Контролер для роботи з деклараціями (заявами)
    /// </summary>
    public partial class StatementController : Controller
    {
        /// <summary>
        /// Читання коротеньких квітаків.
        /// </summary>
        private async Task<ReceiptInfoViewModel> ReadReceipt(long attachmentId, ReceiptType receiptType)
        {
            // These are declared before the call because DfsCheckSign fills them as out
            // parameters.
            byte[] signerCertificate = null, receiptData = null;
            UATSInfo signTimeStamp = null, dataTimeStamp = null;
            UAOCSPCertInfo ocspInfo = null;

            var receipt = await _statementService.GetAttachmentReceiptAsync(attachmentId, receiptType);
            _crypto.DfsCheckSign(receipt, out signerCertificate, out signTimeStamp, out dataTimeStamp, out ocspInfo, out receiptData);
            var certInfo = _crypto.GetCertificateInfo(signerCertificate, false);
            // The payload bytes are read as Windows-1251 text, which is the encoding the XML below
            // is parsed from.
            var receiptXml = Encoding.GetEncoding("windows-1251").GetString(receiptData);

            // The receive date, file name and receiver come from stored data, not from the receipt
            // XML.
            var (receiveDate, fileName, receiver) = await _statementService.GetAttachmentReceiptDateFileNameEdrpou(attachmentId, receiptType);

            var model = new ReceiptInfoViewModel
            {
                Type = receiptType,
                ReceiveDate = receiveDate,
                Receiver = receiver,
                FileName = fileName
            };

            var xml = new XmlDocument();
            // LoadXml throws on malformed text. If an element is missing, SelectSingleNode returns
            // null and the InnerText read below throws. Nothing here catches these exceptions.
            xml.LoadXml(receiptXml);
            model.Enterprise = xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARHEAD/TIN").InnerText;
            model.ReceiptFileName = xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HFILENAME").InnerText;
            // HDATE is expected as eight digits. Inserting a dot at 2 and then at 5 turns
            // "12345678" into "12.34.5678", and the HTIME text follows after " в ".
            model.DeliveryDate = xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HDATE").InnerText.Insert(2, ".").Insert(5, ".")
                + " в " + xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HTIME").InnerText;
            // The text is encoded before the newlines are replaced, so the inserted <br> tags stay
            // markup while the receipt text shows literally. \r\n is replaced first so no stray \r
            // is left behind.
            model.Text1 = WebUtility.HtmlEncode(xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HRESULT").InnerText).Replace("\r\n", "<br>").Replace("\n", "<br>");

            // Each matching element adds one encoded line ending in <br>. String concatenation
            // treats a null Errors as empty, so the first line needs no special case.
            foreach (XmlNode errorNode in xml.DocumentElement.SelectNodes("/DECLAR/DECLARBODY/T1RXXXXG1S"))
            {
                model.Errors = model.Errors + WebUtility.HtmlEncode(errorNode.InnerText) + "<br>";
            }

            model.Text2 = WebUtility.HtmlEncode(xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HSENDER").InnerText) + "<br><br>";
            model.Text2 += WebUtility.HtmlEncode(xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/TEXT").InnerText).Replace("\r\n", "<br>").Replace("\n", "<br>");

            var subject = certInfo.Info.subject;
            // Each non-empty subject part is encoded and followed by a space, and empty parts are
            // skipped. Then comes a <br> and, when the data timestamp has a time, that time
            // converted from UTC to the server's local zone and formatted as dd.MM.yyyy HH:mm.
            model.Sign = (!string.IsNullOrEmpty(subject.title) ? WebUtility.HtmlEncode(subject.title) + " " : string.Empty)
                + (!string.IsNullOrEmpty(subject.EDRPOU) ? WebUtility.HtmlEncode(subject.EDRPOU) + " " : string.Empty)
                + (!string.IsNullOrEmpty(subject.commonName) ? WebUtility.HtmlEncode(subject.commonName) + " " : string.Empty)
                + "<br>"
                + (dataTimeStamp.genTimeLocal.HasValue
                    ? "Позначка часу: " + dataTimeStamp.genTimeUtc()?.ToLocalTime().ToString("dd.MM.yyyy HH:mm")
                    : string.Empty);

            return model;
        }

        /// <summary>
        /// Читання коротеньких квітаків.
        /// </summary>
        private async Task<ReceiptInfoViewModel> ReadStatementReceipt(long statementId, ReceiptType receiptType)
        {
            // These are declared up front because DfsCheckSign fills them as out parameters.
            byte[] signerCertificate = null, receiptData = null;
            UATSInfo signTimeStamp = null, dataTimeStamp = null;
            UAOCSPCertInfo ocspInfo = null;

            // Follows the same steps as ReadReceipt, but the receipt and its date, file name and
            // receiver are looked up by statement id instead of attachment id.
            var receipt = await _statementService.GetStatementReceiptAsync(statementId, receiptType);
            _crypto.DfsCheckSign(receipt, out signerCertificate, out signTimeStamp, out dataTimeStamp, out ocspInfo, out receiptData);
            var certInfo = _crypto.GetCertificateInfo(signerCertificate, false);
            var receiptXml = Encoding.GetEncoding("windows-1251").GetString(receiptData);

            var (receiveDate, fileName, receiver) = await _statementService.GetStatementReceiptDateFileNameEdrpou(statementId, receiptType);

            var model = new ReceiptInfoViewModel
            {
                Type = receiptType,
                ReceiveDate = receiveDate,
                Receiver = receiver,
                FileName = fileName
            };

            var xml = new XmlDocument();
            xml.LoadXml(receiptXml);
            model.Enterprise = xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARHEAD/TIN").InnerText;
            model.ReceiptFileName = xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HFILENAME").InnerText;
            model.DeliveryDate = xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HDATE").InnerText.Insert(2, ".").Insert(5, ".")
                + " в " + xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HTIME").InnerText;
            model.Text1 = WebUtility.HtmlEncode(xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HRESULT").InnerText).Replace("\r\n", "<br>").Replace("\n", "<br>");

            foreach (XmlNode errorNode in xml.DocumentElement.SelectNodes("/DECLAR/DECLARBODY/T1RXXXXG1S"))
            {
                model.Errors = model.Errors + WebUtility.HtmlEncode(errorNode.InnerText) + "<br>";
            }

            model.Text2 = WebUtility.HtmlEncode(xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/HSENDER").InnerText) + "<br><br>";
            model.Text2 += WebUtility.HtmlEncode(xml.DocumentElement.SelectSingleNode("/DECLAR/DECLARBODY/TEXT").InnerText).Replace("\r\n", "<br>").Replace("\n", "<br>");

            var subject = certInfo.Info.subject;
            model.Sign = (!string.IsNullOrEmpty(subject.title) ? WebUtility.HtmlEncode(subject.title) + " " : string.Empty)
                + (!string.IsNullOrEmpty(subject.EDRPOU) ? WebUtility.HtmlEncode(subject.EDRPOU) + " " : string.Empty)
                + (!string.IsNullOrEmpty(subject.commonName) ? WebUtility.HtmlEncode(subject.commonName) + " " : string.Empty)
                + "<br>"
                + (dataTimeStamp.genTimeLocal.HasValue
                    ? "Позначка часу: " + dataTimeStamp.genTimeUtc()?.ToLocalTime().ToString("dd.MM.yyyy HH:mm")
                    : string.Empty);

            return model;
        }

        /// <summary>
        /// Повертає дату та назву файлу в архіві
        /// </summary>
        private async Task<IActionResult> GetSendDateAndFileName(long attachmentId)
        {
            // Access is checked before anything is read. A failed check is returned as its Result
            // in JSON, and a denial is logged and answered with code -2.
            var accessResult = await CheckIfUserHasAccessToAttachment(attachmentId);
            if (!accessResult.IsSuccess)
            {
                return new JsonResponse(accessResult);
            }

            if (!accessResult.Value)
            {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);
                return new JsonResponse(-2, "Доступ до документу заборонено!", null);
            }

            var (sendDate, fileName) = await _statementService.GetAttachmentSendDateAndFileName(attachmentId);

            var signedAttachment = await _statementService.GetSignedAttachmentAsync(attachmentId);
            // The stored bytes pass through PackedXml.UnPackSignBuffIfNeeded before the signature
            // call, unlike the receipts above, which go to DfsCheckSign directly.
            var signedData = PackedXml.UnPackSignBuffIfNeeded(signedAttachment);

            byte[] signerCertificate = null, data = null;
            UATSInfo signTimeStamp = null, dataTimeStamp = null;
            UAOCSPCertInfo ocspInfo = null;
            _crypto.DfsCheckSign(signedData, out signerCertificate, out signTimeStamp, out dataTimeStamp, out ocspInfo, out data);
            var certInfo = _crypto.GetCertificateInfo(signerCertificate, false);

            // Text is the signed payload decoded as Windows-1251, and Sign joins the subject's
            // DRFO and common name with a space.
            var model = new SendInfoViewModel
            {
                Date = sendDate,
                Text = Encoding.GetEncoding("windows-1251").GetString(data),
                FileName = fileName,
                Sign = certInfo.Info.subject.DRFO + " " + certInfo.Info.subject.commonName
            };

            // On success the caller gets the HTML of the ShowSendInfo partial view, while access
            // errors come back as JSON.
            return PartialView("ShowSendInfo", model);
        }

        /// <summary>
        /// Повертає інформацію про підпис одного конкретного файлу в архіві
        /// </summary>
        private async Task<IActionResult> GetSignDateAndFileName(long attachmentId)
        {
            // Uses the same access check and signature reading as GetSendDateAndFileName, but
            // reports the signing date and the signer's certificate details.
            var accessResult = await CheckIfUserHasAccessToAttachment(attachmentId);
            if (!accessResult.IsSuccess)
            {
                return new JsonResponse(accessResult);
            }

            if (!accessResult.Value)
            {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (attachmentId = {attachmentId}).", attachmentId);
                return new JsonResponse(-2, "Доступ до документу заборонено!", null);
            }

            var (signDate, fileName) = await _statementService.GetAttachmentSignDateAndFileName(attachmentId);

            var signedAttachment = await _statementService.GetSignedAttachmentAsync(attachmentId);
            var signedData = PackedXml.UnPackSignBuffIfNeeded(signedAttachment);

            byte[] signerCertificate = null, data = null;
            UATSInfo signTimeStamp = null, dataTimeStamp = null;
            UAOCSPCertInfo ocspInfo = null;
            _crypto.DfsCheckSign(signedData, out signerCertificate, out signTimeStamp, out dataTimeStamp, out ocspInfo, out data);
            var certInfo = _crypto.GetCertificateInfo(signerCertificate, false);

            // Ipn and Username come from the certificate subject, and CertInfo joins the issuer
            // and the serial number, separated by ", SN:".
            var model = new SignInfoViewModel
            {
                Date = signDate,
                Ipn = certInfo.Info.subject.DRFO,
                Username = certInfo.Info.subject.commonName,
                CertInfo = certInfo.Info.issuer + ", SN:" + certInfo.Info.serialNumber,
                FileName = fileName
            };

            return PartialView("ShowSignInfo", model);
        }
    }
}
