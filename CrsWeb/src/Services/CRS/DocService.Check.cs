/*
 * Validates one stored CRS report against header, reporting-institution and account rules, and
 * returns every message in one list for the web form. CheckAsync loads the report with its
 * accounts, then runs the header and institution checks in order on one thread. Where a rule needs
 * them, it reads earlier reports of the same sending company from the database. All those reads
 * finish before the account loop starts. The loop checks accounts in parallel, each into its own
 * list, and the lists are merged in AccountId order, trimmed to _maxProtocolErrorSize with errors
 * ahead of warnings, while any exception turns the whole run into one error result.
 */
using System.Collections.Concurrent;
using System.Data;
using System.Security;
using System.Security.Claims;
using System.Text.RegularExpressions;
using Ardalis.Result;
using ComponentsCommon.Extensions;
using ComponentsCommon.Interfaces;
using CrsWeb.Extensions;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Utility;
using Dapper;
using Microsoft.AspNetCore.Http.Extensions;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Logging;
using Quartz.Util;

namespace CrsWeb.Services.CRS;

public partial class DocService : IDocService
{
	/// <summary>
	/// Runs every header, reporting-institution and account check on one stored report and returns
	/// the messages for the web form. Errors and warnings share one list, told apart by Type.
	/// Result is Error only when an exception escapes, and is passed through unchanged when loading
	/// the report fails.
	/// </summary>
	public async Task<Result<IEnumerable<ProtocolError>>> CheckAsync(long reportId)
	{
		// includeAccounts: true is needed because most of the method reads
		// ReportInfos[0].AccountReports. The report is loaded once, and every later check,
		// including the parallel account loop, reads this same object graph without changing it.
		Result<CrsReportDataModel> report2 = await GetReportDataAsync(reportId, includeAccounts: true);
		if (!report2.IsSuccess)
		{
			// The Map delegate is only called for a successful result, which this branch never
			// has, so null is passed. The failed status and its errors carry over into the
			// IEnumerable<ProtocolError> result type.
			return report2.Map((Func<CrsReportDataModel, IEnumerable<ProtocolError>>)null);
		}
		CrsReportDataModel report = report2.Value;
		// Header and institution messages are appended here in the order their checks run. Account
		// messages are appended later as whole per-account groups, and the list is only reordered
		// when it exceeds the size cap.
		List<ProtocolError> result = new List<ProtocolError>();
		System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
		timer.Start();
		try
		{
			// A missing period gives only this error. Each later rule that needs the year tests
			// HasValue itself, so none of them throws or adds a second message for the same gap.
			if (!report.ReportingPeriod.HasValue)
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Не вказано звітний період",
					ValidationText = "Поле \"Звітний період\" необхідно заповнити.",
					Name = "ReportingPeriod",
					MainTabId = 0
				});
			}
			// Reports for a future year or for 2022 and earlier are refused. Both use error code
			// 98002, and a missing period is reported separately.
			if (report.ReportingPeriod.HasValue && report.ReportingPeriod.Value.Year > DateTime.Now.Year)
			{
				// The upper bound comes from DateTime.Now, the server's local clock. With the
				// clock in year Y, a period in Y+1 is refused here and a period in Y passes.
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Звіт не може надаватись за наступний рік",
					ValidationText = "Звіт не може надаватись за наступний рік.",
					Name = "ReportingPeriod",
					MainTabId = 0,
					ErrorCode = "98002"
				});
			}
			// The two year rules cannot both fire for one period, so at most one 98002 message is
			// added. A period in 2022 fails here, and a period in 2023 passes both rules.
			if (report.ReportingPeriod.HasValue && report.ReportingPeriod.Value.Year <= 2022)
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Звіт не може надаватись за роки до 2023 року",
					ValidationText = "Звіт не може надаватись за роки до 2023 року.",
					Name = "ReportingPeriod",
					MainTabId = 0,
					ErrorCode = "98002"
				});
			}
			// These two strings hold several unrelated queries below. Each is reassigned right
			// before its own query, so no query text carries over from an earlier block.
			string messageTypeIndicQuery;
			string messageTypeQuery;
			// A nil report (CRS703) is refused once an accepted CRS701 or CRS702 report exists for
			// the same sender and calendar year. Both ends of the range are inclusive, 1 January
			// to 31 December of ReportingPeriod's year. That is correct only if REPORTING_PERIOD
			// holds dates with no time part.
			if (report.MessageTypeIndic == CrsMessageTypeIndic.CRS703 && report.ReportingPeriod.HasValue)
			{
				using IDbConnection db = await _db.ConnectAsync();
				// Only the year of ReportingPeriod is used. A period on any day of year Y gives a
				// range from 1 January Y to 31 December Y, both at midnight.
				DateTime periodStart = new DateTime(report.ReportingPeriod.Value.Year, 1, 1);
				DateTime periodEnd = new DateTime(report.ReportingPeriod.Value.Year, 12, 31);
				// The query counts stored reports with status 10 for the same sending company and
				// the CRS message type, whose indicator is CRS701 or CRS702 and whose period lies
				// in the range. Every value goes through a _db.Param placeholder and the anonymous
				// object below, never into the SQL text itself.
				messageTypeIndicQuery = $@"SELECT COUNT(*) FROM CRS_REPORTS
								WHERE SENDING_COMPANY_IN = {_db.Param("SENDING_COMPANY_IN")} AND MESSAGE_TYPE = {_db.Param("MESSAGE_TYPE")} AND 
									(MESSAGE_TYPE_INDIC = {_db.Param("MESSAGE_TYPE_INDIC1")} OR MESSAGE_TYPE_INDIC = {_db.Param("MESSAGE_TYPE_INDIC2")}) AND
									STATUS = {_db.Param("STATUS")} AND REPORTING_PERIOD >= {_db.Param("startPeriod")} AND REPORTING_PERIOD <= {_db.Param("endPeriod")}";
				// ExecuteScalarAsync<long> converts the COUNT(*) value to long. Assigning it to
				// object boxes it, and the cast on the next line unboxes it, which works because
				// the boxed type is exactly long.
				object obj = await db.ExecuteScalarAsync<long>(messageTypeIndicQuery, new
				{
					SENDING_COMPANY_IN = report.SendingCompanyIN,
					MESSAGE_TYPE = CrsMessageType.CRS.ToString(),
					MESSAGE_TYPE_INDIC1 = CrsMessageTypeIndic.CRS701.ToString(),
					MESSAGE_TYPE_INDIC2 = CrsMessageTypeIndic.CRS702.ToString(),
					STATUS = 10,
					startPeriod = periodStart,
					endPeriod = periodEnd
				});
				long periodExistsNonZeroCount = (long)obj;
				// A count of one or more triggers the 98006 error. The rule only needs at least
				// one filled report in the same year, not any particular number of them.
				if (periodExistsNonZeroCount > 0)
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 0,
						Text = "\"Нульовий\" звіт не допускається, якщо раніше надіслано заповнений Звіт",
						ValidationText = "\"Нульовий\" звіт не допускається, якщо раніше надіслано заповнений Звіт.",
						Name = "MessageTypeIndic",
						MainTabId = 0,
						ErrorCode = "98006"
					});
				}
			}
			// A nil report must have no account records. ReportInfos[0] is assumed to exist
			// throughout this method.
			if (report.MessageTypeIndic == CrsMessageTypeIndic.CRS703 && report.ReportInfos[0].AccountReports.Count > 0)
			{
				// This check does not depend on the database count above, so a nil report can get
				// both messages: one for the earlier filled report and one for its own account
				// records.
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "“Нульовий” звіт не може містити записи даних звіту про рахунок",
					ValidationText = "“Нульовий” звіт не може містити записи даних звіту про рахунок.",
					Name = "MessageTypeIndic",
					MainTabId = 0
				});
			}
			// Whitespace-only counts as empty here. A value of spaces skips the whole hyphen and
			// identification-number comparison and gets the required-field error in the else
			// branch instead.
			if (!string.IsNullOrWhiteSpace(report.SendingCompanyIN))
			{
				// inNomer stays null only when the format error is raised. hasError1 guards that
				// case, so the comparison loop never runs with a null value.
				string inNomer = null;
				bool hasError1 = false;
				// The IN may hold one hyphen, in which case only the part after it is compared
				// with the institution's identification numbers. Two or more hyphens are a format
				// error and skip that comparison. A value without a hyphen is compared whole.
				if (report.SendingCompanyIN.Contains("-"))
				{
					// Split on "-" keeps empty parts. "AB-123" gives two parts and inNomer "123",
					// "AB-" gives two parts and an empty inNomer, and "A-B-C" gives three parts
					// and the format error.
					string[] buf = report.SendingCompanyIN.Split("-");
					if (buf.Length > 2)
					{
						result.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 0,
							Text = "Реєстраційний № в Переліку ПФУ має некоректний формат",
							ValidationText = "Поле \"Реєстраційний № в Переліку ПФУ\" має некоректний формат.",
							Name = "SendingCompanyIN",
							MainTabId = 0
						});
						hasError1 = true;
					}
					else
					{
						// Only buf[1] is kept. The text before the hyphen is not compared with
						// anything in this method.
						inNomer = buf[1];
					}
				}
				else
				{
					// Without a hyphen, the whole IN must equal one of the institution's
					// identification numbers.
					inNomer = report.SendingCompanyIN;
				}
				if (!hasError1)
				{
					bool inFound = false;
					// The comparison uses string ==, which is ordinal and case-sensitive. "ab1"
					// does not match "AB1", and leading or trailing spaces also prevent a match.
					// The loop stops at the first match.
					foreach (InType inNr in report.ReportInfos[0].ReportingFI.In)
					{
						if (inNomer == inNr.Value)
						{
							inFound = true;
							break;
						}
					}
					// If the institution's In list is empty, the loop never runs, inFound stays
					// false, and the 98005 error is always added for a filled SendingCompanyIN.
					if (!inFound)
					{
						result.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 0,
							Text = "Ідентифікаційний номер підзвітної фінансової установи не відповідає реєстраційному номеру в Переліку ПФУ",
							ValidationText = "Ідентифікаційний номер підзвітної фінансової установи не відповідає реєстраційному номеру в Переліку ПФУ.",
							Name = "SendingCompanyIN",
							MainTabId = 0,
							ErrorCode = "98005"
						});
					}
				}
			}
			else
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Реєстраційний № в Переліку ПФУ має бути заповненим.",
					ValidationText = "Поле \"Реєстраційний № в Переліку ПФУ\" має бути заповненим.",
					Name = "SendingCompanyIN",
					MainTabId = 0
				});
			}
			// The symbol and Latin checks run even after the required-field error above. Whether
			// an empty IN also gets these messages therefore depends only on what
			// ValidateForProhibitedSymbols and ValidateForLatin return for an empty value.
			if (!ValidateForProhibitedSymbols(report.SendingCompanyIN))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Поле \"Реєстраційний № в Переліку ПФУ\" містить заборонені символи.",
					ValidationText = "Поле \"Реєстраційний № в Переліку ПФУ\" містить заборонені символи.",
					Name = "SendingCompanyIN",
					MainTabId = 0
				});
			}
			if (!ValidateForLatin(report.SendingCompanyIN))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Поле \"Реєстраційний № в Переліку ПФУ\" заповнено не на латиниці.",
					ValidationText = "Поле \"Реєстраційний № в Переліку ПФУ\" заповнено не на латиниці.",
					Name = "SendingCompanyIN",
					MainTabId = 0
				});
			}
			// Contact only gets the prohibited-symbol check. Unlike SendingCompanyIN, Warning and
			// MessageRefId, it is not checked for Latin letters.
			if (!ValidateForProhibitedSymbols(report.Contact))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Поле \"Контактні дані\" містить заборонені символи.",
					ValidationText = "Поле \"Контактні дані\" містить заборонені символи.",
					Name = "Contact",
					MainTabId = 0
				});
			}
			if (!ValidateForProhibitedSymbols(report.Warning))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Поле \"Застереження\" містить заборонені символи.",
					ValidationText = "Поле \"Застереження\" містить заборонені символи.",
					Name = "Warning",
					MainTabId = 0
				});
			}
			if (!ValidateForLatin(report.Warning))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Поле \"Застереження\" заповнено не на латиниці.",
					ValidationText = "Поле \"Застереження\" заповнено не на латиниці.",
					Name = "Warning",
					MainTabId = 0
				});
			}
			// This is only a warning, for the 2023 period only, asking for a note about a partial
			// period when Warning is empty.
			if (report.ReportingPeriod.HasValue && report.ReportingPeriod.Value.Year == 2023 && string.IsNullOrEmpty(report.Warning))
			{
				// The test uses IsNullOrEmpty, so a Warning of spaces counts as filled and
				// suppresses the reminder. Because the message is a Warning, the trimming at the
				// end ranks it after every error.
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Warning,
					ProtocolTab = 0,
					Text = "Якщо звітний період неповний, вкажіть цю інформацію у полі \"Застереження\".",
					ValidationText = "<span class=\"text-yellow\">Якщо звітний період неповний, вкажіть цю інформацію у полі \"Застереження\".</span>",
					Name = "Warning",
					MainTabId = 0
				});
			}
			if (!report.TransmittingCountry.HasValue)
			{
				// TransmittingCountry and ReceivingCountry are only checked for presence here.
				// Their values are not compared with UA or with the exchange-country list.
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Не вказано код країни відправника",
					ValidationText = "Поле \"Код країни відправника\" необхідно заповнити.",
					Name = "TransmittingCountry",
					MainTabId = 0
				});
			}
			if (!report.ReceivingCountry.HasValue)
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Не вказано код країни отримувача",
					ValidationText = "Поле \"Код країни отримувача\" необхідно заповнити.",
					Name = "ReceivingCountry",
					MainTabId = 0
				});
			}
			// Whitespace-only counts as missing here, while the format check below only skips null
			// or empty values. A MessageRefId of spaces therefore gets both this error and the
			// format error.
			if (string.IsNullOrWhiteSpace(report.MessageRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Не вказано унікальний ідентифікатор повідомлення",
					ValidationText = "Поле \"Унікальний ідентифікатор повідомлення\" необхідно заповнити.",
					Name = "MessageRefId",
					MainTabId = 0
				});
			}
			// SendingCompanyIN and the year are placed into the pattern as they are, without
			// escaping. Only the GUID part is strict. For example, year 2024 and IN "X1" require
			// "UA2024-X1-" followed by 8-4-4-4-12 hex digits.
			string messageRefIdPattern = "^(UA" + report.ReportingPeriod?.Year + @"\-" + report.SendingCompanyIN + @"\-[\da-fA-F]{8}\-[\da-fA-F]{4}\-[\da-fA-F]{4}\-[\da-fA-F]{4}\-[\da-fA-F]{12})$";
			// With no ReportingPeriod, the year part of the pattern is empty and the pattern
			// becomes "UA-<IN>-<GUID>", the same shape as docRefIdPattern. A missing period
			// therefore does not by itself make every MessageRefId fail this test.
			if (!string.IsNullOrEmpty(report.MessageRefId) && !Regex.Match(report.MessageRefId, messageRefIdPattern).Success)
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Унікальний ідентифікатор повідомлення " + SecurityElement.Escape(report.MessageRefId) + " не відповідає встановленому формату.",
					ValidationText = "Унікальний ідентифікатор повідомлення не відповідає встановленому формату.",
					Name = "MessageRefId",
					MainTabId = 0,
					ErrorCode = "50008_1"
				});
			}
			// Like most fields passed to these two helpers, MessageRefId is checked for symbols
			// and Latin letters even when it is empty.
			if (!ValidateForProhibitedSymbols(report.MessageRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Поле \"Унікальний ідентифікатор повідомлення\" містить заборонені символи.",
					ValidationText = "Поле \"Унікальний ідентифікатор повідомлення\" містить заборонені символи.",
					Name = "MessageRefId",
					MainTabId = 0
				});
			}
			if (!ValidateForLatin(report.MessageRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 0,
					Text = "Поле \"Унікальний ідентифікатор повідомлення\" заповнено не на латиниці.",
					ValidationText = "Поле \"Унікальний ідентифікатор повідомлення\" заповнено не на латиниці.",
					Name = "MessageRefId",
					MainTabId = 0
				});
			}
			// The accepted institution ids are read only when a CorrDocRefId is given, because the
			// last-version check needs them and nothing else in this part uses them.
			if (!string.IsNullOrEmpty(report.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId))
			{
				// Both lists start empty so they always hold a value after the using block. The
				// query results replace them inside it.
				IEnumerable<string> acceptedFiDocRefIds = new List<string>();
				IEnumerable<string> acceptedFiCorrDocRefIds = new List<string>();
				using (IDbConnection db = await _db.ConnectAsync())
				{
					// The query reads the institution-level DocRefId and CorrDocRefId of every
					// stored status-10 report for this sending company. It filters by this
					// report's own MessageType, not by the fixed CRS value the count queries use.
					messageTypeQuery = $"\r\nSELECT rfi.DOC_REF_ID as docrefid,\r\nrfi.CORR_DOC_REF_ID as corrdocrefid\r\nFROM CRS_REPORTS r\r\nINNER JOIN CRS_REPORTING_FI rfi ON rfi.REPORT_ID = r.ID\r\nWHERE r.SENDING_COMPANY_IN = {_db.Param("SENDING_COMPANY_IN")} AND r.MESSAGE_TYPE = {_db.Param("MESSAGE_TYPE")} AND r.STATUS = {_db.Param("STATUS")}";
					IEnumerable<object> res = await db.QueryAsync(messageTypeQuery, new
					{
						SENDING_COMPANY_IN = report.SendingCompanyIN,
						MESSAGE_TYPE = report.MessageType.ToString(),
						STATUS = 10
					});
					// Dapper returns dynamic rows keyed by the SQL aliases, so the lambdas read
					// docrefid and corrdocrefid by those exact names. Renaming an alias in the SQL
					// breaks these lines at run time, not at compile time.
					acceptedFiDocRefIds = SqlMapper.AsList(res.Select((dynamic e) => (string)e.docrefid));
					// Null CorrDocRefIds are dropped, so this list holds only ids of records that
					// some accepted record already corrected or deleted.
					acceptedFiCorrDocRefIds = SqlMapper.AsList(res.Where((dynamic e) => e.corrdocrefid != null).Select((dynamic e) => (string)e.corrdocrefid));
				}
				// This is the same last-version rule as for accounts, applied to the institution
				// block. It is a warning when the target was never accepted or has already been
				// corrected by another accepted record.
				if (!acceptedFiDocRefIds.Contains(report.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId) || acceptedFiCorrDocRefIds.Contains(report.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Warning,
						ProtocolTab = 1,
						Text = "Унікальний ідентифікатор попереднього блоку даних для скоригованих або видалених даних підзвітної фінансової установи не вказує на останню прийняту версію цього запису.",
						ValidationText = "<span class=\"text-yellow\">Унікальний ідентифікатор попереднього блоку даних для скоригованих або видалених даних підзвітної фінансової установи не вказує на останню прийняту версію цього запису.</span>",
						Name = "ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId",
						MainTabId = 1,
						SubTabId = 0,
						ErrorCode = "80002_2"
					});
				}
			}
			// This message is tied to a div through DivId instead of a field Name, so the form
			// shows it next to the DocTypeIndic group rather than on one input.
			if (!report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic.HasValue)
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Не вибрано жодного типу даних про ПФУ",
					ValidationText = "Поле \"Тип даних про ПФУ\" необхідно заповнити.",
					DivId = "DocTypeIndicErrorDiv",
					MainTabId = 1,
					SubTabId = 0
				});
			}
			// These are the allowed institution DocTypeIndic values for each message type: CRS701
			// allows OECD0 or OECD1, CRS702 allows OECD0, OECD2 or OECD3, and CRS703 allows only
			// OECD1. A missing value is reported on its own above, not here.
			if ((report.MessageTypeIndic == CrsMessageTypeIndic.CRS701 && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic.HasValue && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD0 && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD1) || (report.MessageTypeIndic == CrsMessageTypeIndic.CRS702 && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic.HasValue && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD0 && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD2 && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD3) || (report.MessageTypeIndic == CrsMessageTypeIndic.CRS703 && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic.HasValue && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD1))
			{
				// The text interpolates the enum MessageTypeIndic directly, so its member name,
				// such as CRS702, appears in the message. The account checks below use
				// MessageTypeIndicText instead.
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = $"Тип звіту ({report.MessageTypeIndic}) та тип даних підзвітної фінансової установи несумісні.",
					ValidationText = $"Тип звіту ({report.MessageTypeIndic}) та тип даних підзвітної фінансової установи несумісні.",
					DivId = "DocTypeIndicErrorDiv",
					MainTabId = 1,
					SubTabId = 0
				});
			}
			// A missing DocRefId only stops the format check below. The prohibited-symbol and
			// Latin checks still run on the empty value.
			if (string.IsNullOrWhiteSpace(report.ReportInfos[0].ReportingFI.DocSpec.DocRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Поле \"Унікальний ідентифікатор блоку даних\" необхідно заповнити.",
					ValidationText = "Поле \"Унікальний ідентифікатор блоку даних\" необхідно заповнити.",
					Name = "ReportInfos[0].ReportingFI.DocSpec.DocRefId",
					MainTabId = 1,
					SubTabId = 0
				});
			}
			// Unlike MessageRefId, this pattern has no year: "UA-<SendingCompanyIN>-<GUID>". The
			// account DocRefIds are checked against the same pattern further down.
			string docRefIdPattern = "^(UA\\-" + report.SendingCompanyIN + @"\-[\da-fA-F]{8}\-[\da-fA-F]{4}\-[\da-fA-F]{4}\-[\da-fA-F]{4}\-[\da-fA-F]{12})$";
			// SendingCompanyIN is inserted into the pattern unescaped, as with MessageRefId. An IN
			// of "X1" requires "UA-X1-" followed by a hyphenated GUID, and any other prefix or
			// surrounding spaces make the match fail.
			if (!string.IsNullOrEmpty(report.ReportInfos[0].ReportingFI.DocSpec.DocRefId) && !Regex.Match(report.ReportInfos[0].ReportingFI.DocSpec.DocRefId, docRefIdPattern).Success)
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Унікальний ідентифікатор блоку даних підзвітної фінансової установи " + SecurityElement.Escape(report.ReportInfos[0].ReportingFI.DocSpec.DocRefId) + " не відповідає встановленому формату.",
					ValidationText = "Унікальний ідентифікатор блоку даних не відповідає встановленому формату.",
					Name = "ReportInfos[0].ReportingFI.DocSpec.DocRefId",
					MainTabId = 1,
					SubTabId = 0,
					ErrorCode = "80001_1"
				});
			}
			// The institution DocRefId must not match any accepted DocRefId from earlier reports.
			// OECD0 is exempt because re-sending data reuses an id that is already stored.
			if (report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic.HasValue && report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD0)
			{
				using IDbConnection db = await _db.ConnectAsync();
				// The count covers institution rows of status-10 CRS reports from the same sender.
				// Any hit means this DocRefId was already used in an accepted report. A missing
				// DocTypeIndic skips the query altogether.
				messageTypeIndicQuery = $@"SELECT COUNT(*) FROM CRS_REPORTS r
								INNER JOIN CRS_REPORTING_FI rfi ON rfi.REPORT_ID = r.ID
							WHERE r.SENDING_COMPANY_IN = {_db.Param("SENDING_COMPANY_IN")} AND r.MESSAGE_TYPE = {_db.Param("MESSAGE_TYPE")} AND r.STATUS = {_db.Param("STATUS")} AND rfi.DOC_REF_ID = {_db.Param("DOC_REF_ID")}";
				object obj = await db.ExecuteScalarAsync<long>(messageTypeIndicQuery, new
				{
					SENDING_COMPANY_IN = report.SendingCompanyIN,
					MESSAGE_TYPE = CrsMessageType.CRS.ToString(),
					STATUS = 10,
					DOC_REF_ID = report.ReportInfos[0].ReportingFI.DocSpec.DocRefId
				});
				// This uses the same boxing pattern as the first count query: the boxed long is
				// unboxed back to long.
				long responseCount = (long)obj;
				if (responseCount > 0)
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = "Неунікальний ідентифікатор блоку даних підзвітної фінансової установи у поданих Звітах.",
						ValidationText = "Неунікальний ідентифікатор блоку даних підзвітної фінансової установи у поданих Звітах.",
						Name = "ReportInfos[0].ReportingFI.DocSpec.DocRefId",
						MainTabId = 1,
						SubTabId = 0
					});
				}
			}
			// These two checks run even when DocRefId is empty, after the required-field error
			// above.
			if (!ValidateForProhibitedSymbols(report.ReportInfos[0].ReportingFI.DocSpec.DocRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Поле \"Унікальний ідентифікатор блоку даних\" містить заборонені символи.",
					ValidationText = "Поле \"Унікальний ідентифікатор блоку даних\" містить заборонені символи.",
					Name = "ReportInfos[0].ReportingFI.DocSpec.DocRefId",
					MainTabId = 1,
					SubTabId = 0
				});
			}
			if (!ValidateForLatin(report.ReportInfos[0].ReportingFI.DocSpec.DocRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Поле \"Унікальний ідентифікатор блоку даних\" заповнено не на латиниці.",
					ValidationText = "Поле \"Унікальний ідентифікатор блоку даних\" заповнено не на латиниці.",
					Name = "ReportInfos[0].ReportingFI.DocSpec.DocRefId",
					MainTabId = 1
				});
			}
			// Together with the next rule, this pairs DocTypeIndic with CorrDocRefId. OECD0 and
			// OECD1 must not carry one, OECD2 and OECD3 must, and a missing DocTypeIndic triggers
			// neither rule.
			if ((report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD0 || report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD1) && !string.IsNullOrEmpty(report.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Унікальний ідентифікатор попереднього блоку даних не можна використовувати для повторного надсилання даних (OECD0) або нових даних (OECD1) підзвітної фінансової установи",
					ValidationText = "Унікальний ідентифікатор попереднього блоку даних не можна використовувати для повторного надсилання даних (OECD0) або нових даних (OECD1) підзвітної фінансової установи.",
					Name = "ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId",
					MainTabId = 1,
					SubTabId = 0,
					ErrorCode = "80004_1"
				});
			}
			if ((report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD2 || report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD3) && string.IsNullOrEmpty(report.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Не вказано унікальний ідентифікатор попереднього блоку даних для скоригованих або видалених даних підзвітної фінансової установи",
					ValidationText = "Не вказано унікальний ідентифікатор попереднього блоку даних для скоригованих або видалених даних підзвітної фінансової установи.",
					Name = "ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId",
					MainTabId = 1,
					SubTabId = 0,
					ErrorCode = "80005_1"
				});
			}
			// This runs on CorrDocRefId even when it is empty, unlike the Latin check right after
			// it.
			if (!ValidateForProhibitedSymbols(report.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Поле \"Унікальний ідентифікатор попереднього блоку даних\" містить заборонені символи.",
					ValidationText = "Поле \"Унікальний ідентифікатор попереднього блоку даних\" містить заборонені символи.",
					Name = "ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId",
					MainTabId = 1
				});
			}
			// The Latin check on CorrDocRefId runs only when it is filled, while the
			// prohibited-symbol check above also runs on an empty value.
			if (report.ReportInfos[0].ReportingFI.DocSpec != null && !string.IsNullOrEmpty(report.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId) && !ValidateForLatin(report.ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId))
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Поле \"Унікальний ідентифікатор попереднього блоку даних\" заповнено не на латиниці.",
					ValidationText = "Поле \"Унікальний ідентифікатор попереднього блоку даних\" заповнено не на латиниці.",
					Name = "ReportInfos[0].ReportingFI.DocSpec.CorrDocRefId",
					MainTabId = 1
				});
			}
			// Each name entry is checked on its own. The index n goes into Name as the field path,
			// for example ReportInfos[0].ReportingFI.Name[1].Value for the second entry, while the
			// visible text numbers entries from n + 1. An empty Name list adds no message here.
			for (int n = 0; n < report.ReportInfos[0].ReportingFI.Name.Count; n++)
			{
				if (string.IsNullOrWhiteSpace(report.ReportInfos[0].ReportingFI.Name[n].Value))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = "Не вказано найменування ПФУ",
						ValidationText = "Поле \"Найменування\" необхідно заповнити.",
						Name = $"ReportInfos[0].ReportingFI.Name[{n}].Value",
						MainTabId = 1,
						SubTabId = 0
					});
				}
				// The symbol and Latin checks run for every entry, including one already reported
				// as empty just above.
				if (!ValidateForProhibitedSymbols(report.ReportInfos[0].ReportingFI.Name[n].Value))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = $"Поле \"Найменування ПФУ\" №{n + 1} містить заборонені символи.",
						ValidationText = "Поле \"Найменування ПФУ\" містить заборонені символи.",
						Name = $"ReportInfos[0].ReportingFI.Name[{n}].Value",
						MainTabId = 1,
						SubTabId = 0
					});
				}
				if (!ValidateForLatin(report.ReportInfos[0].ReportingFI.Name[n].Value))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = $"Поле \"Найменування ПФУ\" №{n + 1} заповнено не на латиниці.",
						ValidationText = "Поле \"Найменування ПФУ\" заповнено не на латиниці.",
						Name = $"ReportInfos[0].ReportingFI.Name[{n}].Value",
						MainTabId = 1,
						SubTabId = 0
					});
				}
			}
			// Each identification number is checked for presence, symbols and Latin letters in
			// Value and INType, and for its issuing country. An empty In list adds nothing here,
			// though in that case the SendingCompanyIN comparison above found no match.
			for (int i = 0; i < report.ReportInfos[0].ReportingFI.In.Count; i++)
			{
				InType InNr = report.ReportInfos[0].ReportingFI.In[i];
				if (string.IsNullOrWhiteSpace(InNr.Value))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = $"Не вказано ідентифікаційний номер №{i + 1}",
						ValidationText = "Поле \"Ідентифікаційний номер\" необхідно заповнити.",
						Name = $"ReportInfos[0].ReportingFI.In[{i}].Value",
						MainTabId = 1,
						SubTabId = 1
					});
				}
				if (!ValidateForProhibitedSymbols(InNr.Value))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = $"Поле \"Ідентифікаційний номер\" №{i + 1} містить заборонені символи.",
						ValidationText = "Поле \"Ідентифікаційний номер\" містить заборонені символи.",
						Name = $"ReportInfos[0].ReportingFI.In[{i}].Value",
						MainTabId = 1,
						SubTabId = 1
					});
				}
				if (!ValidateForLatin(InNr.Value))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = $"Поле \"Ідентифікаційний номер\" №{i + 1} заповнено не на латиниці.",
						ValidationText = "Поле \"Ідентифікаційний номер\" заповнено не на латиниці.",
						Name = $"ReportInfos[0].ReportingFI.In[{i}].Value",
						MainTabId = 1,
						SubTabId = 1
					});
				}
				// INType is only checked for symbols and Latin letters. An empty INType is not
				// reported as missing.
				if (!ValidateForProhibitedSymbols(InNr.INType))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = $"Поле \"Тип ідентифікаційного номеру\" №{i + 1} містить заборонені символи.",
						ValidationText = "Поле \"Тип ідентифікаційного номеру\" містить заборонені символи.",
						Name = $"ReportInfos[0].ReportingFI.In[{i}].INType",
						MainTabId = 1,
						SubTabId = 1
					});
				}
				if (!ValidateForLatin(InNr.INType))
				{
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = $"Поле \"Тип ідентифікаційного номеру\" №{i + 1} заповнено не на латиниці.",
						ValidationText = "Поле \"Тип ідентифікаційного номеру\" заповнено не на латиниці.",
						Name = $"ReportInfos[0].ReportingFI.In[{i}].INType",
						MainTabId = 1,
						SubTabId = 1
					});
				}
				// Every identification number of the reporting institution must have been issued
				// by UA, and a missing IssuedBy counts as wrong.
				if (!InNr.IssuedBy.HasValue || InNr.IssuedBy.Value != CrsCountryCode.UA)
				{
					// A null IssuedBy and any country other than UA give the same message, so the
					// user cannot tell from the text which case applies.
					result.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 1,
						Text = "Код країни, яка видала ідентифікаційний номер підзвітній фінансовій установі, має бути \"UA\".",
						ValidationText = "Код країни, яка видала ідентифікаційний номер підзвітній фінансовій установі, має бути \"UA\".",
						Name = $"ReportInfos[0].ReportingFI.In[{i}].IssuedBy",
						MainTabId = 1,
						SubTabId = 1
					});
				}
			}
			// Only the first residence country is checked. It is read by index, so the list must
			// hold at least one entry, which may be null.
			if (!report.ReportInfos[0].ReportingFI.ResCountryCode[0].HasValue)
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Не вказано код країни резиденства",
					ValidationText = "Поле \"Код країни резиденства\" необхідно заповнити.",
					Name = "ReportInfos[0].ReportingFI.ResCountryCode[0]",
					MainTabId = 1,
					SubTabId = 2
				});
			}
			// A missing residence country gives both the required-field error above and this UA
			// error.
			if (!report.ReportInfos[0].ReportingFI.ResCountryCode[0].HasValue || report.ReportInfos[0].ReportingFI.ResCountryCode[0].Value != CrsCountryCode.UA)
			{
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 1,
					Text = "Код країни резидентства української підзвітної фінансової установи не відповідає \"UA\".",
					ValidationText = "Код країни резидентства української підзвітної фінансової установи не відповідає \"UA\".",
					Name = "ReportInfos[0].ReportingFI.ResCountryCode[0]",
					MainTabId = 1,
					SubTabId = 2
				});
			}
			// ValidateAddress returns its own list, which is appended whole. This institution call
			// passes null where the account calls pass isJur, and it passes no AccountId or text
			// prefix.
			result.AddRange(ValidateAddress(report.ReportInfos[0].ReportingFI.Address, "ReportInfos[0].ReportingFI", 1, null, 1, 3));
			// An empty account list is an error unless the report is nil (CRS703), or it is a
			// CRS702 whose institution block is corrected or deleted (OECD2/OECD3). In those two
			// cases no account records are needed.
			if (report.ReportInfos[0].AccountReports.Count == 0 && report.MessageTypeIndic != CrsMessageTypeIndic.CRS703 && (report.MessageTypeIndic != CrsMessageTypeIndic.CRS702 || !report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic.IsIn(CrsDocTypeIndic.OECD2, CrsDocTypeIndic.OECD3)))
			{
				// Examples: a CRS701 with no accounts fails. A CRS702 whose institution block is
				// OECD3 and which has no accounts passes. A CRS702 whose institution block is
				// OECD1 and which has no accounts fails.
				result.Add(new ProtocolError
				{
					Type = ProtocolErrorType.Error,
					ProtocolTab = 2,
					Text = "Не заповнено звіт про рахунок.",
					ValidationText = "Додайте інформацію про рахунок.",
					DivId = "AccountsTableErrorDiv",
					MainTabId = 2,
					ErrorCode = "60015"
				});
			}
			// These four collections are filled once, before the parallel loop, and the loop only
			// reads them. It relies on them being complete before the first account is checked.
			IEnumerable<string> acceptedUndocumentedAccsDocRefIds = new List<string>();
			IEnumerable<string> acceptedCorrDocRefIds = new List<string>();
			IEnumerable<string> acceptedDocRefIds = new List<string>();
			IEnumerable<string> mcaaCrsCountries = new List<string>();
			using (IDbConnection db = await _db.ConnectAsync())
			{
				// One query loads the account-level DocRefId, CorrDocRefId and undocumented flag
				// for every accepted report (STATUS 10) of the same sending company and message
				// type. The lists built from it are used below for the duplicate, last-version and
				// undocumented-correction checks.
				messageTypeQuery = $"\r\nSELECT \r\nar.DOC_REF_ID as docrefid,\r\nar.CORR_DOC_REF_ID as corrdocrefid,\r\nar.UNDOCUMENTED_ACCOUNT as undocumentedacc\r\nFROM CRS_REPORTS r\r\nINNER JOIN CRS_REPORTING_FI rfi ON rfi.REPORT_ID = r.ID\r\nINNER JOIN CRS_ACCOUNT_REPORTS ar ON ar.REPORTING_FI_ID = rfi.ID\r\nWHERE r.SENDING_COMPANY_IN = {_db.Param("SENDING_COMPANY_IN")} AND r.MESSAGE_TYPE = {_db.Param("MESSAGE_TYPE")} AND r.STATUS = {_db.Param("STATUS")}";
				// Unlike the institution query, this one joins down to CRS_ACCOUNT_REPORTS. It
				// returns one row per stored account record, and an accepted report with no
				// account records adds no rows.
				IEnumerable<object> res = await db.QueryAsync(messageTypeQuery, new
				{
					SENDING_COMPANY_IN = report.SendingCompanyIN,
					MESSAGE_TYPE = report.MessageType.ToString(),
					STATUS = 10
				});
				// acceptedDocRefIds may hold duplicates. Each Contains on it is a linear scan, so
				// every account lookup costs time in proportion to the number of stored account
				// records for this sender.
				acceptedDocRefIds = SqlMapper.AsList(res.Select((dynamic e) => (string)e.docrefid));
				acceptedCorrDocRefIds = SqlMapper.AsList(res.Where((dynamic e) => e.corrdocrefid != null).Select((dynamic e) => (string)e.corrdocrefid));
				// Only the DocRefIds of accepted undocumented accounts go into this list. The
				// OECD2 check below uses it to reject a correction whose CorrDocRefId points at an
				// undocumented account.
				acceptedUndocumentedAccsDocRefIds = SqlMapper.AsList(res.Where((dynamic e) => e.undocumentedacc == 1).Select((dynamic e) => (string)e.docrefid));
				// HBMCAACRSCOUNTRIES is read as plain strings. mcaaCrsCountries is matched by enum
				// name in the residence-country warnings, and is also parsed into enum values on
				// the next line for the passive-organisation rule.
				mcaaCrsCountries = await db.QueryAsync<string>("SELECT CODE FROM HBMCAACRSCOUNTRIES");
			}
			// Enum.Parse throws if a stored country code has no CrsCountryCode member. That
			// exception is caught by the outer catch and fails the whole check.
			List<CrsCountryCode> countriesExchangeCodes = mcaaCrsCountries.Select((string c) => Enum.Parse<CrsCountryCode>(c)).ToList();
			// Each thread adds one finished per-account list to the bag. The bag keeps no order,
			// which is why the groups are sorted after the loop.
			ConcurrentBag<IEnumerable<ProtocolError>> accParallelResult = new ConcurrentBag<IEnumerable<ProtocolError>>();
			// Each account is checked on its own with a local list, and only the ConcurrentBag is
			// shared. The accepted-id lists and country codes read inside the loop are filled
			// before it starts and are not changed during it, so several threads can read them at
			// once.
			Parallel.For(0, report.ReportInfos[0].AccountReports.Count, new ParallelOptions
			{
				MaxDegreeOfParallelism = 15
			}, delegate(int i, ParallelLoopState state)
			{
				// Nothing in the loop body stops the loop early, so every account is visited. An
				// exception in one iteration comes out of Parallel.For as an AggregateException,
				// which the outer catch handles like any other failure.
				CrsAccountReportDataModel account = report.ReportInfos[0].AccountReports[i];
				// rowInfo prefixes every account message with the escaped account number, or with
				// no number when it is empty. The result goes into Text as HTML, which is why user
				// values are escaped.
				string rowInfo = "Рахунок<span class=\"fw-semibold\">" + ((string.IsNullOrEmpty(account.AccountNumber.Value) ? string.Empty : (" " + SecurityElement.Escape(account.AccountNumber.Value))) ?? "") + "</span>.";
				// protocolErrors belongs to this iteration only, so no two threads share a List.
				// It is handed to the bag only at the end of the iteration.
				List<ProtocolError> protocolErrors = new List<ProtocolError>();
				// Account messages use ProtocolTab 2, institution messages 1 and header messages
				// 0. Within the account messages, MainTabId, SubTabId and SubSubTabId vary by
				// field group: 0 for DocSpec and number fields, 1 for holder data and 2 for the
				// balance.
				if (!account.DocSpec.DocTypeIndic.HasValue)
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Не вибрано жодного типу даних про рахунок.",
						ValidationText = "Поле \"Тип даних про рахунок\" необхідно заповнити.",
						DivId = "AccountDocTypeIndicErrorDiv",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// OECD0 is refused for every account whatever the message type, so the
				// compatibility rule further down never needs to allow it.
				if (account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD0)
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Тип даних інформації про рахунок не може вказувати на повторне надсилання даних",
						ValidationText = "Тип даних інформації про рахунок не може вказувати на повторне надсилання даних.",
						DivId = "AccountDocTypeIndicErrorDiv",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// An OECD2 correction is refused when the account is marked undocumented now, or
				// when the record it corrects was accepted as undocumented.
				if (account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD2 && (account.AccountNumber.UndocumentedAccount || acceptedUndocumentedAccsDocRefIds.Contains(account.DocSpec.CorrDocRefId)))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Незадокументований рахунок не можна скоригувати",
						ValidationText = "Незадокументований рахунок не можна скоригувати.",
						DivId = "AccountDocTypeIndicErrorDiv",
						MainTabId = 0,
						AccountId = account.Id,
						ErrorCode = "98103"
					});
				}
				// When the institution block is OECD3 (deleted), no account may carry new (OECD1)
				// or corrected (OECD2) data in the same report.
				if (report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD3 && (account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD1 || account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD2))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Неможливо видалити дані підзвітної фінансової установи, якщо уточнюючий Звіт містить нові або скориговані дані звітів про рахунки",
						ValidationText = "Неможливо видалити дані підзвітної фінансової установи, якщо уточнюючий Звіт містить нові або скориговані дані звітів про рахунки.",
						DivId = "AccountDocTypeIndicErrorDiv",
						MainTabId = 0,
						AccountId = account.Id,
						ErrorCode = "80009_2"
					});
				}
				// The account DocTypeIndic must fit the message type: CRS701 allows only OECD1,
				// and CRS702 allows OECD2 or OECD3. A missing DocTypeIndic is reported separately
				// above.
				if (report.MessageTypeIndic == CrsMessageTypeIndic.CRS701 && account.DocSpec.DocTypeIndic.HasValue && account.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD1)
				{
					// The if/else if means at most one compatibility error per account. A CRS703
					// report gets no account compatibility check here, since a nil report with
					// accounts is already refused at header level.
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Тип звіту (" + report.MessageTypeIndicText + ") та тип даних звіту про рахунок несумісні.",
						ValidationText = "Тип звіту (" + report.MessageTypeIndicText + ") та тип даних звіту про рахунок несумісні.",
						DivId = "AccountDocTypeIndicErrorDiv",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				else if (report.MessageTypeIndic == CrsMessageTypeIndic.CRS702 && account.DocSpec.DocTypeIndic.HasValue && account.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD2 && account.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD3)
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Тип звіту (" + report.MessageTypeIndicText + ") та тип даних звіту про рахунок несумісні.",
						ValidationText = "Тип звіту (" + report.MessageTypeIndicText + ") та тип даних звіту про рахунок несумісні.",
						DivId = "AccountDocTypeIndicErrorDiv",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				if (string.IsNullOrEmpty(account.AccountNumber.Value))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Не вказаний номер рахунку.",
						ValidationText = "Поле \"Номер рахунку\" необхідно заповнити.",
						Name = "AccountNumber.Value",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// Example: "UA12ABC" has 7 characters, starts with the UA member name and has an
				// alphanumeric rest, so it passes. "UA" alone is too short, a 33-character value
				// is too long, and "ua12ABC" fails because the lower-case prefix is not a member
				// name.
				if (account.AccountNumber.AcctNumberTypeValue == CrsAcctNumberType.OECD601 && !string.IsNullOrEmpty(account.AccountNumber.Value))
				{
					bool hasError2 = false;
					// This is a shape check only, with no IBAN checksum. The value must have 3 to
					// 32 characters, the first two must name a CrsCountryCode member, and the rest
					// must be alphanumeric. Enum.IsDefined compares case-sensitively with member
					// names.
					if (account.AccountNumber.Value.Length > 32 || account.AccountNumber.Value.Length <= 2)
					{
						hasError2 = true;
					}
					else
					{
						string countryCode = account.AccountNumber.Value.Substring(0, 2);
						if (!Enum.IsDefined(typeof(CrsCountryCode), countryCode))
						{
							hasError2 = true;
						}
						else
						{
							string nationalNumber = account.AccountNumber.Value[2..];
							if (!Regex.IsMatch(nationalNumber, "^[A-Za-z0-9]+$"))
							{
								hasError2 = true;
							}
						}
					}
					if (hasError2)
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 2,
							Text = rowInfo + " Номер рахунку не відповідає структурі IBAN",
							ValidationText = "Номер рахунку не відповідає структурі IBAN.",
							Name = "AccountNumber.Value",
							MainTabId = 0,
							AccountId = account.Id,
							ErrorCode = "60000"
						});
					}
				}
				// Example: "UA1234567890" passes, with 9 alphanumerics and a final digit after UA.
				// "UA123456789X" fails on the last character, and an 11- or 13-character value
				// fails on length.
				if (account.AccountNumber.AcctNumberTypeValue == CrsAcctNumberType.OECD603 && !string.IsNullOrEmpty(account.AccountNumber.Value))
				{
					bool hasError3 = false;
					// An ISIN here is exactly 12 characters: a CrsCountryCode name, then 9
					// alphanumerics and a final digit. The regex applies to the 10 characters
					// after the country code.
					if (account.AccountNumber.Value.Length != 12)
					{
						hasError3 = true;
					}
					else
					{
						string countryCode = account.AccountNumber.Value.Substring(0, 2);
						if (!Enum.IsDefined(typeof(CrsCountryCode), countryCode))
						{
							hasError3 = true;
						}
						else
						{
							string inn = account.AccountNumber.Value[2..];
							if (!Regex.IsMatch(inn, "^[A-Za-z0-9]{9}\\d+$"))
							{
								hasError3 = true;
							}
						}
					}
					if (hasError3)
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 2,
							Text = rowInfo + " Номер рахунку не відповідає структурі ISIN",
							ValidationText = "Номер рахунку не відповідає структурі ISIN.",
							Name = "AccountNumber.Value",
							MainTabId = 0,
							AccountId = account.Id,
							ErrorCode = "60001"
						});
					}
				}
				// The symbol and Latin checks on the account number run even when it is empty,
				// after the required-number error above.
				if (!ValidateForProhibitedSymbols(account.AccountNumber.Value))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Поле \"Номер рахунку\" містить заборонені символи.",
						ValidationText = "Поле \"Номер рахунку\" містить заборонені символи.",
						Name = "AccountNumber.Value",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				if (!ValidateForLatin(account.AccountNumber.Value))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Поле \"Номер рахунку\" заповнено не на латиниці.",
						ValidationText = "Поле \"Номер рахунку\" заповнено не на латиниці.",
						Name = "AccountNumber.Value",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// An undocumented account must belong to an individual. IsJur set to true together
				// with the UndocumentedAccount flag gives this error.
				if (account.AccountNumber.UndocumentedAccount && account.IsJur)
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Для незадокументованих рахунків власником рахунку має бути фізична особа",
						ValidationText = "Для незадокументованих рахунків власником рахунку має бути фізична особа.",
						DivId = "AccountDocTypesErrorDiv",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// From here the account DocRefId is checked for presence, format against
				// docRefIdPattern, uniqueness within the report and against stored records, and
				// prohibited symbols. No Latin-letter check is run on it.
				if (string.IsNullOrEmpty(account.DocSpec.DocRefId))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Поле \"Унікальний ідентифікатор блоку даних\" необхідно заповнити.",
						ValidationText = "Поле \"Унікальний ідентифікатор блоку даних\" необхідно заповнити.",
						Name = "DocSpec.DocRefId",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// This uses the same pattern as the institution DocRefId, so every account id must
				// also start with "UA-<SendingCompanyIN>-".
				if (!string.IsNullOrEmpty(account.DocSpec.DocRefId) && !Regex.Match(account.DocSpec.DocRefId, docRefIdPattern).Success)
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Унікальний ідентифікатор блоку даних звіту про рахунок " + SecurityElement.Escape(account.DocSpec.DocRefId) + " не відповідає встановленому формату.",
						ValidationText = "Унікальний ідентифікатор блоку даних звіту про рахунок не відповідає встановленому формату.",
						Name = "DocSpec.DocRefId",
						MainTabId = 0,
						AccountId = account.Id,
						ErrorCode = "80001_1"
					});
				}
				// Duplicate DocRefIds inside one report are found by comparing references, so each
				// of the duplicate accounts gets its own message. This scan runs over all accounts
				// for each account, which grows quadratically with the number of accounts.
				if (!string.IsNullOrEmpty(account.DocSpec.DocRefId) && report.ReportInfos[0].AccountReports.Any((CrsAccountReportDataModel a) => !ReferenceEquals(a, account) && !string.IsNullOrEmpty(a.DocSpec.DocRefId) && string.Equals(a.DocSpec.DocRefId, account.DocSpec.DocRefId)))
				{
					// Example: accounts 1 and 2 that both have DocRefId D each get this message. A
					// third account with D only as its CorrDocRefId does not, because only
					// DocRefIds are compared here.
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Неунікальні ідентифікатори блоків даних звітів про рахунок " + SecurityElement.Escape(account.DocSpec.DocRefId) + "  в рамках одного Звіту.",
						ValidationText = "Неунікальні ідентифікатори блоків даних звітів про рахунок в рамках одного Звіту.",
						Name = "DocSpec.DocRefId",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// There is no OECD0 exemption here, but OECD0 accounts are already refused above.
				// Even an OECD2 correction must carry a DocRefId that is not yet stored in any
				// accepted report.
				if (!string.IsNullOrEmpty(account.DocSpec.DocRefId) && acceptedDocRefIds.Contains(account.DocSpec.DocRefId))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Неунікальний ідентифікатор блоку даних звіту про рахунок у поданих Звітах",
						ValidationText = "Неунікальний ідентифікатор блоку даних звіту про рахунок у поданих Звітах.",
						Name = "DocSpec.DocRefId",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				if (!ValidateForProhibitedSymbols(account.DocSpec.DocRefId))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Поле \"Унікальний ідентифікатор блоку даних\" містить заборонені символи.",
						ValidationText = "Поле \"Унікальний ідентифікатор блоку даних\" містить заборонені символи.",
						Name = "DocSpec.DocRefId",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// OECD1 must not carry a CorrDocRefId, and OECD2 or OECD3 must carry one. OECD0 is
				// left out of this pair because it already failed above.
				if (account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD1 && !string.IsNullOrEmpty(account.DocSpec.CorrDocRefId))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Унікальний ідентифікатор попереднього блоку даних не можна використовувати для нових даних (OECD1) звіту про рахунок",
						ValidationText = "Унікальний ідентифікатор попереднього блоку даних не можна використовувати для нових даних (OECD1) звіту про рахунок.",
						Name = "DocSpec.CorrDocRefId",
						MainTabId = 0,
						AccountId = account.Id,
						ErrorCode = "80004_2"
					});
				}
				if ((account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD2 || account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD3) && string.IsNullOrEmpty(account.DocSpec.CorrDocRefId))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Не вказано унікальний ідентифікатор попереднього блоку даних для скоригованих або видалених даних звіту про рахунок",
						ValidationText = "Не вказано унікальний ідентифікатор попереднього блоку даних для скоригованих або видалених даних звіту про рахунок.",
						Name = "DocSpec.CorrDocRefId",
						MainTabId = 0,
						AccountId = account.Id,
						ErrorCode = "80005_2"
					});
				}
				// The same duplicate rule is applied to CorrDocRefId: two records in one report
				// must not correct or delete the same earlier record.
				if (!string.IsNullOrEmpty(account.DocSpec.CorrDocRefId) && report.ReportInfos[0].AccountReports.Any((CrsAccountReportDataModel a) => !ReferenceEquals(a, account) && !string.IsNullOrEmpty(a.DocSpec.CorrDocRefId) && a.DocSpec.CorrDocRefId.Equals(account.DocSpec.CorrDocRefId)))
				{
					// Example: two accounts that both have CorrDocRefId C each get this message,
					// so the user sees both rows that point at the same earlier record.
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Унікальний ідентифікатор попереднього блоку даних у скоригованих або видалених даних звіту про рахунок повторюється в Звіті.",
						ValidationText = "Унікальний ідентифікатор попереднього блоку даних у скоригованих або видалених даних звіту про рахунок повторюється в Звіті.",
						Name = "DocSpec.CorrDocRefId",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// This runs on an empty CorrDocRefId too, while the Latin check further down runs
				// only when the field is filled.
				if (!ValidateForProhibitedSymbols(account.DocSpec.CorrDocRefId))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Поле \"Унікальний ідентифікатор попереднього блоку даних\" містить заборонені символи.",
						ValidationText = "Поле \"Унікальний ідентифікатор попереднього блоку даних\" містить заборонені символи.",
						Name = "DocSpec.CorrDocRefId",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// A correction is only a warning, not an error, when its CorrDocRefId is not an
				// accepted DocRefId or has already been used as a CorrDocRefId. In the second case
				// a later version of the record already exists.
				if (!string.IsNullOrEmpty(account.DocSpec.CorrDocRefId) && (!acceptedDocRefIds.Contains(account.DocSpec.CorrDocRefId) || acceptedCorrDocRefIds.Contains(account.DocSpec.CorrDocRefId)))
				{
					// When no accepted account records exist yet for this sender, both lists are
					// empty, so every non-empty CorrDocRefId gets this warning.
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Warning,
						ProtocolTab = 2,
						Text = rowInfo + " Унікальний ідентифікатор попереднього блоку даних для скоригованих або видалених даних звіту про рахунок не вказує на останню прийняту версію цього запису.",
						ValidationText = "<span class=\"text-yellow\">Унікальний ідентифікатор попереднього блоку даних для скоригованих або видалених даних звіту про рахунок не вказує на останню прийняту версію цього запису.</span>",
						Name = "DocSpec.CorrDocRefId",
						MainTabId = 0,
						SubTabId = 0,
						AccountId = account.Id,
						ErrorCode = "80002_1"
					});
				}
				if (!string.IsNullOrEmpty(account.DocSpec.CorrDocRefId) && !ValidateForLatin(account.DocSpec.CorrDocRefId))
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Поле \"Унікальний ідентифікатор попереднього блоку даних\" заповнено не на латиниці.",
						ValidationText = "Поле \"Унікальний ідентифікатор попереднього блоку даних\" заповнено не на латиниці.",
						Name = "DocSpec.CorrDocRefId",
						MainTabId = 0,
						AccountId = account.Id
					});
				}
				// Only a present AccountBalance whose Value is null gets this error. A null
				// AccountBalance is not reported by this rule.
				if (account.AccountBalance != null && !account.AccountBalance.Value.HasValue)
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Залишок на рахунку не заповнено.",
						ValidationText = "Поле \"Залишок на рахунку\" не заповнено.",
						Name = "AccountBalance.Value",
						MainTabId = 2,
						AccountId = account.Id
					});
				}
				// AccountBalance is read here without a null check, unlike the check above, so a
				// closed account with no balance object would throw and fail the whole check. Note
				// also that a balance with no Value is treated as not zero.
				if (account.AccountNumber.ClosedAccountSpecified && account.AccountNumber.ClosedAccount && account.AccountBalance.Value != 0m)
				{
					// Example: a closed account with ClosedAccountSpecified set and a balance of 0
					// passes, and a balance of 5 fails. Both flags must be true, so ClosedAccount
					// true with ClosedAccountSpecified false is not checked.
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Рахунок закритий, але залишок на рахунку не дорівнює нулю.",
						ValidationText = "Рахунок закритий, але залишок на рахунку не дорівнює нулю.",
						Name = "AccountBalance.Value",
						MainTabId = 2,
						AccountId = account.Id,
						ErrorCode = "60003"
					});
				}
				// Only the presence of the currency code is checked. Its value is not compared
				// with any list.
				if (!account.AccountBalance.CurrCodeValue.HasValue)
				{
					protocolErrors.Add(new ProtocolError
					{
						Type = ProtocolErrorType.Error,
						ProtocolTab = 2,
						Text = rowInfo + " Не вказаний код валюти залишку на рахунку.",
						ValidationText = "Поле \"Код валюти\" необхідно заповнити.",
						Name = "AccountBalance.CurrCodeValue",
						MainTabId = 2,
						AccountId = account.Id
					});
				}
				// The holder branch is chosen by IsJur alone. True checks Organisation and its
				// controlling persons, false checks Individual, and the other holder object is not
				// read.
				if (account.IsJur)
				{
					// A null Name list skips all organisation name checks. An empty list adds no
					// message in this branch.
					if (account.Organisation.Name != null)
					{
						for (int numName = 0; numName < account.Organisation.Name.Count; numName++)
						{
							if (string.IsNullOrEmpty(account.Organisation.Name[numName].Value))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Не вказано найменування {numName + 1} в організації - власника рахунку.",
									ValidationText = $"Поле \"Найменування {numName + 1}\" необхідно заповнити.",
									Name = $"Organisation.Name[{numName}].Value",
									MainTabId = 1,
									SubTabId = 0,
									AccountId = account.Id
								});
							}
							if (!ValidateForProhibitedSymbols(account.Organisation.Name[numName].Value))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Поле \"Найменування організації\" {numName + 1} містить заборонені символи.",
									ValidationText = "Поле \"Найменування організації\" містить заборонені символи.",
									Name = $"Organisation.Name[{numName}].Value",
									MainTabId = 1,
									SubTabId = 0,
									AccountId = account.Id
								});
							}
							if (!ValidateForLatin(account.Organisation.Name[numName].Value))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Поле \"Найменування\" {numName + 1} заповнено не на латиниці.",
									ValidationText = "Поле \"Найменування організації\" в заповнено не на латиниці.",
									Name = $"Organisation.Name[{numName}].Value",
									MainTabId = 1,
									SubTabId = 0,
									AccountId = account.Id
								});
							}
						}
					}
					// Each organisation identification number goes through symbol, presence,
					// structure, Latin, INType and issuing-country checks. A null In list skips
					// all of them.
					if (account.Organisation.In != null)
					{
						for (int numIn = 0; numIn < account.Organisation.In.Count; numIn++)
						{
							if (!ValidateForProhibitedSymbols(account.Organisation.In[numIn].Value))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = rowInfo + " Ідентифікаційний номер " + SecurityElement.Escape(account.Organisation.In[numIn].Value) + " організації - власника рахунку містить заборонені символи.",
									ValidationText = "Поле \"Ідентифікаційний номер\" містить заборонені символи.",
									Name = $"Organisation.In[{numIn}].Value",
									MainTabId = 1,
									SubTabId = 0,
									SubSubTabId = 2,
									IsJur = true,
									AccountId = account.Id
								});
							}
							// Only the first organisation name is used for the text. It is escaped
							// because it goes into Text, and an empty or null Name list leaves it
							// blank.
							if (string.IsNullOrEmpty(account.Organisation.In[numIn].Value))
							{
								string orgName = string.Empty;
								if (account.Organisation.Name != null && account.Organisation.Name.Count > 0)
								{
									orgName = SecurityElement.Escape(account.Organisation.Name[0].Value);
								}
								// An organisation IN with no value is an error when an issuing
								// country is set, and otherwise only a warning.
								if (account.Organisation.In[numIn].IssuedBy.HasValue)
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = $"{rowInfo} Не вказано ідентифікаційний номер №{numIn + 1} організації - власника рахунку {orgName}.",
										ValidationText = "Не вказано ідентифікаційний номер.",
										Name = $"Organisation.In[{numIn}].Value",
										MainTabId = 1,
										SubTabId = 0,
										SubSubTabId = 2,
										IsJur = true,
										AccountId = account.Id,
										ErrorCode = "98127"
									});
								}
								else
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Warning,
										ProtocolTab = 2,
										Text = $"{rowInfo} Не вказано ідентифікаційний номер №{numIn + 1} організації - власника рахунку {orgName}.",
										ValidationText = "<span class=\"text-yellow\">Не вказано ідентифікаційний номер.</span>",
										Name = $"Organisation.In[{numIn}].Value",
										MainTabId = 1,
										SubTabId = 0,
										SubSubTabId = 2,
										IsJur = true,
										AccountId = account.Id
									});
								}
							}
							// A failed structure check of an IN or TIN gives a warning, not an
							// error.
							if (!IsInFormatValid(account.Organisation.In[numIn]))
							{
								// IsInFormatValid receives the whole InType, not only its value.
								// It runs even when the value is empty, so an empty number can get
								// this warning as well as the missing-number message above.
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Warning,
									ProtocolTab = 2,
									Text = rowInfo + " Ідентифікаційний номер " + SecurityElement.Escape(account.Organisation.In[numIn].Value) + " організації - власника рахунку не відповідає структурі.",
									ValidationText = "<span class=\"text-yellow\">Ідентифікаційний номер не відповідає структурі.</span>",
									Name = $"Organisation.In[{numIn}].Value",
									MainTabId = 1,
									SubTabId = 0,
									SubSubTabId = 2,
									IsJur = true,
									AccountId = account.Id,
									ErrorCode = "98108"
								});
							}
							if (!ValidateForLatin(account.Organisation.In[numIn].Value))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Ідентифікаційний номер №{numIn + 1} у організації - власника рахунку заповнено не на латиниці.",
									ValidationText = "Поле \"Ідентифікаційний номер\" заповнено не на латиниці.",
									Name = $"Organisation.In[{numIn}].Value",
									MainTabId = 1,
									SubTabId = 0,
									SubSubTabId = 2,
									IsJur = true,
									AccountId = account.Id
								});
							}
							if (!ValidateForProhibitedSymbols(account.Organisation.In[numIn].INType))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Тип ідентифікаційного номера №{numIn + 1} організації - власника рахунку містить заборонені символи.",
									ValidationText = "Поле \"Тип ідентифікаційного номера\" містить заборонені символи.",
									Name = $"Organisation.In[{numIn}].INType",
									MainTabId = 1,
									SubTabId = 0,
									SubSubTabId = 2,
									IsJur = true,
									AccountId = account.Id
								});
							}
							if (!ValidateForLatin(account.Organisation.In[numIn].INType))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Тип ідентифікаційного номера №{numIn + 1} організації - власника рахунку заповнено не на латиниці.",
									ValidationText = "Поле \"Тип ідентифікаційного номера\" заповнено не на латиниці.",
									Name = $"Organisation.In[{numIn}].INType",
									MainTabId = 1,
									SubTabId = 0,
									SubSubTabId = 2,
									IsJur = true,
									AccountId = account.Id
								});
							}
							// Together with the missing-number rule above, each IN falls into one
							// case. Empty with a country is an error, empty without a country is a
							// warning, filled without a country is this warning, and filled with a
							// country gives none of these.
							if (!string.IsNullOrWhiteSpace(account.Organisation.In[numIn].Value) && !account.Organisation.In[numIn].IssuedBy.HasValue)
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Warning,
									ProtocolTab = 2,
									Text = rowInfo + " Не вказано код країни, яка видала ідентифікаційний номер організації - власнику рахунку.",
									ValidationText = "<span class=\"text-yellow\">Не вказано код країни, яка видала ідентифікаційний номер організації - власнику рахунку.</span>",
									IsJur = true,
									Name = $"Organisation.In[{numIn}].IssuedBy",
									AccountId = account.Id,
									MainTabId = 1,
									SubTabId = 0,
									SubSubTabId = 2
								});
							}
						}
					}
					// An organisation of type CRS102/CRS103 with no controlling persons only gets
					// a warning when none of its residence countries is in HBMCAACRSCOUNTRIES. The
					// match is made on the enum name as text.
					if ((account.AcctHolderType == CrsAcctHolderType.CRS102 || account.AcctHolderType == CrsAcctHolderType.CRS103) && (account.ControllingPerson == null || account.ControllingPerson.Count == 0) && (account.Organisation.ResCountryCode == null || !account.Organisation.ResCountryCode.IntersectBy(mcaaCrsCountries, (CrsCountryCode c) => c.ToString()).Any()))
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Warning,
							ProtocolTab = 2,
							Text = rowInfo + " В резидентстві організації - власника рахунку не вказано жодної країни з якою виконується обмін інформацією про підзвітні рахунки.",
							ValidationText = "<span class=\"text-yellow\">В резидентстві організації - власника рахунку не вказано жодної країни з якою виконується обмін інформацією про підзвітні рахунки.</span>",
							Name = "JurResCountryCode",
							MainTabId = 1,
							IsJur = true,
							SubTabId = 0,
							SubSubTabId = 1,
							AccountId = account.Id,
							ErrorCode = "JurResCodeNotMCAA"
						});
					}
					if (account.Organisation.Address != null)
					{
						// account.Id and a text prefix built from rowInfo are passed along with
						// the organisation address. A null Address skips the call, so no address
						// messages are added.
						List<ProtocolError> addressProtocolErrors2 = ValidateAddress(account.Organisation.Address, "Organisation", 2, isJur: true, 1, 0, 3, account.Id, rowInfo + " Адреса юридичної особи. ");
						protocolErrors.AddRange(addressProtocolErrors2);
					}
					// A missing AcctHolderType makes every CRS101, CRS102 and CRS103 rule below
					// false, so this error is the only holder-type message in that case.
					if (!account.AcctHolderType.HasValue)
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 2,
							Text = rowInfo + " Не вибрано жодної ознаки організації власника рахунку для юридичної особи.",
							ValidationText = "Поле \"Ознака організації власника рахунку\" необхідно заповнити.",
							DivId = "AccountAcctHolderTypeErrorDiv",
							MainTabId = 1,
							IsJur = true,
							SubTabId = 0,
							SubSubTabId = 0,
							AccountId = account.Id
						});
					}
					// This is the reverse of the CRS101 rule below. CRS102 and CRS103 must have no
					// controlling persons, while CRS101 must have at least one.
					if ((account.AcctHolderType == CrsAcctHolderType.CRS102 || account.AcctHolderType == CrsAcctHolderType.CRS103) && account.ControllingPerson != null && account.ControllingPerson.Count > 0)
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 2,
							Text = rowInfo + " Для власника рахунку - організації з ознакою CRS102 або CRS103 не повинні вказуватись дані контролюючої особи",
							ValidationText = "Для власника рахунку - організації з ознакою CRS102 або CRS103 не повинні вказуватись дані контролюючої особи.",
							DivId = "AccountCtrlPersonsErrorDiv",
							MainTabId = 1,
							IsJur = true,
							SubTabId = 1,
							AccountId = account.Id,
							ErrorCode = "60005"
						});
					}
					if (account.AcctHolderType == CrsAcctHolderType.CRS101)
					{
						if (account.ControllingPerson == null || account.ControllingPerson.Count == 0)
						{
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = rowInfo + " Для власника рахунку - організації з ознакою CRS101 необхідно вказати контролюючу особу",
								ValidationText = "Для власника рахунку - організації з ознакою CRS101 необхідно вказати контролюючу особу.",
								DivId = "AccountCtrlPersonsEmptyErrorDiv",
								MainTabId = 1,
								IsJur = true,
								SubTabId = 1,
								AccountId = account.Id,
								ErrorCode = "60006"
							});
						}
					}
					if (account.ControllingPerson != null)
					{
						// For a passive organisation (CRS101) in new or corrected data, every
						// controlling person must share each exchange-partner residence of the
						// organisation. An error is raised only when the report has no matching
						// CRS103 record for the same account and organisation.
						if ((report.MessageTypeIndic == CrsMessageTypeIndic.CRS701 || (report.MessageTypeIndic == CrsMessageTypeIndic.CRS702 && account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD2)) && account.AcctHolderType == CrsAcctHolderType.CRS101)
						{
							// Example: exchange countries {A, B} and organisation residences {B,
							// C} give orgCountries {B}. A controlling person resident only in C
							// leaves B unmatched and starts the search below. A person resident in
							// B and C does not.
							List<CrsCountryCode> orgCountries = countriesExchangeCodes.Intersect(account.Organisation.ResCountryCode).ToList();
							if (orgCountries.Any() && account.ControllingPerson.Exists((ControllingPerson cp) => orgCountries.Except(cp.Individual.ResCountryCode).Any()))
							{
								// The search looks for another record in this report with the same
								// account number and flags, holder type CRS103 and an equal
								// organisation by EqualityHelper.OrganisationEquals. The current
								// account is CRS101, so it can never match itself.
								CrsAccountReportDataModel sameAccount = report.ReportInfos[0].AccountReports.Find((CrsAccountReportDataModel acc2) => acc2.AccountNumber.Value == account.AccountNumber.Value && acc2.AccountNumber.AcctNumberTypeValue == account.AccountNumber.AcctNumberTypeValue && acc2.AccountNumber.UndocumentedAccount == account.AccountNumber.UndocumentedAccount && acc2.AccountNumber.ClosedAccount == account.AccountNumber.ClosedAccount && acc2.AccountNumber.DormantAccount == account.AccountNumber.DormantAccount && acc2.IsJur && acc2.AcctHolderType == CrsAcctHolderType.CRS103 && EqualityHelper.OrganisationEquals(acc2.Organisation, account.Organisation));
								if (sameAccount == null)
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = rowInfo + " Власник Рахунку (Пасивна НФО) та Контролююча Особа мають резидентства різних Підзвітних Юрисдикцій, але інформацію про них було подано в одному звіті про рахунок.",
										ValidationText = "Власник Рахунку (Пасивна НФО) та Контролююча Особа мають резидентства різних Підзвітних Юрисдикцій, але інформацію про них було подано в одному звіті про рахунок.",
										DivId = "AccountAcctHolderTypeErrorDiv",
										MainTabId = 1,
										IsJur = true,
										SubTabId = 0,
										SubSubTabId = 0,
										AccountId = account.Id,
										ErrorCode = "60006_1"
									});
								}
							}
						}
						// Each controlling person is checked in turn. The index num goes into
						// field paths such as ControllingPerson[0] and into CtrlPersonId, while
						// the visible text numbers persons from 1.
						for (int num = 0; num < account.ControllingPerson.Count; num++)
						{
							ControllingPerson ctrl = account.ControllingPerson[num];
							// This fires only when ResCountryCode exists and is empty. A null list
							// gives neither this error nor the exchange-country warning below.
							if (ctrl.Individual.ResCountryCode != null && ctrl.Individual.ResCountryCode.Count == 0)
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Не вибрана жодна країна резидентства контролюючої особи №{num + 1}.",
									ValidationText = "Поле \"Код країни резиденства\" необхідно заповнити.",
									Name = $"CtrlPersonResCountryCode[{num}]",
									MainTabId = 1,
									SubTabId = 1,
									SubSubTabId = 2,
									AccountId = account.Id,
									CtrlPersonId = num
								});
							}
							// Countries are matched by enum name against the stored strings. A
							// residence list that exists but is empty therefore also gets this
							// warning, next to the required-field error above.
							if (ctrl.Individual.ResCountryCode != null && !ctrl.Individual.ResCountryCode.IntersectBy(mcaaCrsCountries, (CrsCountryCode c) => c.ToString()).Any())
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Warning,
									ProtocolTab = 2,
									Text = $"{rowInfo} В резидентстві контролюючої особи №{num + 1} не вказано жодної країни з якою виконується обмін інформацією про підзвітні рахунки.",
									ValidationText = "<span class=\"text-yellow\">В резидентстві контролюючої особи не вказано жодної країни з якою виконується обмін інформацією про підзвітні рахунки.</span>",
									Name = $"CtrlPersonResCountryCode[{num}]",
									MainTabId = 1,
									SubTabId = 1,
									SubSubTabId = 2,
									IsJur = true,
									AccountId = account.Id,
									CtrlPersonId = num,
									ErrorCode = "KoResCodeNotMCAA"
								});
							}
							// For CRS101 in new or corrected data, all controlling persons of one
							// account must have the same set of residence countries. The sets are
							// compared in both directions with Except, so order and duplicates do
							// not matter.
							if ((report.MessageTypeIndic == CrsMessageTypeIndic.CRS701 || (report.MessageTypeIndic == CrsMessageTypeIndic.CRS702 && account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD2)) && account.IsJur && account.AcctHolderType == CrsAcctHolderType.CRS101 && account.ControllingPerson.Count > 1 && account.ControllingPerson.Exists((ControllingPerson p) => p.Individual.ResCountryCode.Except(ctrl.Individual.ResCountryCode).Any() || ctrl.Individual.ResCountryCode.Except(p.Individual.ResCountryCode).Any()))
							{
								// Example: persons with residences {A} and {A, B} both get this
								// error, since each set lacks an element of the other. Two persons
								// with {A, B} and {B, A} pass.
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Контролююча особа №{num + 1}. В одному звіті про рахунок  вказано інформацію про Контролюючих Осіб, що мають податкові резидентства різних Підзвітних Юрисдикцій.",
									ValidationText = "В одному звіті про рахунок  вказано інформацію про Контролюючих Осіб, що мають податкові резидентства різних Підзвітних Юрисдикцій",
									Name = $"CtrlPersonResCountryCode[{num}]",
									MainTabId = 1,
									SubTabId = 1,
									SubSubTabId = 2,
									IsJur = true,
									AccountId = account.Id,
									CtrlPersonId = num,
									ErrorCode = "60006_2"
								});
							}
							if (ctrl.Individual.Tin.Count > 0)
							{
								// Each TIN of the controlling person is checked for symbols,
								// presence, structure, Latin letters and issuing country. The
								// index numTIN2 goes into the field path.
								for (int numTIN2 = 0; numTIN2 < ctrl.Individual.Tin.Count; numTIN2++)
								{
									Tin TIN2 = ctrl.Individual.Tin[numTIN2];
									if (!ValidateForProhibitedSymbols(TIN2.Value))
									{
										protocolErrors.Add(new ProtocolError
										{
											Type = ProtocolErrorType.Error,
											ProtocolTab = 2,
											Text = $"{rowInfo} Ідентифікаційний номер {SecurityElement.Escape(account.ControllingPerson[num].Individual.Tin[numTIN2].Value)} контролюючої особи №{num + 1} містить заборонені символи.",
											ValidationText = "Поле \"Ідентифікаційний номер\" містить заборонені символи.",
											Name = $"ControllingPerson[{num}].Individual.Tin[{numTIN2}].Value",
											MainTabId = 1,
											SubTabId = 1,
											SubSubTabId = 3,
											AccountId = account.Id,
											IsJur = true,
											CtrlPersonId = num
										});
									}
									// Whitespace-only counts as empty here, so a TIN made of
									// spaces is treated as missing.
									if (string.IsNullOrWhiteSpace(TIN2.Value))
									{
										// An empty TIN is an error when an issuing country is
										// given, and only a warning when none is. The same rule is
										// used for organisation INs and individual TINs.
										if (TIN2.IssuedBy.HasValue)
										{
											protocolErrors.Add(new ProtocolError
											{
												Type = ProtocolErrorType.Error,
												ProtocolTab = 2,
												Text = $"{rowInfo} Не вказано ідентифікаційний номер контролюючої особи №{num + 1}",
												ValidationText = $"Не вказано ідентифікаційний номер контролюючої особи №{num + 1}.",
												Name = $"ControllingPerson[{num}].Individual.Tin[{numTIN2}].Value",
												MainTabId = 1,
												SubTabId = 1,
												SubSubTabId = 3,
												AccountId = account.Id,
												IsJur = true,
												CtrlPersonId = num,
												ErrorCode = "98132"
											});
										}
										else
										{
											protocolErrors.Add(new ProtocolError
											{
												Type = ProtocolErrorType.Warning,
												ProtocolTab = 2,
												Text = $"{rowInfo} Не вказано ідентифікаційний номер контролюючої особи №{num + 1}",
												ValidationText = $"<span class=\"text-yellow\">Не вказано ідентифікаційний номер контролюючої особи №{num + 1}.</span>",
												Name = $"ControllingPerson[{num}].Individual.Tin[{numTIN2}].Value",
												MainTabId = 1,
												SubTabId = 1,
												SubSubTabId = 3,
												AccountId = account.Id,
												IsJur = true,
												CtrlPersonId = num
											});
										}
									}
									// IsTinFormatValid receives the whole Tin and runs even when
									// the value is empty. An empty TIN can therefore get this
									// warning as well as the missing-number message.
									if (!IsTinFormatValid(account.ControllingPerson[num].Individual.Tin[numTIN2]))
									{
										protocolErrors.Add(new ProtocolError
										{
											Type = ProtocolErrorType.Warning,
											ProtocolTab = 2,
											Text = $"{rowInfo} Ідентифікаційний номер {SecurityElement.Escape(account.ControllingPerson[num].Individual.Tin[numTIN2].Value)} контролюючої особи №{num + 1} не відповідає структурі.",
											ValidationText = "<span class=\"text-yellow\">Ідентифікаційний номер не відповідає структурі.</span>",
											Name = $"ControllingPerson[{num}].Individual.Tin[{numTIN2}].Value",
											MainTabId = 1,
											SubTabId = 1,
											SubSubTabId = 3,
											AccountId = account.Id,
											CtrlPersonId = num,
											ErrorCode = "98107"
										});
									}
									if (!ValidateForLatin(TIN2.Value))
									{
										protocolErrors.Add(new ProtocolError
										{
											Type = ProtocolErrorType.Error,
											ProtocolTab = 2,
											Text = $"{rowInfo} Поле \"Ідентифікаційний номер\" №{numTIN2 + 1} контролюючої особи №{num + 1} заповнено не на латиниці.",
											ValidationText = "Поле \"Ідентифікаційний номер\" заповнено не на латиниці.",
											Name = $"ControllingPerson[{num}].Individual.Tin[{numTIN2}].Value",
											MainTabId = 1,
											SubTabId = 1,
											SubSubTabId = 3,
											AccountId = account.Id,
											CtrlPersonId = num
										});
									}
									// The warning about a missing issuing country applies only to
									// a filled TIN. An empty TIN has already been reported above.
									if (string.IsNullOrWhiteSpace(TIN2.Value) || TIN2.IssuedBy.HasValue)
									{
										// continue moves on to the next TIN and skips only the
										// issuing-country warning built below.
										continue;
									}
									// Example: first name First and last name Last give "First
									// Last". Only a last name gives "Last". Only a first name
									// gives "First " with a trailing space, which is not empty, so
									// the fallback below does not apply.
									string fizName4 = string.Empty;
									if (ctrl.Individual.Name != null && ctrl.Individual.Name.Count > 0)
									{
										if (ctrl.Individual.Name[0].FirstName != null)
										{
											fizName4 = ctrl.Individual.Name[0].FirstName.Value + " ";
										}
										if (ctrl.Individual.Name[0].LastName != null)
										{
											fizName4 += ctrl.Individual.Name[0].LastName.Value;
										}
									}
									// When the person has no first or last name, the message falls
									// back to the person's 1-based index.
									if (string.IsNullOrEmpty(fizName4))
									{
										fizName4 = $"№{num + 1}";
									}
									// fizName4 is escaped because it is inserted into Text, which
									// is shown as HTML.
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Warning,
										ProtocolTab = 2,
										Text = $"{rowInfo} Не вказано код країни, яка видала ідентифікаційний номер контролюючій особі {SecurityElement.Escape(fizName4)}.",
										ValidationText = "<span class=\"text-yellow\">Не вказано код країни, яка видала ідентифікаційний номер.</span>",
										Name = $"ControllingPerson[{num}].Individual.Tin[{numTIN2}].IssuedBy",
										MainTabId = 1,
										SubTabId = 1,
										SubSubTabId = 3,
										AccountId = account.Id,
										IsJur = true,
										CtrlPersonId = num
									});
								}
							}
							if (ctrl.Individual.Address != null)
							{
								// The person's address goes to ValidateAddress with num as the
								// last argument, together with account.Id and a prefix that names
								// the person by number. A null Address skips the call.
								List<ProtocolError> addressProtocolErrors3 = ValidateAddress(ctrl.Individual.Address, $"ControllingPerson[{num}].Individual", 2, isJur: true, 1, 1, 4, account.Id, $"{rowInfo} Адреса контролюючої особи №{num + 1}. ", num);
								protocolErrors.AddRange(addressProtocolErrors3);
							}
							// A birth date must be in 1900 or later and not after ReportingPeriod.
							// With no ReportingPeriod only the lower bound is checked.
							if (ctrl.Individual.BirthInfo != null && ctrl.Individual.BirthInfo.BirthDateSpecified && (ctrl.Individual.BirthInfo.BirthDate.Year < 1900 || (report.ReportingPeriod.HasValue && ctrl.Individual.BirthInfo.BirthDate > report.ReportingPeriod.Value)))
							{
								// This dereferences LastName and FirstName without null checks,
								// unlike the name-building code above, so a missing part throws
								// and goes to the outer catch.
								string fizName5 = (account.ControllingPerson[num].Individual.Name.Any() ? (account.ControllingPerson[num].Individual.Name[0].LastName.Value + " " + account.ControllingPerson[num].Individual.Name[0].FirstName.Value) : string.Empty);
								// Example: with ReportingPeriod on 31 December of year Y, a birth
								// date on 1 January of Y+1 fails, as does any date in 1899. A
								// birth date equal to the period passes, because the test is
								// strictly later.
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = rowInfo + " Неправильна дата народження контролюючої особи " + SecurityElement.Escape(fizName5) + ".",
									ValidationText = "Дата народження має бути не раніше 1900 р. і не пізніше дати, зазначеної в елементі \"Звітний період\".",
									Name = $"ControllingPerson[{num}].Individual.BirthInfo.BirthDateValue",
									MainTabId = 1,
									IsJur = true,
									SubTabId = 1,
									SubSubTabId = 5,
									AccountId = account.Id,
									CtrlPersonId = num,
									ErrorCode = "60014_2"
								});
							}
							// Birth city, city subentity and former country name are each checked
							// for symbols and Latin letters. A null BirthInfo skips all of these.
							if (ctrl.Individual.BirthInfo != null)
							{
								if (!ValidateForProhibitedSymbols(ctrl.Individual.BirthInfo.City))
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = $"{rowInfo} Поле \"Місто народження\" контролюючої особи №{num + 1} містить заборонені символи.",
										ValidationText = "Поле \"Місто народження\" містить заборонені символи.",
										Name = $"ControllingPerson[{num}].Individual.BirthInfo.City",
										MainTabId = 1,
										IsJur = true,
										SubTabId = 1,
										SubSubTabId = 5,
										AccountId = account.Id,
										CtrlPersonId = num
									});
								}
								if (!ValidateForLatin(ctrl.Individual.BirthInfo.City))
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = $"{rowInfo} Поле \"Місто народження\" контролюючої особи №{num + 1} заповнено не на латиниці.",
										ValidationText = "Поле \"Місто народження\" заповнено не на латиниці.",
										Name = $"ControllingPerson[{num}].Individual.BirthInfo.City",
										MainTabId = 1,
										IsJur = true,
										SubTabId = 1,
										SubSubTabId = 5,
										AccountId = account.Id,
										CtrlPersonId = num
									});
								}
								if (!ValidateForProhibitedSymbols(ctrl.Individual.BirthInfo.CitySubentity))
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = $"{rowInfo} Поле \"Район міста народження\" контролюючої особи №{num + 1} містить заборонені символи.",
										ValidationText = "Поле \"Район міста народження\" містить заборонені символи.",
										Name = $"ControllingPerson[{num}].Individual.BirthInfo.CitySubentity",
										MainTabId = 1,
										IsJur = true,
										SubTabId = 1,
										SubSubTabId = 5,
										AccountId = account.Id,
										CtrlPersonId = num
									});
								}
								if (!ValidateForLatin(ctrl.Individual.BirthInfo.CitySubentity))
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = $"{rowInfo} Поле \"Район міста народження\" контролюючої особи №{num + 1} заповнено не на латиниці.",
										ValidationText = "Поле \"Район міста народження\" заповнено не на латиниці.",
										Name = $"ControllingPerson[{num}].Individual.BirthInfo.CitySubentity",
										MainTabId = 1,
										IsJur = true,
										SubTabId = 1,
										SubSubTabId = 5,
										AccountId = account.Id,
										CtrlPersonId = num
									});
								}
								// FormerCountryName is only read when CountryInfoSpecified is
								// true, so CountryInfo is not touched otherwise.
								if (ctrl.Individual.BirthInfo.CountryInfoSpecified && !ValidateForProhibitedSymbols(ctrl.Individual.BirthInfo.CountryInfo.FormerCountryName))
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = $"{rowInfo} Поле \"Попередня назва країни\" контролюючої особи №{num + 1} містить заборонені символи.",
										ValidationText = "Поле \"Попередня назва країни\" містить заборонені символи.",
										Name = $"ControllingPerson[{num}].Individual.BirthInfo.CountryInfo.FormerCountryName",
										MainTabId = 1,
										IsJur = true,
										SubTabId = 1,
										SubSubTabId = 5,
										AccountId = account.Id,
										CtrlPersonId = num
									});
								}
								if (ctrl.Individual.BirthInfo.CountryInfoSpecified && !ValidateForLatin(ctrl.Individual.BirthInfo.CountryInfo.FormerCountryName))
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = $"{rowInfo} Поле \"Попередня назва країни\" контролюючої особи №{num + 1} заповнено не на латиниці.",
										ValidationText = "Поле \"Попередня назва країни\" заповнено не на латиниці.",
										Name = $"ControllingPerson[{num}].Individual.BirthInfo.CountryInfo.FormerCountryName",
										MainTabId = 1,
										IsJur = true,
										SubTabId = 1,
										SubSubTabId = 5,
										AccountId = account.Id,
										CtrlPersonId = num
									});
								}
							}
							// An empty name list gives this error. The duplicate and
							// ValidateFizNames checks below run only for a non-empty list.
							if (ctrl.Individual.Name.Count == 0)
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Контролююча особа №{num + 1}. Не вказано жодного імені контролюючої особи.",
									ValidationText = "Необхідно вказати хоча б один блок даних про \"Ім'я\" контролюючої особи.",
									DivId = $"JurCtrlNamesErrorDiv{num}",
									MainTabId = 1,
									IsJur = true,
									SubTabId = 1,
									SubSubTabId = 1,
									AccountId = account.Id,
									CtrlPersonId = num
								});
							}
							if (ctrl.Individual.Name.Count > 0)
							{
								// Duplicate names of one person are only a warning, listing the
								// 1-based numbers returned by ValidateForDuplNames.
								List<int> cntNames2 = ValidateForDuplNames(ctrl.Individual.Name);
								// The 1-based numbers are joined with commas, for example "1,3".
								// They are escaped in Text but put unescaped into ValidationText,
								// and they hold only digits and commas.
								if (cntNames2.Count > 0)
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Warning,
										ProtocolTab = 2,
										Text = $"{rowInfo} Контролююча особа №{num + 1}. Контролюючі особи не повинні мати дублюючі імена, неунікальні імена №" + SecurityElement.Escape(string.Join(',', cntNames2)),
										ValidationText = $"<span class=\"text-yellow\">Контролююча особа №{num + 1}. Необхідно вказати різних контролюючих осіб власника рахунка, без дублюючих даних в вікні \"Ім'я\". Неунікальні імена № " + string.Join(',', cntNames2) + "</span>",
										DivId = $"JurCtrlNamesErrorDiv{num}",
										MainTabId = 1,
										IsJur = true,
										SubTabId = 1,
										SubSubTabId = 1,
										AccountId = account.Id,
										CtrlPersonId = num
									});
								}
								// isJur: true, account.Id, a prefix naming the person and num are
								// passed. The returned list of name messages is appended whole.
								List<ProtocolError> fizNamesProtocolErrors2 = ValidateFizNames(account.ControllingPerson[num].Individual.Name, 2, isJur: true, 1, 1, 1, account.Id, $"{rowInfo} Імена контролюючої особи №{num + 1}. ", num);
								protocolErrors.AddRange(fizNamesProtocolErrors2);
							}
						}
					}
				}
				else
				{
					// In the individual branch, the duplicate and ValidateFizNames checks run even
					// for an empty name list, after this error.
					if (account.Individual.Name.Count == 0)
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 2,
							Text = rowInfo + " Не вказано жодного імені фізичної особи.",
							ValidationText = "Необхідно вказати хоча б один блок даних про \"Ім'я\" фізичної особи.",
							DivId = "FizNamesErrorDiv",
							MainTabId = 1,
							IsJur = false,
							SubTabId = 0,
							SubSubTabId = 0,
							AccountId = account.Id
						});
					}
					List<int> cntNames = ValidateForDuplNames(account.Individual.Name);
					if (cntNames.Count > 0)
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Warning,
							ProtocolTab = 2,
							Text = rowInfo + " Фізичні особи не повинні мати дублюючі імена, неунікальні імена №" + SecurityElement.Escape(string.Join(',', cntNames)),
							ValidationText = "<span class=\"text-yellow\">Необхідно вказати різних фізичних осіб власника рахунка, без дублюючих даних в вікні \"Ім'я\". Неунікальні імена № " + string.Join(',', cntNames) + "</span>",
							DivId = "FizNamesErrorDiv",
							MainTabId = 1,
							IsJur = false,
							SubTabId = 0,
							SubSubTabId = 0,
							AccountId = account.Id
						});
					}
					List<ProtocolError> fizNamesProtocolErrors = ValidateFizNames(account.Individual.Name, 2, isJur: false, 1, 0, 0, account.Id, rowInfo + " Імена власника рахунка фізичної особи. ");
					protocolErrors.AddRange(fizNamesProtocolErrors);
					// An empty residence list gives this error and also the exchange-country
					// warning below, since an empty list has no match.
					if (account.Individual.ResCountryCode.Count == 0)
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 2,
							Text = rowInfo + " Не вибрана жодна країна резидентства фізичної особи.",
							ValidationText = "Поле \"Код країни резиденства\" необхідно заповнити.",
							Name = "FizResCountryCode",
							MainTabId = 1,
							IsJur = false,
							SubTabId = 0,
							SubSubTabId = 1,
							AccountId = account.Id
						});
					}
					// An undocumented individual account may list only UA as residence. An empty
					// or null list passes this rule.
					if (account.AccountNumber.UndocumentedAccount && account.Individual.ResCountryCode != null && account.Individual.ResCountryCode.Any((CrsCountryCode c) => c != CrsCountryCode.UA))
					{
						// Example: residences {UA} pass, while {UA, B} fail because B is not UA.
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Error,
							ProtocolTab = 2,
							Text = rowInfo + " Для незадокументованих рахунків код країни резиденства має бути “UA”",
							ValidationText = "Для незадокументованих рахунків код країни резиденства має бути “UA”.",
							Name = "FizResCountryCode",
							MainTabId = 1,
							SubTabId = 0,
							SubSubTabId = 1,
							IsJur = false,
							AccountId = account.Id,
							ErrorCode = "98102"
						});
					}
					// Countries are matched by enum name against HBMCAACRSCOUNTRIES, as for
					// organisations and controlling persons.
					if (account.Individual.ResCountryCode != null && !account.Individual.ResCountryCode.IntersectBy(mcaaCrsCountries, (CrsCountryCode c) => c.ToString()).Any())
					{
						protocolErrors.Add(new ProtocolError
						{
							Type = ProtocolErrorType.Warning,
							ProtocolTab = 2,
							Text = rowInfo + " В резидентстві власника рахунку - фізичної особи не вказано жодної країни з якою виконується обмін інформацією про підзвітні рахунки.",
							ValidationText = "<span class=\"text-yellow\">В резидентстві власника рахунку - фізичної особи не вказано жодної країни з якою виконується обмін інформацією про підзвітні рахунки.</span>",
							Name = "FizResCountryCode",
							MainTabId = 1,
							IsJur = false,
							SubTabId = 0,
							SubSubTabId = 1,
							AccountId = account.Id,
							ErrorCode = "FizResCodeNotMCAA"
						});
					}
					// A null Tin list skips every TIN check for the account holder.
					if (account.Individual.Tin != null)
					{
						for (int numTIN = 0; numTIN < account.Individual.Tin.Count; numTIN++)
						{
							Tin TIN = account.Individual.Tin[numTIN];
							if (!ValidateForProhibitedSymbols(TIN.Value))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = rowInfo + " Ідентифікаційний номер " + SecurityElement.Escape(account.Individual.Tin[numTIN].Value) + " фізичної особи - власника рахунку містить заборонені символи.",
									ValidationText = "Поле \"Ідентифікаційний номер\" містить заборонені символи.",
									Name = $"Individual.Tin[{numTIN}].Value",
									MainTabId = 1,
									IsJur = false,
									SubTabId = 0,
									SubSubTabId = 2,
									AccountId = account.Id
								});
							}
							if (!ValidateForLatin(TIN.Value))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Error,
									ProtocolTab = 2,
									Text = $"{rowInfo} Ідентифікаційний номер №{numTIN + 1} фізичної особи - власника рахунку заповнено не на латиниці.",
									ValidationText = "Поле \"Ідентифікаційний номер\" заповнено не на латиниці.",
									Name = $"Individual.Tin[{numTIN}].Value",
									MainTabId = 1,
									IsJur = false,
									SubTabId = 0,
									SubSubTabId = 2,
									AccountId = account.Id
								});
							}
							// The name is built first name, then last name, as for controlling
							// persons. There is no fallback to a number when it stays empty.
							if (string.IsNullOrEmpty(TIN.Value))
							{
								string fizName = string.Empty;
								if (account.Individual.Name != null && account.Individual.Name.Count > 0)
								{
									if (account.Individual.Name[0].FirstName != null)
									{
										fizName = account.Individual.Name[0].FirstName.Value + " ";
									}
									if (account.Individual.Name[0].LastName != null)
									{
										fizName += account.Individual.Name[0].LastName.Value;
									}
								}
								// This follows the same split as organisation INs. An empty TIN
								// with an issuing country is error 98121, and one without a
								// country is only a warning.
								if (TIN.IssuedBy.HasValue)
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Error,
										ProtocolTab = 2,
										Text = $"{rowInfo} Не вказано ідентифікаційний номер №{numTIN + 1} фізичної особи - власника рахунку {SecurityElement.Escape(fizName)}",
										ValidationText = "Не вказано ідентифікаційний номер.",
										Name = $"Individual.Tin[{numTIN}].Value",
										MainTabId = 1,
										IsJur = false,
										SubTabId = 0,
										SubSubTabId = 2,
										AccountId = account.Id,
										ErrorCode = "98121"
									});
								}
								else
								{
									protocolErrors.Add(new ProtocolError
									{
										Type = ProtocolErrorType.Warning,
										ProtocolTab = 2,
										Text = $"{rowInfo} Не вказано ідентифікаційний номер №{numTIN + 1} фізичної особи - власника рахунку {SecurityElement.Escape(fizName)}",
										ValidationText = "<span class=\"text-yellow\">Не вказано ідентифікаційний номер.</span>",
										Name = $"Individual.Tin[{numTIN}].Value",
										MainTabId = 1,
										IsJur = false,
										SubTabId = 0,
										SubSubTabId = 2,
										AccountId = account.Id
									});
								}
							}
							// As for controlling persons, the structure check gets the whole Tin
							// and runs on empty values too.
							if (!IsTinFormatValid(account.Individual.Tin[numTIN]))
							{
								protocolErrors.Add(new ProtocolError
								{
									Type = ProtocolErrorType.Warning,
									ProtocolTab = 2,
									Text = rowInfo + " Ідентифікаційний номер " + SecurityElement.Escape(account.Individual.Tin[numTIN].Value) + " фізичної особи - власника рахунку не відповідає структурі.",
									ValidationText = "<span class=\"text-yellow\">Ідентифікаційний номер не відповідає структурі.</span>",
									Name = $"Individual.Tin[{numTIN}].Value",
									MainTabId = 1,
									IsJur = false,
									SubTabId = 0,
									SubSubTabId = 2,
									AccountId = account.Id,
									ErrorCode = "98109"
								});
							}
							// A TIN that is empty or whitespace, or that already has an issuing
							// country, skips the warning below.
							if (string.IsNullOrWhiteSpace(account.Individual.Tin[numTIN].Value) || account.Individual.Tin[numTIN].IssuedBy.HasValue)
							{
								continue;
							}
							// The name is rebuilt the same way as above, for the text of this
							// warning.
							string fizName2 = string.Empty;
							if (account.Individual.Name != null && account.Individual.Name.Count > 0)
							{
								if (account.Individual.Name[0].FirstName != null)
								{
									fizName2 = account.Individual.Name[0].FirstName.Value + " ";
								}
								if (account.Individual.Name[0].LastName != null)
								{
									fizName2 += account.Individual.Name[0].LastName.Value;
								}
							}
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Warning,
								ProtocolTab = 2,
								Text = $"{rowInfo} Не вказано код країни, яка видала ідентифікаційний номер  №{numTIN + 1} фізичній особі - власнику рахунку {SecurityElement.Escape(fizName2)}",
								ValidationText = "<span class=\"text-yellow\">Не вказано код країни, яка видала ідентифікаційний номер.</span>",
								Name = $"Individual.Tin[{numTIN}].IssuedBy",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 2,
								AccountId = account.Id
							});
						}
					}
					// Individual.Address must not be null here, because both this loop and the
					// ValidateAddress call below read it as a list.
					for (int numAddr = 0; numAddr < account.Individual.Address.Count; numAddr++)
					{
						// For undocumented accounts every address with a country code must be UA.
						// Addresses with no country code are not checked here.
						if (account.AccountNumber.UndocumentedAccount && account.Individual.Address[numAddr].CountryCode.HasValue && account.Individual.Address[numAddr].CountryCode != CrsCountryCode.UA)
						{
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = $"{rowInfo} Для незадокументованих рахунків код країни адреси №{numAddr + 1} має бути “UA”",
								ValidationText = $"Для незадокументованих рахунків код країни адреси №{numAddr + 1} має бути “UA”.",
								Name = $"Individual.Address[{numAddr}].CountryCode",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 3,
								AccountId = account.Id
							});
						}
					}
					// This call has no person number, unlike the controlling-person call. isJur is
					// false, and SubSubTabId 3 matches the address messages above.
					List<ProtocolError> addressProtocolErrors = ValidateAddress(account.Individual.Address, "Individual", 2, isJur: false, 1, 0, 3, account.Id, rowInfo + " Адреса фізичної особи. ");
					protocolErrors.AddRange(addressProtocolErrors);
					// These birth checks mirror those for controlling persons, but use SubSubTabId
					// 4 and no CtrlPersonId.
					if (account.Individual.BirthInfo != null)
					{
						// Example: with no ReportingPeriod, only a birth year before 1900 fails,
						// so any later birth date passes.
						if (account.Individual.BirthInfo.BirthDateSpecified && (account.Individual.BirthInfo.BirthDate.Year < 1900 || (report.ReportingPeriod.HasValue && account.Individual.BirthInfo.BirthDate > report.ReportingPeriod.Value)))
						{
							// This builds the name as last name then first name, the reverse of
							// the TIN messages, and also dereferences both without null checks.
							string fizName3 = (account.Individual.Name.Any() ? (account.Individual.Name[0].LastName.Value + " " + account.Individual.Name[0].FirstName.Value) : string.Empty);
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = rowInfo + " Неправильна дата народження фізичної особи - власника рахунку " + SecurityElement.Escape(fizName3) + ".",
								ValidationText = "Дата народження має бути не раніше 1900 р. і не пізніше дати, зазначеної в елементі \"Звітний період\".",
								Name = "Individual.BirthInfo.BirthDateValue",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 4,
								AccountId = account.Id,
								ErrorCode = "60014_1"
							});
						}
						if (!ValidateForProhibitedSymbols(account.Individual.BirthInfo.City))
						{
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = rowInfo + " Поле \"Місто народження\" фізичної особи містить заборонені символи.",
								ValidationText = "Поле \"Місто народження\" містить заборонені символи.",
								Name = "Individual.BirthInfo.City",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 4,
								AccountId = account.Id
							});
						}
						if (!ValidateForLatin(account.Individual.BirthInfo.City))
						{
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = rowInfo + " Поле \"Місто народження\" фізичної особи заповнено не на латиниці.",
								ValidationText = "Поле \"Місто народження\" заповнено не на латиниці.",
								Name = "Individual.BirthInfo.City",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 4,
								AccountId = account.Id
							});
						}
						if (!ValidateForProhibitedSymbols(account.Individual.BirthInfo.CitySubentity))
						{
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = rowInfo + " Поле \"Район міста народження\" фізичної особи містить заборонені символи.",
								ValidationText = "Поле \"Район міста народження\" містить заборонені символи.",
								Name = "Individual.BirthInfo.CitySubentity",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 4,
								AccountId = account.Id
							});
						}
						if (!ValidateForLatin(account.Individual.BirthInfo.CitySubentity))
						{
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = rowInfo + " Поле \"Район міста народження\" фізичної особи заповнено не на латиниці.",
								ValidationText = "Поле \"Район міста народження\" заповнено не на латиниці.",
								Name = "Individual.BirthInfo.CitySubentity",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 4,
								AccountId = account.Id
							});
						}
						if (account.Individual.BirthInfo.CountryInfoSpecified && !ValidateForProhibitedSymbols(account.Individual.BirthInfo.CountryInfo.FormerCountryName))
						{
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = rowInfo + " Поле \"Попередня назва країни\" фізичної особи містить заборонені символи.",
								ValidationText = "Поле \"Попередня назва країни\" містить заборонені символи.",
								Name = "Individual.BirthInfo.CountryInfo.FormerCountryName",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 4,
								AccountId = account.Id
							});
						}
						if (account.Individual.BirthInfo.CountryInfoSpecified && !ValidateForLatin(account.Individual.BirthInfo.CountryInfo.FormerCountryName))
						{
							protocolErrors.Add(new ProtocolError
							{
								Type = ProtocolErrorType.Error,
								ProtocolTab = 2,
								Text = rowInfo + " Поле \"Попередня назва країни\" фізичної особи заповнено не на латиниці.",
								ValidationText = "Поле \"Попередня назва країни\" заповнено не на латиниці.",
								Name = "Individual.BirthInfo.CountryInfo.FormerCountryName",
								MainTabId = 1,
								IsJur = false,
								SubTabId = 0,
								SubSubTabId = 4,
								AccountId = account.Id
							});
						}
					}
				}
				// An account with no messages adds nothing to the bag. That is what lets the sort
				// after the loop call First() on every group.
				if (protocolErrors.Count > 0)
				{
					accParallelResult.Add(protocolErrors);
				}
			});
			// Parallel.For finishes accounts in no fixed order, so each account's group is sorted
			// by the AccountId of its first entry to give a stable order. Every entry in a group
			// shares that AccountId, and empty groups are never added, so First() always has an
			// element.
			foreach (IEnumerable<ProtocolError> group in from x in accParallelResult
				orderby x.First().AccountId
				select x)
			{
				// Each group is appended whole, so one account's messages stay together in the
				// order its checks ran.
				result.AddRange(group);
			}
			timer.Stop();
			// When the list is longer than _maxProtocolErrorSize, errors are kept before warnings,
			// so a report with many warnings still shows all its errors up to the cap. For
			// example, with a cap of 100, 70 errors and 50 warnings give 70 errors and the first
			// 30 warnings.
			if (result.Count > _maxProtocolErrorSize)
			{
				// Example: with a cap of 100, 150 errors and 40 warnings give the first 100 errors
				// and no warnings.
				List<ProtocolError> result2 = new List<ProtocolError>();
				// Filtering keeps the existing order, so header, institution and account errors
				// stay in sequence and are only separated from the warnings.
				List<ProtocolError> errResult = result.Where((ProtocolError x) => x.Type == ProtocolErrorType.Error).ToList();
				if (errResult.Count > _maxProtocolErrorSize)
				{
					result2 = errResult.GetRange(0, _maxProtocolErrorSize);
				}
				else
				{
					result2.AddRange(errResult);
					List<ProtocolError> warnResult = result.Where((ProtocolError x) => x.Type == ProtocolErrorType.Warning).ToList();
					// GetRange takes warnings from the start of the list, so the earliest
					// warnings, with header and institution ones first, are the ones kept.
					if (result2.Count + warnResult.Count > _maxProtocolErrorSize)
					{
						result2.AddRange(warnResult.GetRange(0, _maxProtocolErrorSize - result2.Count));
					}
					else
					{
						result2.AddRange(warnResult);
					}
				}
				// The trimmed list replaces the full one, and nothing in the result says that
				// messages were dropped.
				return Result<IEnumerable<ProtocolError>>.Success(result2);
			}
			// Under the cap, the list is returned unchanged, with errors and warnings interleaved
			// in check order.
			return Result<IEnumerable<ProtocolError>>.Success(result);
		}
		catch (Exception ex)
		{
			// Any exception, including database and parse failures, is logged and turned into one
			// generic error result, and the partial list is dropped.
			_logger.LogError(ex, "Помилка при виконанні перевірки звіту.");
			// Callers see only this generic message. The exception details go to the log through
			// _logger.
			return Result<IEnumerable<ProtocolError>>.Error("Сталася помилка при виконанні перевірки звіту.");
		}
	}
}
