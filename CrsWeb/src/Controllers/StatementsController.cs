/*
 * Serves the statements list page and its import dialogs. Index builds the year and month filter
 * from a cookie, and Data saves the posted filter back to that cookie before returning the
 * matching documents as JSON. The import actions turn uploaded files into statements, decisions
 * and attachments through the import service, then store them with the statement service. Each
 * stored item is followed by a document action record, and attachments also refresh the
 * statement's editor timestamp. A failed store call ends the request at once with that result,
 * while a file that cannot be parsed only adds its first error to the combined HTML message.
 */
using Components.HtmlHelpers;
using Components.Utility;
using CrsWeb.Models;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Statement;
using CrsWeb.Models.Statements;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using CrsWeb.Utility;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Ardalis.Result;

namespace CrsWeb.Controllers;

/// <summary>
/// Every action needs an authenticated user. Actions that touch an existing statement compare its
/// main org code with the orgs in the user's current context.
/// </summary>
[Authorize]
[IfNoAccessFilter]
public class StatementsController : Controller {
	private readonly AppConfig _appConfig;
	private readonly IStatementsService _statementsService;
	private readonly IImportService _importService;
	private readonly IStatementService _statementService;
	private readonly ILicenceManager _licenceManager;
	private readonly ILogger<StatementsController> _logger;
	private readonly ResourcesService _resources;
	private readonly IDocService _docService;
	private readonly IWebHostEnvironment _webHostEnvironment;
	/// <summary>
	/// Text shown when a feature needs a licence, read once in the constructor from the
	/// "withLicenceOnly" resource entry.
	/// </summary>
	private readonly string withLicenceOnlyMessage;

	public StatementsController(IOptions<AppConfig> appConfig, IStatementsService statementsService, IImportService importService, IStatementService statementService, ILicenceManager licenceManager, ILogger<StatementsController> logger, ResourcesService res, IDocService docService, IWebHostEnvironment webHostEnvironment) {
		_appConfig = appConfig.Value;
		_statementsService = statementsService;
		_importService = importService;
		_statementService = statementService;
		_licenceManager = licenceManager;
		_logger = logger;
		_resources = res;
		_docService = docService;
		_webHostEnvironment = webHostEnvironment;

		// The cast is not checked beyond the null-forgiving operator, so this field holds whatever
		// that resource entry holds.
		withLicenceOnlyMessage = (string)_resources.Messages["withLicenceOnly"]!;
	}

	/// <summary>
	/// Renders the list page and restores the filter saved by Data, or falls back to defaults when
	/// there is no usable saved filter.
	/// </summary>
	public IActionResult Index() {
		ViewBag.Years = GetYears();

		var months = GetMonths();
		// Value "0" is the "all months" choice; the year list gets no such entry.
		months.Insert(0, new SelectListItem {
			Value = "0",
			Text = "всі"
		});
		ViewBag.Months = months;

		var filter = Components.Utility.Extensions.GetCookie<DocsFilter>(this, "crsStatementsFilter");
		// A saved filter is only reused when both dates are set. From in March and To in March
		// gives year From.Year and month 3, while From in January and To in December gives month
		// 0. Only the month numbers are compared, so a range from March to March of the next year
		// also selects month 3.
		if (filter != null && filter.From.HasValue && filter.To.HasValue) {
			filter.YearSelected = filter.From.Value.Year.ToString();
			if (filter.From.Value.Month == filter.To.Value.Month) {
				filter.MonthSelected = (byte) filter.From.Value.Month;
			} else {
				filter.MonthSelected = 0;
			}
		} else {
			// A cookie filter without dates is kept but gets its year and month overwritten.
			filter ??= new DocsFilter();
			filter.YearSelected = (DateTime.Now.Year - 1).ToString(); //minus 1 year because most of statements are for the previous (not current) year
			filter.MonthSelected = 0; //all
		}

		// The hint number shown differs between the cloud and on-premise setups.
		if (_appConfig.IsCloud) {
			ViewBag.SelectedHint = 204;
		} else {
			ViewBag.SelectedHint = 252;
		}

		ViewBag.IsProduction = _webHostEnvironment.IsProduction();

		return View(filter);
	}

