/*
 * These actions drive a statement through signing, sending and its later records: they clear
 * signature marks, return signed data, send an encrypted statement or attachment to a tax gateway
 * over SOAP, finish the send by moving the statement to EnRoute and journaling it, list and
 * annotate the journal, copy a statement, and show a decision or a receipt. Each action but
 * CopyPopup starts with an access check. A failed check Result is passed back through
 * JsonResponse, and a denial returns code -2. Later Result failures pass through the same way, and
 * business errors use -1. Sending is split in two: Send transmits and sets the send date, and
 * FinishSend changes status and writes the journal.
 */
using Ardalis.Result;
using CrsWeb.Models.Statement;
using CrsWeb.Models.PrintTmpl;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.SOAP;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System.Xml.Serialization;
using WebOptimizer;
using Microsoft.Extensions.Logging;
using CrsWeb.Models;
using CrsWeb.Models.Org;
using CrsWeb.Models.Doc;
using Components.HtmlHelpers;
using Ardalis.Result.AspNetCore;
using Microsoft.AspNetCore.Routing;
using System.Text;
using Components.Utility;
using CrsWeb.Models.Docs;
using System.Linq;

namespace CrsWeb.Controllers {

	public partial class StatementController : Controller {
		/// <summary>
		/// Видалити відмітку про підпис
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> RemoveSigned(long statementId) {
			// The check yields a Result of bool, so two cases differ: a failed lookup is returned
			// as is, while a successful false means denied, which is logged and answered with -2.
			var hasAccess = await CheckIfUserHasAccess(statementId);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач намагається зберегти/змінити документ, до якого не має доступу (id = {Id}).", statementId);
				return new JsonResponse(-2, "Доступ до документу заборонено!");
			}
			// The user context is read up front so the closing journal entry can record who took
			// the signature off.
			var ctx = await this.Current();
			// Each step returns at its first failure, and steps already done are not undone; for
			// example, the signature mark can be gone while the status is still unchanged.
			var res = await _statementService.RemoveSignedAsync(statementId);
			if(!res.IsSuccess) return new JsonResponse(res);
			var resStatus = await _statementService.UpdateStatementStatusAsync(statementId, ReportStatus.New);
			if(!resStatus.IsSuccess) return new JsonResponse(resStatus);
			var resSign = await _statementService.SetStatementSignUserName(statementId, null);
			if(!resSign.IsSuccess) return new JsonResponse(resSign);
			// Every attachment is reset the same way as the statement (status New, no sign date,
			// no signer), so no attachment stays marked as signed after the statement is reset.
			var attachments = await _statementService.GetAttachmentsAsync(statementId, false);
			if(!attachments.IsSuccess) return new JsonResponse(attachments);
			foreach(var attachment in attachments.Value) {
				var resAttStatus = await _statementService.UpdateAttachmentStatusAsync(attachment.Id, ReportStatus.New);
				if(!resAttStatus.IsSuccess) return new JsonResponse(resAttStatus);
				var resAttSignDate = await _statementService.SetAttachmentSignDateAsync(attachment.Id, null);
				if(!resAttSignDate.IsSuccess) return new JsonResponse(resAttSignDate);
				var resAttSignName = await _statementService.SetAttachmentSignUserName(attachment.Id, null);
				if(!resAttSignName.IsSuccess) return new JsonResponse(resAttSignName);
			}
			var resSignDate = await _statementService.SetStatementSignDateAsync(statementId, null);
			if(!resSignDate.IsSuccess) return new JsonResponse(resSignDate);
			// The journal entry is written last, only after all resets succeeded.
			var result = await _statementService.CreateDocumentActionAsync(new DocumentActionModel {
				StatementId = statementId,
				TimeStamp = DateTime.Now,
				Action = DocumentActionTypes.TakeOutSign,
				UserId = ctx.UserCode,
				UserName = ctx.UserName
			});
			if(!result.IsSuccess) {
				return new JsonResponse(result);
			}
			return new JsonResponse();
		}


		/// <summary>
		/// Получить данные о документе, подписанном ЭЦП
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> GetSignedStatement(long statementId) {
			var hasAccess = await CheckIfUserHasAccess(statementId);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач намагається відкрити документ, до якого не має доступу (id = {Id}).", statementId);
				return new JsonResponse(-2, "Доступ до документу заборонено!");
			}
			// Success or failure, the Result goes to the client unchanged.
			var result = await _statementService.GetSignedStatementDataAsync(statementId);

