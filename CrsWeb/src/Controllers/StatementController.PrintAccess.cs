/*
 * Handles the export, print and check actions for statements, decisions and attachments. Each
 * public action first runs an organisation access check, which refreshes the user context and
 * looks for the document's organisation code among the user's organisations. A failed lookup is
 * returned as the service result. A denial is logged and answered with code -2. Decision export
 * also runs a licence check, which needs cloud licences in cloud mode and Pro licences otherwise,
 * and then matches the decision's NumPfu against the main organisation. Printing fills an HTML
 * template, keyed by a document code, with the model's PrintFields and renders it through the
 * Print partial view.
 */
using Ardalis.Result;
using Components.Utility;
using ComponentsCommon;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Statement;
using CrsWeb.Models.PrintTmpl;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Services.CRS.SOAP;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Logging;
using System.Xml.Serialization;
using Dapper;
using Microsoft.AspNetCore.Antiforgery;
using Microsoft.Data.SqlClient;
using System.Text;
using static System.Text.Encoding;

namespace CrsWeb.Controllers;

public partial class StatementController : Controller
{
	/// <summary>
	/// Returns the decision as JSON with its file name, the unsigned content bytes and the text/xml
	/// type. The steps run in this order: access, decision data, licence, signed record, then
	/// unsigning.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> ExportDecision(long decisionId) {
		// Перевіряємо, чи має користувач доступ до рішення.
		var accessResult = await CheckIfUserHasAccessToDecisionAccess(decisionId);
		// A failed lookup passes the service's own error through instead of turning it into a
		// denial.
		if (!accessResult.IsSuccess) return new JsonResponse(accessResult);
		// A false value means the lookup worked but none of the user's organisations matched the
		// decision's main organisation code.
		if (!accessResult.Value) {
			_logger.LogWarning("Користувач намагається доступ до рішення, до якого не має доступу (id = {Id}).", decisionId);
			return new JsonResponse(-2, "Доступ до документу заборонено!");
		}

		// Отримуємо datamodel рішення прив.
		// Результат використовується для перевірки наявності ліцензії.
		var getDecisionDataResult = await _statementService.GetDecisionData(decisionId);
		if (!getDecisionDataResult.IsSuccess) return new JsonResponse(getDecisionDataResult);
		// This model is passed to the licence check so that check skips its own fetch of the same
		// decision data.
		DocDecisionDataModel decisionDataModel = getDecisionDataResult.Value;

		// Перевіряємо, чи має користувач відповідну ліцензію.
		var checkLicenceResult = await CheckIfUserHasLicenceForDecision(decisionId, decisionDataModel);
		// False covers both a main organisation missing from the context and missing licences.
		// Code -1 keeps this apart from the -2 access denial.
		if (!checkLicenceResult) return new JsonResponse(-1, withLicenceOnlyMessage);

		// Отримуємо запис з БД
		var getSignedDecisionResult = await _statementService.GetSignedDesicion(decisionId);
		if (!getSignedDecisionResult.IsSuccess) return new JsonResponse(getSignedDecisionResult);

		// UnsignAll takes the signed bytes and the file name and yields the plain document bytes
		// sent back as FileContent.
		byte[] unsignedDecision = _govGateService.UnsignAll(getSignedDecisionResult.Value, decisionDataModel.FileName);