	[HttpPost, ValidateAntiForgeryToken]
	public async Task<IActionResult> Data(DocsFilter filter) {
		// The context is refreshed before it is read, so the org and user code used in the query
		// come from the refreshed context.
		await this.RefreshCurrent();
		var ctx = await this.Current();
		// The filter is saved before the query runs, with a one-day expiry and a path limited to
		// the Index URL. It therefore survives even when the query fails.
		Components.Utility.Extensions.SetCookie(this, "crsStatementsFilter", filter, DateTime.Now.AddDays(1), Url.Action("Index"));
		// The null-forgiving operator assumes the context has a current org.
		var response = await _statementsService.GetDocsAsync(filter, ctx.Org!.Code, ctx.UserCode);
		return new JsonResponse(response);
	}

	[HttpPost, ValidateAntiForgeryToken]
	public IActionResult Create() {
		ViewBag.Years = GetYears();
		ViewBag.Months = GetMonths();
		return PartialView("_Create");
	}

	[HttpPost, ValidateAntiForgeryToken]
	public IActionResult ImportStartPopup() {
		return PartialView("_ImportStartPopup");
	}

	[HttpPost, ValidateAntiForgeryToken]
	public IActionResult ImportFileForm() {
		return PartialView("_ImportFileForm");
	}