			return new JsonResponse(result);
		}

		/// <summary>
		/// Sends the client-encrypted payload in data.Data to the gateway chosen by data.GateId.
		/// The target is either the statement itself (AttachmentId 0) or one of its attachments.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> Send(EncryptedStatementModel data) {
			var ctx = await this.Current();
			// The statement is loaded before the access check because the licence check and the
			// mail header both need it.
			var statementResponse = await _statementService.GetStatementDataAsync(data.StatementId);
			if(!statementResponse.IsSuccess) return new JsonResponse(statementResponse);
			var statement = statementResponse.Value;
			var hasAccess = await CheckIfUserHasAccess(data.StatementId);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач не має доступу до документу {statementId}", data.StatementId);
				return new JsonResponse(-2, "Доступ до документу заборонено!");
			}
			// A missing licence is a business refusal (-1), not an access denial (-2).
			bool hasLicence = await CheckIfUserHasLicence(data.StatementId, statement);
			if(!hasLicence) return new JsonResponse(-1, withLicenceOnlyMessage);
			var curOrg = await _orgStore.GetOrgAsync(statement.OrgMainCode);
			// The sender email goes both into the header and into the SOAP call, so an empty value
			// stops the send here.
			var senderEmail = await _govGateService.GetSenderEmail();
			if(string.IsNullOrEmpty(senderEmail)) {
				return new JsonResponse(-1, "Email відправника пустий");
			}
			var fileName = statement.FileName;
			// A non-zero AttachmentId must be among this statement's attachments, or the request
			// is treated as denied. This stops sending an attachment of another statement under
			// this statement's access check. Its file name then replaces the statement's.
			if(data.AttachmentId != 0) {
				var statementAttachments = await _statementService.GetAttachmentsAsync(data.StatementId, false);
				if(!statementAttachments.IsSuccess) return new JsonResponse(statementAttachments);
				if(!statementAttachments.Value.Any(a => a.Id == data.AttachmentId)) {
					_logger.LogWarning("Користувач не має доступу до документу {attachmentId}", data.AttachmentId);
					return new JsonResponse(-2, "Доступ до документу заборонено!");
				}
				var attachmentResp = await _statementService.GetAttachmentAsync(data.AttachmentId);
				if(!attachmentResp.IsSuccess) return new JsonResponse(attachmentResp);
				fileName = attachmentResp.Value.FileName;
			}
			// The gate id is stored on the statement before transmission, so it stays recorded
			// even if the send fails.
			var gateUrl = await _govGateService.GetGateUrlAsync(data.GateId);
			var resGate = await _statementService.SetGateIdAsync(data.GateId, statement.Id);
			if(!resGate.IsSuccess) return new JsonResponse(resGate);
			var gateInfo = await _govGateService.GetGateInfoAsync(data.GateId);
			// The sender EDRPOU fills both EDRPOU keys, and the receiver's EDRPOU key takes the
			// gate certificate serial. SND_DATE is 14 digits: year, month, day, hour, minute,
			// second.
			MailHeader mailHeader = new MailHeader {
				{MailHeader.HeaderKeys.FILENAME, fileName},
				{MailHeader.HeaderKeys.EDRPOU, statement.EdrpouSender},
				{MailHeader.HeaderKeys.SND_EDRPOU, statement.EdrpouSender},
				{MailHeader.HeaderKeys.SND_NAME, curOrg.Name},
				{MailHeader.HeaderKeys.SND_EMAIL, senderEmail},
				{MailHeader.HeaderKeys.RCV_EDRPOU, gateInfo.CertSerial},
				{MailHeader.HeaderKeys.RCV_EMAIL, gateInfo.Email},
				{MailHeader.HeaderKeys.SND_DATE, DateTime.Now.ToString("yyyyMMddHHmmss")},
			};
			// Header and encrypted payload become one block, which is what the SOAP Send call
			// carries.
			var msgBlock = GenerateMsgBlock(mailHeader, data.Data);
			// A new SOAP 1.2 client is built for each request, aimed at the URL of the chosen
			// gate.
			var client = new GateSoapClient(GateSoapClient.EndpointConfiguration.GateSoap12, gateUrl);
			try {
				var result = await client.SendAsync(fileName, senderEmail, msgBlock);
				// SendResult 0 means accepted. Any other code is turned into text by SoapResult
				// and returned with -1.
				var sendResult = SoapResult.GetResultMessage(result.Body.SendResult);
				_logger.LogInformation("Статус відправки документу {fileName} = {sendResult}", fileName, sendResult);
				if(result.Body.SendResult == 0) {
					if(data.AttachmentId > 0) {
						// The attachment is read again only to confirm it still loads; its value
						// is not used.
						var attachmentNotused = await _statementService.GetAttachmentAsync(data.AttachmentId);
						if(!attachmentNotused.IsSuccess) return new JsonResponse(attachmentNotused);
					}
					// The send date is set with the attachment id, which is 0 when the statement
					// itself was sent.
					var resSend = await _statementService.SetSendDateAsync(data.StatementId, data.AttachmentId);
					if(!resSend.IsSuccess) return new JsonResponse(resSend);
					if(data.AttachmentId > 0) {
						// Only an attachment moves to EnRoute here; the statement's own status
						// changes in FinishSend.
						var resBool = await _statementService.UpdateAttachmentStatusAsync(data.AttachmentId, ReportStatus.EnRoute);
						if(!resBool.IsSuccess) return new JsonResponse(resBool);
					}
					return new JsonResponse();
				}
				return new JsonResponse(-1, sendResult);
			} catch {
				_logger.LogError("Відправка заяви або документів довільного формату. Шлюз {gateUrl} недоступний", gateUrl);
				return new JsonResponse(-1, "Шлюз ДПС недоступний<br>Спробуйте повторити спробу відправки через 15 хвилин");
			}
		}

		/// <summary>
		/// Окремий шаг отправки документа.
		/// </summary>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> FinishSend(long statementId) {
			var hasAccess = await CheckIfUserHasAccess(statementId);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач намагається змінити документ, до якого не має доступу (id = {Id}).", statementId);
				return new JsonResponse(-2, "Доступ до документу заборонено!");
			}
			// The licence is checked with a null statement here, unlike in Send, which passes the
			// loaded one.
			bool hasLicence = await CheckIfUserHasLicence(statementId, null);
			if(!hasLicence) return new JsonResponse(-1, withLicenceOnlyMessage);
			// The statement is read before its status becomes EnRoute, so statement.Status below
			// still holds the previous status.
			var statementResponse = await _statementService.GetStatementDataAsync(statementId);
			if(!statementResponse.IsSuccess) return new JsonResponse(statementResponse);
			var statement = statementResponse.Value;
			var resStatus = await _statementService.UpdateStatementStatusAsync(statementId, ReportStatus.EnRoute);
			if(!resStatus.IsSuccess) return new JsonResponse(resStatus);
			var ctx = await this.Current();
			// A previous status of 6 or more is journaled as SendAgain; anything lower is
			// journaled as Send. The journal write's result is not inspected, and the reply is
			// success either way.
			if((int)statement.Status >= 6) {
				await _statementService.CreateDocumentActionAsync(new DocumentActionModel {
					StatementId = statement.Id,
					TimeStamp = DateTime.Now,
					Action = DocumentActionTypes.SendAgain,
					UserId = ctx.UserCode,
					UserName = ctx.UserName
				});
			} else {
				await _statementService.CreateDocumentActionAsync(new DocumentActionModel {
					StatementId = statement.Id,
					TimeStamp = DateTime.Now,
					Action = DocumentActionTypes.Send,
					UserId = ctx.UserCode,
					UserName = ctx.UserName
				});
			}
			return new JsonResponse(0, "Успішно відправлено");
		}

		/// <summary>
		/// Action для DataTables - Журнал Операцій
		/// </summary>
		/// <param name="state">Данные запроса DataTables</param>
		/// <param name="statementId">StatementId</param>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> DocumentActionsStatement(DataTablesRequest state, long statementId) {
			var hasAccess = await CheckIfUserHasAccess(statementId);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач не має доступу до журналу операцій заяви {statementId}", statementId);
				return new JsonResponse(-2, "Доступ до журналу операцій заборонено!");
			}
			// The whole journal is loaded, and its count is handed to the DataTables response as
			// the total.
			var result = await _statementService.GetStatementDocumentActions(statementId);
			if(!result.IsSuccess) return new JsonResponse(result);
			return new JsonResponse(state.response(result.Value, result.Value.Count));
		}
		/// <summary>
		/// Обновить примечание о движении документа
		/// </summary>
		/// <param name="note">Примечание</param>
		/// <param name="statementId">StatementId</param>
		[HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> UpdateNote(string note, long statementId) {
			var hasAccess = await CheckIfUserHasAccess(statementId);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач намагається змінити документ, до якого не має доступу (id = {Id}).", statementId);
				return new JsonResponse(-2, "Доступ до документу заборонено!");
			}
			// The note is passed on as given; this action does not check for null or empty.
			var result = await _statementService.UpdateNote(note, statementId);
			if(!result.IsSuccess) {
				return new JsonResponse(result);
			}
			return new JsonResponse();
		}

		#region CopyPopup
		[HttpPost]
		[ValidateAntiForgeryToken]
		public IActionResult CopyPopup() {
			// Fills the year and month lists for the copy dialog. It touches no document, so there
			// is no access check.
			ViewBag.Years = GetYears();
			ViewBag.Months = GetMonths();
			return PartialView("_CopyPopup");
		}
		[HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> CopyStatement(long id, int month, int year) {
			var hasAccess = await CheckIfUserHasAccess(id);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач намагається скопіювати документ, до якого не має доступу (id = {Id}).", id);
				return new JsonResponse(-2, "Доступ до документу заборонено!");
			}
			var ctx = await this.Current();
			var userName = ctx.UserName;
			// The signer's DRFO goes to the copy only in cloud mode; otherwise null is passed.
			string userDrfo = null;
			if(_appConfig.IsCloud) {
				userDrfo = ctx.UserKeyDrfo;
			}
			// The copy returns the new statement's id. The Created journal entry is written
			// against that new id, and the id is sent back to the client.
			var result = await _statementService.CopyStatementAsync(id, userName, userDrfo, month, year);
			if(!result.IsSuccess) return new JsonResponse(result);
			var resCreateAction = await _statementService.CreateDocumentActionAsync(new DocumentActionModel {
				StatementId = result.Value,
				TimeStamp = DateTime.Now,
				Action = DocumentActionTypes.Created,
				UserId = ctx.UserCode,
				UserName = ctx.UserName
			});
			if(!resCreateAction.IsSuccess) {
				return new JsonResponse(resCreateAction);
			}

			return new JsonResponse(result.Value);
		}
		#endregion

		#region Decision
		/// <summary>
		/// Unlike the other actions, this one has no POST or antiforgery attribute and uses a
		/// decision-specific access check.
		/// </summary>
		public async Task<IActionResult> Decision(long id) {
			var hasAccess = await CheckIfUserHasAccessToDecisionAccess(id);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач намагається доступ до рішення, до якого не має доступу (id = {Id}).", id);
				return new JsonResponse(-2, "Доступ до документу заборонено!");
			}
			var decisionResp = await _statementService.GetDecisionData(id);
			if(!decisionResp.IsSuccess) return new JsonResponse(decisionResp);
			var decisionDataModel = decisionResp.Value;
			var ctx = await this.Current();
			// When the decision's organisation is found, it becomes the user's current
			// organisation.
			var newOrg = await this.GetOrg(ctx, decisionDataModel.OrgMainCode, false);
			if(newOrg != null) {
				await this.SetOrg(ctx, newOrg, true);
			}
			var signedBytesResp = await _statementService.GetSignedDesicion(id);
			if(!signedBytesResp.IsSuccess) return new JsonResponse(signedBytesResp);
			// The stored decision is signed. UnsignAll yields the inner bytes, which are read as
			// Windows-1251 text and deserialized into DecisionXmlModel.
			var unsigned = _govGateService.UnsignAll(signedBytesResp.Value, decisionDataModel.FileName);
			DecisionXmlModel decisionXml = null;
			using(var ms = new MemoryStream(unsigned)) {
				using(StreamReader decodedReader = new StreamReader(ms, Encoding.GetEncoding(1251))) {
					XmlSerializer ser = new XmlSerializer(typeof(DecisionXmlModel));
					decisionXml = (DecisionXmlModel)ser.Deserialize(decodedReader);
				}
			}

			// The decision's print fields fill the J1408701 print template, and the HTML is shown
			// in the view.
			decisionDataModel.HtmlDocument = _printTmplMgr.FillDocForPrint("J1408701", decisionXml.PrintFields);
			// The hint shown with the view depends only on whether the app runs in cloud mode.
			if(_appConfig.IsCloud) {
				ViewBag.SelectedHint = 204;
			} else {
				ViewBag.SelectedHint = 252;
			}
			return View(decisionDataModel);
		}
		#endregion

		#region View Statement Receipt
		[HttpPost]
		[ValidateAntiForgeryToken]
		public async Task<IActionResult> ViewStatementReceipt(string charCode, long statementId) {
			var hasAccess = await CheckIfUserHasAccess(statementId);
			if(!hasAccess.IsSuccess) return new JsonResponse(hasAccess);
			if(!hasAccess.Value) {
				_logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);
				return new JsonResponse(-2, "Доступ до документу заборонено!");
			}
			// The receipt HTML and its charCode are passed together as a named tuple, which is the
			// model of the ViewReceipt partial.
			var html = await GetStatementReceiptHtml(charCode, statementId);
			var receiptData = (charCode: charCode, htmlData: html);
			return PartialView("ViewReceipt", receiptData);
		}
		#endregion

	}
}