		return new JsonResponse(new {
			FileName = decisionDataModel.FileName,
			FileContent = unsignedDecision,
			MimeType = "text/xml"
		});
	}

	/// <summary>
	/// Only the organisation match is checked here; unlike decision export, there is no licence
	/// check. On success the view gets a tuple of template code and filled HTML, but failures come
	/// back as JSON, so callers must handle both shapes.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> PrintStatement(long statementId) {
		// Перевіряємо, чи має користувач доступ до документу.
		var accessResult = await CheckIfUserHasAccess(statementId);
		if (!accessResult.IsSuccess) return new JsonResponse(accessResult);
		if (!accessResult.Value) {
			_logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);
			return new JsonResponse(-2, "Доступ до документу заборонено!");
		}

		// The statement is fetched again here because the access check keeps only its boolean
		// outcome.
		var statementDataResult = await _statementService.GetStatementDataAsync(statementId);
		if (!statementDataResult.IsSuccess) return new JsonResponse(statementDataResult);
		DocStatementModel statementData = statementDataResult.Value;


		string htmlContent = _printTmplMgr.FillDocForPrint("J1308701", statementData.PrintFields);

		return PartialView("Print", ("J1308701", htmlContent));
	}

	/// <summary>
	/// Prints a decision by unsigning the stored record, parsing the resulting XML into
	/// DecisionXmlModel and filling the decision template. This path has no licence check.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> PrintDecision(long decisionId) {
		// Перевіряємо, чи має користувач доступ до рішення.
		var accessResult = await CheckIfUserHasAccessToDecisionAccess(decisionId);
		if (!accessResult.IsSuccess) return new JsonResponse(accessResult);
		if (!accessResult.Value) {
			_logger.LogWarning("Користувач намагається доступ до рішення, до якого не має доступу (id = {Id}).", decisionId);
			return new JsonResponse(-2, "Доступ до документу заборонено!");
		}

		// Отримуємо datamodel рішення прив, для того щоб знати його назву.
		var getDecisionDataResult = await _statementService.GetDecisionData(decisionId);
		if (!getDecisionDataResult.IsSuccess) return new JsonResponse(getDecisionDataResult);
		DocDecisionDataModel decisionDataModel = getDecisionDataResult.Value;

		// Отримуємо запис з БД
		var getSignedDecisionResult = await _statementService.GetSignedDesicion(decisionId);
		if (!getSignedDecisionResult.IsSuccess) return new JsonResponse(getSignedDecisionResult);

		byte[] unsignedDecision = _govGateService.UnsignAll(getSignedDecisionResult.Value, decisionDataModel.FileName);
		// The null placeholder is always replaced inside the using block or an exception leaves
		// the method.
		DecisionXmlModel decisionXmlModel = null!;
		using (var ms0 = new MemoryStream(unsignedDecision))
		using (var sr0 = new StreamReader(ms0, GetEncoding(1251))) {
			XmlSerializer ser0 = new XmlSerializer(typeof(DecisionXmlModel));
			decisionXmlModel = (DecisionXmlModel)ser0.Deserialize(sr0)!;
		}

		// Fields for the template come from the parsed XML, not from the database model used for
		// the access check.
		string htmlContent = _printTmplMgr.FillDocForPrint("J1408701", decisionXmlModel!.PrintFields);

		return PartialView("Print", ("J1408701", htmlContent));
	}

	/// <summary>
	/// Access is decided from the attachment's own lookup, which returns a statement id and an
	/// organisation code, not from the parent statement's data.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<IActionResult> PrintAttachment(long attachmentId) {
		// Перевіряємо, чи має користувач доступ до документу.
		var accessResult = await CheckIfUserHasAccessToAttachment(attachmentId);
		if (!accessResult.IsSuccess) return new JsonResponse(accessResult);
		if (!accessResult.Value) {
			_logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", attachmentId);
			return new JsonResponse(-2, "Доступ до документу заборонено!");
		}

		var statementDataResult = await _statementService.GetAttachmentAsync(attachmentId);
		if (!statementDataResult.IsSuccess) return new JsonResponse(statementDataResult);
		DocAttachmentStmtModel statementData = statementDataResult.Value;


		string htmlContent = _printTmplMgr.FillDocForPrint("J1360102", statementData.PrintFields);

		return PartialView("Print", ("J1360102", htmlContent));
	}

	/// <summary>
	/// Answers true when the check protocol has no entry of type Error. Warnings and other types do
	/// not make it false. An empty list also gives true, since All over no items is true.
	/// </summary>
	[HttpPost]
	[ValidateAntiForgeryToken]
	public async Task<JsonResult> CheckIfTrue(long statementId) {
		// Перевіряємо, чи має користувач доступ до документу.
		var accessResult = await CheckIfUserHasAccess(statementId);
		if (!accessResult.IsSuccess) return new JsonResponse(accessResult);
		if (!accessResult.Value) {
			_logger.LogWarning("Користувач намагається отримати доступ до документу, до якого не має доступу (id = {Id}).", statementId);
			return new JsonResponse(-2, "Доступ до документу заборонено!");
		}

		var getErrorsResult = await _statementService.CheckAsync(statementId);
		if (!getErrorsResult.IsSuccess) return new JsonResponse(getErrorsResult);

		// Example: entries of types Warning and Error give false, and a single Warning gives true.
		return new JsonResponse(getErrorsResult.Value.All(e => e.Type != ProtocolErrorType.Error));
	}

	/// <summary>
	/// Only two receipt codes are handled. Any other charCode, or a null model from the service,
	/// yields null, so callers must treat null as "no receipt".
	/// </summary>
	private async Task<string?> GetStatementReceiptHtml(string charCode, long statementId) {
		string? docHtml = null;

		if (charCode == "J1499102") {
			var statementProtocolKvtModel1 = await _statementService.ViewStatementProtocolKvt1Async(statementId);
			if (statementProtocolKvtModel1 != null) docHtml = _printTmplMgr.FillDocForPrint("J1499102", statementProtocolKvtModel1.PrintFields);
		}
		else if (charCode == "J1499202") {
			var statementProtocolKvtModel2 = await _statementService.ViewStatementProtocolKvt2Async(statementId);
			if (statementProtocolKvtModel2 != null) docHtml = _printTmplMgr.FillDocForPrint("J1499202", statementProtocolKvtModel2.PrintFields);
		}

		return docHtml;
	}

	/// <summary>
	/// The first code reads the attachment-level protocol by attachmentId. The second reads the
	/// statement-level protocol by statementId, so attachmentId plays no part in that branch.
	/// </summary>
	private async Task<string?> GetAttachmentReceiptHtml(string charCode, long attachmentId, long statementId) {
		string? docHtml = null;

		if (charCode == "J1499102") {
			var statementProtocolKvtModel1 = await _statementService.ViewAttachmentProtocolKvt1Async(attachmentId);
			if (statementProtocolKvtModel1 != null) docHtml = _printTmplMgr.FillDocForPrint("J1499102", statementProtocolKvtModel1.PrintFields);
		}
		else if (charCode == "J1499202") {
			var statementProtocolKvtModel2 = await _statementService.ViewStatementProtocolKvt2Async(statementId);
			if (statementProtocolKvtModel2 != null) docHtml = _printTmplMgr.FillDocForPrint("J1499202", statementProtocolKvtModel2.PrintFields);
		}

		return docHtml;
	}

	/// <summary>
	/// Concatenates the header block and the payload into one array with the payload right after
	/// the header. Example: a 100-byte header and 500 bytes of data give a 600-byte array with the
	/// data starting at offset 100.
	/// </summary>
	private byte[] GenerateMsgBlock(MailHeader mailHdr, byte[] data) {
		var mailHdrBlock = mailHdr.GetBlock();

		byte[] msg = new byte[mailHdrBlock.Length + data.Length];
		mailHdrBlock.CopyTo(msg, 0);
		data.CopyTo(msg, mailHdrBlock.Length);
		return msg;
	}

	/// <summary>
	/// Current is read only after RefreshCurrent completes, so the organisation list matched below
	/// comes after the refresh.
	/// </summary>
	private async Task<Result<bool>> CheckIfUserHasAccess(long statementId) {
		// Завантажуємо контекст програми, щоб дізнатися, які організації має наш користувач.
		await this.RefreshCurrent();
		BratavexContext ctx = await this.Current();

		// Отримуємо відомості про звіт, щоб дізнатися, якій організації він належить.
		var getStatementResult = await _statementService.GetStatementDataAsync(statementId);
		// Map with a null mapper is used only on the failure path, where the mapper is not called,
		// to carry the failed status and errors into a Result<bool>.
		if (!getStatementResult.IsSuccess) return getStatementResult.Map((Func<DocStatementModel, bool>?)null);

		DocStatementModel statement = getStatementResult.Value;


		// This is a linear scan that stops at the first code match. An empty organisation list
		// gives a successful false, not an error.
		bool orgFromContext = false;
		foreach (BratavexContextOrg contextOrg in ctx.Orgs)
			if (statement.OrgMainCode == contextOrg.Code) {
				orgFromContext = true;
				break;
			}

		return Result<bool>.Success(orgFromContext);
	}

	private async Task<Result<bool>> CheckIfUserHasAccessToAttachment(long attachmentId) {
		// Завантажуємо контекст програми, щоб дізнатися, які організації має наш користувач.
		await this.RefreshCurrent();
		BratavexContext ctx = await this.Current();

		// Отримуємо відомості про додаток, щоб дізнатися, якій організації він належить.
		var infoResult = await _statementService.GetAttachmentsStatementInfo(attachmentId);

		// A statementId of zero in the lookup result means the attachment was not found. That
		// case is reported as an error, not as a denial, so no warning is logged.
		if (infoResult.statementId == 0) {
			return Result.Error("Не вдалося завантажити відомості про документ.");

		}
		// The match uses the orgCode from the attachment lookup, compared with each context
		// organisation's Code.
		bool orgFromContext = false;
		foreach (BratavexContextOrg contextOrg in ctx.Orgs) {
			if (infoResult.orgCode == contextOrg.Code) {
				orgFromContext = true;
				break;
			}
		}

		return Result<bool>.Success(orgFromContext);
	}

	private async Task<Result<bool>> CheckIfUserHasAccessToDecisionAccess(long decisionId) {
		// Завантажуємо контекст програми, щоб дізнатися, які організації має наш користувач.
		await this.RefreshCurrent();
		BratavexContext ctx = await this.Current();

		// Отримуємо відомості про документ, щоб дізнатися, якій організації він належить.
		var getDocDecisionDataModelResult = await _statementService.GetDecisionData(decisionId);
		// A failed decision lookup is returned as an error result, which callers pass straight to
		// the client.
		if (!getDocDecisionDataModelResult.IsSuccess) return getDocDecisionDataModelResult.Map((Func<DocDecisionDataModel, bool>?)null);

		var docDecisionDataModel = getDocDecisionDataModelResult.Value;


		bool orgFromContext = false;
		foreach (BratavexContextOrg contextOrg in ctx.Orgs)
			if (docDecisionDataModel.OrgMainCode == contextOrg.Code) {
				orgFromContext = true;
				break;
			}

		return Result<bool>.Success(orgFromContext);
	}

	/// <summary>
	/// Повертає перелік з роками, що необхідні для складання даних для щомісячного звіту
	/// </summary>
	private List<SelectListItem> GetYears() {
		// The years run from StartYear up to and including next year, with the current year
		// selected. With StartYear three below the current year Y, the list is Y-3 to Y+1, five
		// items. If StartYear is later than Y+1, the list is empty.
		var res = new List<SelectListItem>();
		for (int i = _appConfig.StartYear; i < DateTime.Now.Year + 2; i++) {
			res.Add(new SelectListItem { Text = i.ToString(), Value = i.ToString(), Selected = i == DateTime.Now.Year });
		}

		return res;
	}

	private List<SelectListItem> GetMonths() {
		// Month names come from the "MMMM" format under the current culture. Year 1 only carries
		// the month. The list always has 12 items, valued 1 to 12, with the current month
		// selected.
		var res = new List<SelectListItem>();
		for (byte i = 1; i <= 12; i++) {
			res.Add(new SelectListItem {
				Text = new DateTime(1, i, 1).ToString("MMMM"),
				Value = i.ToString(),
				Selected = i == DateTime.Now.Month,
			});
		}

		return res;
	}

	/// <summary>
	/// Перевіряє, чи є у користувача ліцензія на поточний документ
	/// </summary>
	/// <param name="docStatementModel">Модель, отримана в контролері</param>
	private async Task<bool> CheckIfUserHasLicence(long statementId, DocStatementModel? docStatementModel = null) {
		// Access starts false and only a licence branch can set it to true.
		bool access = false;
		var statement = docStatementModel;


		// Завантажуємо контекст програми, щоб дізнатися, які організації має наш користувач.
		await this.RefreshCurrent();
		BratavexContext ctx = await this.Current();

		// A model supplied by the caller is used as is, which saves a service call.
		if (statement == null) {
			// Отримуємо відомості про звіт, щоб дізнатися, якій організації він належить.
			var getStatementResult = await _statementService.GetStatementDataAsync(statementId);
			if (!getStatementResult.IsSuccess) return getStatementResult.Map((Func<DocStatementModel, bool>?)null);

			statement = getStatementResult.Value;
		}

		// If the statement's main organisation is not among the user's organisations, the result
		// is false without checking any licence.
		BratavexContextOrg? statementMainOrg = ctx.Orgs.Find(o => o.Code == statement!.OrgMainCode);
		if (statementMainOrg is null) return access;

		// In cloud mode the main organisation needs a CloudMainOrg or CloudAdditional licence.
		if (_appConfig.IsCloud) {
			if (statementMainOrg.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg || l.Module == PriceListModule.CloudAdditional)) {
				bool orgPfu = true;
				// Each of R021G3S and R051G1S, when non-empty, must equal either the main
				// organisation's Edrpou or, only under a CloudMainOrg licence, the Dept of an
				// OrgsPFU entry that holds a CloudSubOrg licence. An empty field counts as
				// satisfied. Example: R021G3S empty and R051G1S equal to Edrpou give true.
				if (!string.IsNullOrEmpty(statement!.R021G3S)) {
					orgPfu = false;
					var hasMainOrg = statementMainOrg.Edrpou.Equals(statement.R021G3S);
					var tox = statementMainOrg.OrgsPFU.Find(o => o.Dept.Equals(statement.R021G3S));
					if (hasMainOrg || (statementMainOrg.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg) && tox != null && tox.Licences.Any(l => l.Module == PriceListModule.CloudSubOrg)))
						orgPfu = true;
				}

				bool orgVznch = true;
				if (!string.IsNullOrEmpty(statement.R051G1S)) {
					orgVznch = false;
					var hasMainOrg = statementMainOrg.Edrpou.Equals(statement.R051G1S);
					var tox = statementMainOrg.OrgsPFU.Find(o => o.Dept.Equals(statement.R051G1S));
					if (hasMainOrg || (statementMainOrg.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg) && tox != null && tox.Licences.Any(l => l.Module == PriceListModule.CloudSubOrg)))
						orgVznch = true;
				}

				access = orgPfu && orgVznch;
			}
		}
		else {
			bool hasProLicence = false;

			// A Pro licence is enough by itself. ProAdditional counts only when
			// CheckActive400Presence is true, and that call is awaited only when no Pro licence is
			// found.
			if (statementMainOrg.Licences.Any(l => l.Module == PriceListModule.Pro)) hasProLicence = true;
			else if (statementMainOrg.Licences.Any(l => l.Module == PriceListModule.ProAdditional) && await _licenceManager.CheckActive400Presence()) hasProLicence = true;

			if (hasProLicence) {
				bool orgPfu = true;
				if (!string.IsNullOrEmpty(statement!.R021G3S)) {
					orgPfu = false;
					var hasMainOrg = statementMainOrg.Edrpou.Equals(statement.R021G3S);
					var tox = statementMainOrg.OrgsPFU.Find(o => o.Dept.Equals(statement.R021G3S));
					// Outside cloud mode, any OrgsPFU entry with a matching Dept is enough, with
					// no sub-organisation licence required.
					if (hasMainOrg || tox != null)
						orgPfu = true;
				}

				bool orgVznch = true;
				if (!string.IsNullOrEmpty(statement.R051G1S)) {
					orgVznch = false;
					var hasMainOrg = statementMainOrg.Edrpou.Equals(statement.R051G1S);
					var tox = statementMainOrg.OrgsPFU.Find(o => o.Dept.Equals(statement.R051G1S));
					if (hasMainOrg || tox != null)
						orgVznch = true;
				}

				access = orgPfu && orgVznch;
			}
		}

		return access;
	}

	/// <summary>
	/// Перевіряє, чи є у користувача ліцензія на поточний документ
	/// </summary>
	/// <param name="decisionData">Модель, отримана в контролері</param>
	private async Task<bool> CheckIfUserHasLicenceForDecision(long decisionId, DocDecisionDataModel? decisionData = null) {
		// Follows the same flow as the statement licence check, but only for NumPfu. That field
		// must always match, because there is no exemption for an empty field as the statement
		// check has.
		bool access = false;
		var decision = decisionData;


		// Завантажуємо контекст програми, щоб дізнатися, які організації має наш користувач.
		await this.RefreshCurrent();
		BratavexContext ctx = await this.Current();

		if (decision == null) {
			// Отримуємо відомості про рішення, щоб дізнатися, якій організації він належить.
			var getDecisionResult = await _statementService.GetDecisionData(decisionId);
			if (!getDecisionResult.IsSuccess) return getDecisionResult.Map((Func<DocDecisionDataModel, bool>?)null);

			decision = getDecisionResult.Value;
		}

		BratavexContextOrg? decisionMainOrg = ctx.Orgs.Find(o => o.Code == decision!.OrgMainCode);
		if (decisionMainOrg is null) return access;

		if (_appConfig.IsCloud) {
			if (decisionMainOrg.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg || l.Module == PriceListModule.CloudAdditional)) {
				bool orgPfu = false;
				// If NumPfu matches neither the Edrpou nor any Dept, orgPfu stays false and access
				// is denied.
				var hasMainOrg = decisionMainOrg.Edrpou.Equals(decision!.NumPfu);
				var tox = decisionMainOrg.OrgsPFU.Find(o => o.Dept.Equals(decision.NumPfu));
				if (hasMainOrg || (decisionMainOrg.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg) && tox != null && tox.Licences.Any(l => l.Module == PriceListModule.CloudSubOrg)))
					orgPfu = true;

				access = orgPfu;
			}
		}
		else {
			bool hasProLicence = false;

			// The Pro and ProAdditional rules are the same as in the statement check, including
			// the lazy call to CheckActive400Presence.
			if (decisionMainOrg.Licences.Any(l => l.Module == PriceListModule.Pro)) hasProLicence = true;
			else if (decisionMainOrg.Licences.Any(l => l.Module == PriceListModule.ProAdditional) && await _licenceManager.CheckActive400Presence()) hasProLicence = true;

			if (hasProLicence) {
				bool orgPfu = false;
				var hasMainOrg = decisionMainOrg.Edrpou.Equals(decision!.NumPfu);
				var tox = decisionMainOrg.OrgsPFU.Find(o => o.Dept.Equals(decision.NumPfu));
				// Outside cloud mode, an OrgsPFU entry whose Dept equals NumPfu grants access
				// whatever licences that entry holds.
				if (hasMainOrg || tox != null)
					orgPfu = true;

				access = orgPfu;
			}
		}

		return access;
	}
}