	[HttpPost, ValidateAntiForgeryToken]
	public async Task<IActionResult> ImportFiles(StatementImportModel model) {
		var ctx = await this.Current();

		string? editorIpn = null;
		// An editor tax number is passed on only in cloud mode; on premise it stays null.
		if (_appConfig.IsCloud)
			editorIpn = ctx.UserKeyDrfo;

		var responseMessage = new StringBuilder();
		List<int> processedFiles = [];

		for (int i = 0; i < Request.Form.Files.Count; i++) {
			if (model.IsStatement![i]) {
				// On success, Item1 is the parsed statement and Item2 lists the file names to
				// import as its attachments.
				var statementRes = await _importService.GetStatementFromFile(Request.Form.Files[i], ctx.UserName!, editorIpn, ctx);
				if (!statementRes.IsSuccess) {
					responseMessage.Append(statementRes.Errors.FirstOrDefault());
				} else {
					//Наш і допфайли
					var statement = statementRes.Value.Item1;

					// statement.Id is read after this insert for the action record, the link and
					// the attachment lookups.
					var insertResult = await _statementService.InsertStatementAsync(statement);
					if (!insertResult.IsSuccess) {
						// Returning here keeps whatever earlier files already stored, and the
						// messages built so far are not sent.
						return new JsonResponse(insertResult);
					} else {
						var docActionRes = await _statementService.CreateDocumentActionAsync(
							new DocumentActionModel {
								StatementId = statement.Id,
								TimeStamp = DateTime.Now,
								Action = DocumentActionTypes.Import,
								UserId = ctx.UserCode,
								UserName = ctx.UserName,
							});
						if (!docActionRes.IsSuccess) {
							return new JsonResponse(docActionRes);
						}
					}

					responseMessage.Append(statementRes.SuccessMessage);
					responseMessage.Append($"<a class=\"btn btn-outline-primary mb-4\" href=\"/statement/statement/{statement.Id}\">Відкрити документ</a>");

					var filesRedacted = statementRes.Value.Item2;
					if (filesRedacted != null) {
						// Each listed name is compared exactly with every uploaded file name, and
						// only the first match is used. A name with no matching upload is passed
						// over silently.
						foreach (var fileName in filesRedacted) { //File name passed by model must be equal to the one that is stored in attachment
							for (int f = 0; f < Request.Form.Files.Count; f++) {
								if (fileName == Request.Form.Files[f].FileName) {
									var attachmentRes = await _importService.GetAttachmentFromFile(Request.Form.Files[f], statement, ctx.UserName!, editorIpn, ctx);
									if (!attachmentRes.IsSuccess) {
										responseMessage.Append(attachmentRes.Errors.FirstOrDefault());
										// A parse error stops the search for this name only; the
										// remaining names are still tried.
										break;
									} else {
										var attachment = attachmentRes.Value;

										var insertAttachResult = await _statementService.InsertAttachmentAsync(attachment);
										if (!insertAttachResult.IsSuccess) {
											return new JsonResponse(insertAttachResult);
										} else {
											var docActionRes = await _statementService.CreateDocumentActionAsync(
												new DocumentActionModel {
													StatementId = statement.Id,
													TimeStamp = DateTime.Now,
													Action = DocumentActionTypes.Redacted,
													UserId = ctx.UserCode,
													UserName = ctx.UserName
												});
											if (!docActionRes.IsSuccess) {
												return new JsonResponse(docActionRes);
											}

											// Every stored attachment updates the statement's
											// editor timestamp, so a statement with three
											// attachments is updated three times.
											var stmtTimestampRes = await _statementService.UpdateStatementEditorTimestamp((long) statement.Id!, ctx.UserName!, editorIpn);
											if (!stmtTimestampRes.IsSuccess) {
												return new JsonResponse(stmtTimestampRes);
											}

											responseMessage.Append(attachmentRes.SuccessMessage);
											responseMessage.Append($"<a class=\"btn btn-outline-primary mb-4\" href=\"/statement/statement/{statement.Id}\" data-attachment-id=\"{attachment.Id}\">Відкрити документ</a>");

											// The matched upload is marked processed here. If the
											// outer loop later reaches that index, the upload is
											// still handled by its own flags, and its index can
											// appear twice.
											processedFiles.Add(f);

											break;
										}
									}
								}
							}
						}
					}
				}
				// Recorded whether or not parsing succeeded, so a failed file also counts as
				// processed.
				processedFiles.Add(i);
			} else if (model.IsDecision![i]) {
				// Decisions take only the file and the user name; no editor tax number or context
				// is passed.
				var decisionRes = await _importService.GetDecisionFromFile(Request.Form.Files[i], ctx.UserName!);
				if (!decisionRes.IsSuccess) {
					responseMessage.Append(decisionRes.Errors.FirstOrDefault());
				} else {
					var decision = decisionRes.Value.Item1;
					var insertResultDecision = await _statementService.InsertDecisionAsync(decision);
					if (!insertResultDecision.IsSuccess) {
						return new JsonResponse(insertResultDecision);
					}
					// Links the stored decision to the receipts that came with the parse result.
					// This uses DecisionId, which is read after the insert.
					var insertDecisionToReceipts = await _statementService.InsertDecisionToReceipts(decision.DecisionId, decisionRes.Value.Item2);
					if (!insertDecisionToReceipts.IsSuccess) {
						return new JsonResponse(insertDecisionToReceipts);
					}

					responseMessage.Append(decisionRes.SuccessMessage);
					responseMessage.Append($"<a class=\"btn btn-outline-primary mb-4\" href=\"/statement/decision/{decision.DecisionId}\">Відкрити документ</a>");
				}
				processedFiles.Add(i);
			}
		}
		// Code 0 goes out even if some files failed to parse; their errors are part of the message
		// text.
		return new JsonResponse(0, responseMessage.ToString(), processedFiles);
	}

	[HttpPost, ValidateAntiForgeryToken]
	public IActionResult ImportAttachmentPopup() {
		ViewBag.Years = GetYears();
		var months = GetMonths();
		months.Insert(0, new SelectListItem {
			Value = "0", //заглушка
			Text = "Всі"
		});
		ViewBag.Months = months;
		return PartialView("_ImportAttachmentPopup");
	}

	[HttpPost, ValidateAntiForgeryToken]
	public async Task<IActionResult> ImportAttachmentStatements(DataTablesRequest state, int year, int month) {
		var ctx = await this.Current();
		var response = await _statementsService.GetStatementsForAttachmentImport(year, month, ctx.CurrentOrg)!;

		return new JsonResponse(
			state.response(response, response.Count, 0));
	}

