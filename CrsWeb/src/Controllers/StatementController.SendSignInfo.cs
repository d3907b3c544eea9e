/*
 * Builds the sending and signing panels of a statement from its stored signed container. Both
 * methods check access and fetch a date and file name from _statementService. They then take the
 * signed bytes, unpack them with PackedXml.UnPackSignBuffIfNeeded and run _crypto.DfsCheckSign to
 * obtain the signer's certificate. GetCertificateInfo supplies the subject and issuer fields
 * shown. GetSendInfo also shows the signed content decoded as windows-1251, while GetSignInfo
 * keeps only the certificate.
 */
using System;
using System.Threading.Tasks;
using Components.Utility;
using CrsWeb.Models.Doc;
using CryptoPackedXml;
using CryptoServices;
using CSPLibNET;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;

namespace CrsWeb.Controllers
{
    public partial class StatementController : Controller
    {
        // ==================================
        // Send Info (Відправлення)
        // ==================================

        private async Task<IActionResult> GetSendInfo(long statementId)
        {
            // The public action calling this method has already checked access. This check runs
            // again and gives the same -2 answer, passing null as the third argument.
            var resultCheck = await CheckIfUserHasAccess(statementId);
            if (!resultCheck.IsSuccess)
            {
                return new JsonResponse(resultCheck);
            }
            if (!resultCheck.Value)
            {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);
                return new JsonResponse(-2, "Доступ до документу заборонено!", null);
            }
            (DateTime? date, string fileName) = await _statementService.GetStatementSendDateAndFileName(statementId);
            byte[] signedStatementBytes = await _statementService.GetSignedStatementAsync(statementId);
            // Unpacking comes first, so DfsCheckSign receives the sign buffer rather than the
            // packed form.
            var signBytes = PackedXml.UnPackSignBuffIfNeeded(signedStatementBytes);
            // DfsCheckSign hands back the certificate and the signed data through out parameters.
            // The timestamp and OCSP outputs are received but not used here.
            CryptoResult check = _crypto.DfsCheckSign(signBytes, out var cert, out UATSInfo tsInfo, out UATSInfo tsInfo2, out UAOCSPCertInfo ocspCertInfo, out byte[] dataBytes);

            CryptoGetCertInfoResult cryptoGetCertInfoResult = _crypto.GetCertificateInfo(cert, false);
            SendInfoViewModel sendInfoViewModel = new SendInfoViewModel();
            sendInfoViewModel.Date = date;
            // The signed data is decoded as windows-1251 text and becomes the body of the sending
            // panel.
            sendInfoViewModel.Text = System.Text.Encoding.GetEncoding("windows-1251").GetString(dataBytes);
            sendInfoViewModel.FileName = fileName;
            // Sign joins the subject's DRFO and common name with one space, for example "<DRFO>
            // <commonName>".
            sendInfoViewModel.Sign = $"{cryptoGetCertInfoResult.Info.subject.DRFO} {cryptoGetCertInfoResult.Info.subject.commonName}";
            return PartialView("ShowSendInfo", sendInfoViewModel);
        }

        // ==================================
        // Sign Info (Інформація про підписання)
        // ==================================

        private async Task<IActionResult> GetSignInfo(long statementId)
        {
            var resultCheck = await CheckIfUserHasAccess(statementId);
            if (!resultCheck.IsSuccess)
            {
                return new JsonResponse(resultCheck);
            }
            if (!resultCheck.Value)
            {
                _logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);
                return new JsonResponse(-2, "Доступ до документу заборонено!", null);
            }
            (DateTime? date, string fileName) = await _statementService.GetStatementSignDateAndFileName(statementId);
            byte[] signedStatementBytes = await _statementService.GetSignedStatementAsync(statementId);
            var signBytes = PackedXml.UnPackSignBuffIfNeeded(signedStatementBytes);
            // The discards keep only cert, since the signing panel does not show the signed
            // content.
            CryptoResult check = _crypto.DfsCheckSign(signBytes, out var cert, out UATSInfo _, out UATSInfo _, out UAOCSPCertInfo _, out byte[] _);

            CryptoGetCertInfoResult cryptoGetCertInfoResult = _crypto.GetCertificateInfo(cert, false);
            SignInfoViewModel sendInfoViewModel = new SignInfoViewModel();
            sendInfoViewModel.Date = date;
            sendInfoViewModel.Ipn = cryptoGetCertInfoResult.Info.subject.DRFO;
            sendInfoViewModel.Username = cryptoGetCertInfoResult.Info.subject.commonName;
            // CertInfo reads as "<issuer>, SN:<serialNumber>", using whatever string form issuer
            // produces when interpolated.
            sendInfoViewModel.CertInfo = $"{cryptoGetCertInfoResult.Info.issuer}, SN:{cryptoGetCertInfoResult.Info.serialNumber}";
            sendInfoViewModel.FileName = fileName;
            return PartialView("ShowSignInfo", sendInfoViewModel);
        }
    }
}