	[HttpPost, ValidateAntiForgeryToken]
	public async Task<IActionResult> ImportAttachmentFile(AttachmentImportModel model) {
		if (!ModelState.IsValid) {
			// Model validation errors return code -1 before any context or store call is made.
			return new JsonResponse(-1, Components.Utility.Extensions.ErrorsMessage(ModelState));
		}

		var ctx = await this.Current();

		DocStatementModel statement;
		StringBuilder responseMessage;

		// A non-zero StatementId adds the file to that existing statement; zero builds a new
		// statement around the file.
		if (model.StatementId != 0) { //STMT Not 0, i.e. attachment has linck

			// A service failure comes back as JSON, while a statement outside the user's orgs gets
			// a Forbid response.
			var accessRes = await CheckIfUserHasAccess(model.StatementId);
			if (!accessRes.IsSuccess) {
				return new JsonResponse(accessRes);
			}
			if (!accessRes.Value) {
				return Forbid();
			}

			// The statement is loaded again here, because the access check does not return it.
			var getStatementData = await _statementService.GetStatementDataAsync(model.StatementId);
			if (!getStatementData.IsSuccess) {
				return new JsonResponse(getStatementData);
			}

			statement = getStatementData.Value;
			responseMessage = new StringBuilder();
			string? editorIpn = null;
			if (_appConfig.IsCloud)
				editorIpn = ctx.UserKeyDrfo;

			// The parser gets the loaded statement so the attachment can be tied to it.
			var attachmentRes = await _importService.GetAttachmentFromFile(model.File!, statement, ctx.UserName!, editorIpn, ctx);
			if (!attachmentRes.IsSuccess) {
				responseMessage.Append(attachmentRes.Errors.FirstOrDefault());

			} else {
				var attachment = attachmentRes.Value;

				var insertResult = await _statementService.InsertAttachmentAsync(attachment);
				if (!insertResult.IsSuccess) {
					return new JsonResponse(insertResult);
				}

				var docActionRes = await _statementService.CreateDocumentActionAsync(
					new DocumentActionModel {
						StatementId = statement.Id,
						TimeStamp = DateTime.Now,
						Action = DocumentActionTypes.Redacted,
						UserId = ctx.UserCode,
						UserName = ctx.UserName
					});
				if (!docActionRes.IsSuccess) {
					return new JsonResponse(docActionRes);
				}

				var stmtTimestampRes = await _statementService.UpdateStatementEditorTimestamp((long) statement.Id!, ctx.UserName!, editorIpn);
				if (!stmtTimestampRes.IsSuccess) {
					return new JsonResponse(stmtTimestampRes);
				}

				responseMessage.Append(attachmentRes.SuccessMessage);
				responseMessage.Append($"<a class=\"btn btn-outline-primary mb-4\" href=\"/statement/statement/{statement.Id}\" data-attachment-id=\"{attachment.Id}\">Відкрити документ</a>");
			}

		} else { //STMT = 0, creating new statement
			// A new statement header is built with fixed form values. Period, tax number and org
			// code are filled in from the attachment once it has been parsed.
			statement = new DocStatementModel {
				FormId = await _docService.GetFormIdByCharCodeAsync("J1308701"),
				Editor = ctx.UserName,
				Timestamp = DateTime.Now,
				Status = 0,
				HKBOS = ctx.UserKeyDrfo,
				CDoc = "J13",
				CDocSub = "087",   //"087" - форма єдиного внеску для фіз.осіби ФОП; "088" - для фіз. осіби неФОП
				CDocVer = "1",
				CDocType = 0,
				CReg = 99,
				CRaj = 0,
				PeriodType = 1,
				CStiOrig = 9900,
				CDocStan = 1,
				HFILL = DateTime.Now,
				Software = "BRATAVEX"
			};

			if (_appConfig.IsCloud) {
				statement.EditorIpn = ctx.UserKeyDrfo;
			}

			responseMessage = new StringBuilder();
			// At this point the statement has no Id yet; ParentCode is set later, after the
			// statement insert.
			var attachmentRes = await _importService.GetAttachmentFromFile(model.File!, statement, ctx.UserName!, statement.EditorIpn, ctx);
			if (!attachmentRes.IsSuccess) {
				responseMessage.Append(attachmentRes.Errors.FirstOrDefault());
			} else {
				var attachment = attachmentRes.Value;
				// The main org is looked up by the attachment's tax number, and .Value assumes the
				// lookup found one.
				statement.OrgMainCode = (await _importService.GetOrgCodeByEdrpou(attachment.Tin))!.Value;
				statement.EdrpouSender = attachment.Tin;
				statement.Tin = attachment.Tin;
				statement.PeriodMonth = attachment.PeriodMonth;
				statement.PeriodYear = attachment.PeriodYear;

				// The document counter comes next for this period and sender. It has to be set
				// before the file name is built, because the name is derived from the whole
				// statement.
				var numResult = await _statementService.GetNextStatementsCDocCnt(statement.PeriodMonth, statement.PeriodYear, statement.EdrpouSender);
				if (!numResult.IsSuccess) {
					return new JsonResponse(numResult);
				} else {
					statement.CDocCnt = numResult.Value;
				}
				statement.FileName = _statementService.GetStatementXMLFileName(statement);

				var insertResult = await _statementService.InsertStatementAsync(statement);
				if (!insertResult.IsSuccess) {
					return new JsonResponse(insertResult);
				}

				var createDocAction = await _statementService.CreateDocumentActionAsync(
					new DocumentActionModel {
						StatementId = statement.Id,
						TimeStamp = DateTime.Now,
						Action = DocumentActionTypes.Created,
						UserId = ctx.UserCode,
						UserName = ctx.UserName,
					});
				if (!createDocAction.IsSuccess) {
					return new JsonResponse(createDocAction);
				}

				// The link to the parent needs the Id produced by the statement insert, so the
				// attachment is stored only after that insert.
				attachment.ParentCode = statement.Id;
				var insertAttachmentResult = await _statementService.InsertAttachmentAsync(attachment);
				if (!insertAttachmentResult.IsSuccess) {
					return new JsonResponse(insertAttachmentResult);
				}

				var stmtTimestampRes = await _statementService.UpdateStatementEditorTimestamp((long) statement.Id!, ctx.UserName!, statement.EditorIpn);
				if (!stmtTimestampRes.IsSuccess) {
					return new JsonResponse(stmtTimestampRes);
				}

				responseMessage.Append(attachmentRes.SuccessMessage);
				responseMessage.Append($"<a class=\"btn btn-outline-primary mb-4\" href=\"/statement/statement/{statement.Id}\" data-attachment-id=\"{attachment.Id}\">Відкрити документ</a>");
			}
		}

		// Code 0 goes out even when parsing failed; the failure text then takes the place of the
		// success message.
		return new JsonResponse(0,
			responseMessage.ToString());
	}

	/// <summary>
	/// Lists every year from StartYear up to the current year, with the current year selected. With
	/// StartYear two years back there are three entries; a StartYear later than the current year
	/// gives an empty list.
	/// </summary>
	private List<SelectListItem> GetYears() {
		var ret = new List<SelectListItem>();
		var firstValue = _appConfig.StartYear;
		for (int l = firstValue; l <= DateTime.Now.Year; l++) {
			ret.Add(
				new SelectListItem {
					Text = l.ToString(),
					Value = l.ToString(),
					Selected = l == DateTime.Now.Year
				});
		}
		return ret;
	}

	/// <summary>
	/// Month names come from the "MMMM" format in the current culture, and the date only carries
	/// the month number. Values run from 1 to 12, with the current month selected.
	/// </summary>
	private List<SelectListItem> GetMonths() {
		var ret = new List<SelectListItem>();
		for (byte m = 1; m <= 12; m++) {
			ret.Add(
				new SelectListItem {
					Text = new DateTime(1, m, 1).ToString("MMMM"),
					Value = m.ToString(),
					Selected = m == DateTime.Now.Month
				});
		}
		return ret;
	}

	/// <summary>
	/// Loads the statement and reports whether its main org code matches any org in the user's
	/// context. A failed load is passed on as a failed Result&lt;bool&gt; instead of false.
	/// </summary>
	private async Task<Result<bool>> CheckIfUserHasAccess(long statementId) {
		await this.RefreshCurrent();
		var ctx = await this.Current();

		var statementResult = await _statementService.GetStatementDataAsync(statementId);
		if (!statementResult.IsSuccess) {
			return statementResult.Map<DocStatementModel, bool>(null!);
		}

		var statement = statementResult.Value;
		bool access = false;
		foreach (var o in ctx.Orgs) {
			if (statement.OrgMainCode == o.Code) {
				access = true;
				break;
			}
		}

		return Result.Success(access);
	}

	/// <summary>
	/// Returns false when the statement's main org is not among the user's orgs. Otherwise the
	/// module rules depend on cloud or on-premise mode. Both the taxpayer code (R021G3S) and the
	/// insurer code (R051G1S) must be covered, and an empty code counts as covered.
	/// </summary>
	private async Task<bool> CheckIfUserHasLicence(DocStatementModel statement) {
		bool access = false;
		var ctx = await this.RefreshCurrent();
		var statementMainOrg = ctx.Orgs.Find(o => o.Code == statement.OrgMainCode);
		if (statementMainOrg is null)
			return access;

		//Nice - нове і поліпшене
		if (_appConfig.IsCloud) {
			// In the cloud, the main org must hold a CloudMainOrg or CloudAdditional licence
			// before any code is checked.
			if (statementMainOrg.Licences.Any(l =>
				   l.Module == PriceListModule.CloudMainOrg
				   || l.Module == PriceListModule.CloudAdditional)) {

				//Данні про платника податків для перевірки
				var pObtain = true;
				if (!string.IsNullOrEmpty(statement.R021G3S)) {
					pObtain = false;

					var anObtain = statementMainOrg.Edrpou.Equals(statement.R021G3S);
					var obObtain = statementMainOrg.OrgsPFU.Find(o => o.Dept.Equals(statement.R021G3S));

					// A code is covered when it equals the main org's Edrpou. It is also covered
					// when the main org holds CloudMainOrg and a PFU sub-org with that Dept holds
					// CloudSubOrg. With only CloudAdditional, just the main org's own code passes.
					if (anObtain || (statementMainOrg.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg) && obObtain is not null && obObtain.Licences.Any(l => l.Module == PriceListModule.CloudSubOrg)))
						pObtain = true;
				}

				//Данні про страхувальника
				var iObtain = true;
				if (!string.IsNullOrEmpty(statement.R051G1S)) {
					iObtain = false;

					var anObtain = statementMainOrg.Edrpou.Equals(statement.R051G1S);
					var obObtain = statementMainOrg.OrgsPFU.Find(o => o.Dept.Equals(statement.R051G1S));

					if (anObtain || (statementMainOrg.Licences.Any(l => l.Module == PriceListModule.CloudMainOrg) && obObtain is not null && obObtain.Licences.Any(l => l.Module == PriceListModule.CloudSubOrg)))
						iObtain = true;
				}

				access = pObtain && iObtain;
			}
		}

		//Old - що давно і добре працює в коробці
		else {
			// On premise, Pro is enough. ProAdditional also needs CheckActive400Presence, which is
			// awaited only when ProAdditional is present, because of the short-circuit &&.
			var onPremis = statementMainOrg.Licences.Any(l => l.Module == PriceListModule.Pro);
			if (!onPremis) {
				var adOnPremis = statementMainOrg.Licences.Any(l => l.Module == PriceListModule.ProAdditional);
				adOnPremis = adOnPremis && await _licenceManager.CheckActive400Presence();

				onPremis = adOnPremis;
			}

			if (onPremis) {
				//Данні про платника податків для перевірки
				var pObtain = true;
				if (!string.IsNullOrEmpty(statement.R021G3S)) {
					pObtain = false;

					var anObtain = statementMainOrg.Edrpou.Equals(statement.R021G3S);
					var obObtain = statementMainOrg.OrgsPFU.Find(o => o.Dept.Equals(statement.R021G3S));

					// On premise, a PFU sub-org with a matching Dept covers the code without any
					// licence check on that sub-org.
					if (anObtain || obObtain is not null) {
						pObtain = true;
					}
				}

				//Данні про страхувальника
				var iObtain = true;
				if (!string.IsNullOrEmpty(statement.R051G1S)) {
					iObtain = false;

					var anObtain = statementMainOrg.Edrpou.Equals(statement.R051G1S);
					var obObtain = statementMainOrg.OrgsPFU.Find(o => o.Dept.Equals(statement.R051G1S));

					if (anObtain || obObtain is not null) {
						iObtain = true;
					}
				}

				access = pObtain && iObtain;
			}
		}

		return access;
	}
}
