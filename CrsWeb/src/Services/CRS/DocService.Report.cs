/*
 * Builds, names, serialises and stores CRS reports. CreateNewReportModelAsync maps an organisation
 * into a new report model, then calls GetXmlFileName, which reads HBFORM and the existing
 * CRS_REPORTS names to build the next file name. SerializeCrsRep turns an XML model into bytes
 * under a CRS_OECD root. The update, add-accounts and import methods each open one connection and
 * one transaction. Every step shares that transaction, so any exception rolls the whole operation
 * back and is returned as an error Result rather than thrown.
 */
using Ardalis.Result;
using ComponentsCommon.Extensions;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;
using CrsWeb.Utility;
using Dapper;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Text;
using System.Xml.Serialization;

namespace CrsWeb.Services.CRS
{
	public partial class DocService : IDocService
	{
		/// <summary>
		/// Метод для отримання даних про новий звіт CRS на основі даних про організацію
		/// </summary>
		/// <param name="editorName"></param>
		/// <param name="org"></param>
		/// <param name="edrpouSender"></param>
		/// <param name="year"></param>
		/// <param name="type"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException"></exception>
		public async Task<Result<CrsReportDataModel>> CreateNewReportModelAsync(string editorName, OrgModel org, string edrpouSender, int year, CrsMessageTypeIndic type = CrsMessageTypeIndic.CRS701)
		{
			// A missing organisation throws. Every other failure in this method comes back as an
			// error Result.
			if (org is null) throw new ArgumentNullException(nameof(org));

			// CRS702 is refused before anything is built.
			if (type == CrsMessageTypeIndic.CRS702)
			{
				return Result.Error($"Новий звіт не можна створити з типом {CrsMessageTypeIndic.CRS702.GetDescription()}.");
			}

			// Enum.Parse throws on any type, country or residency string that is not an enum
			// member. This mapping sits outside the try block, so that exception reaches the
			// caller. Empty or null strings map to null instead.
			var repInfo = new OrganisationExtension
			{
				DocSpec = new DocSpec
				{
					DocRefId = "UA-" + org.Dept.ToUpper() + "-" + Guid.NewGuid().ToString().ToUpper()
				},
				Name = org.Names.Select(n => new OrganisationName
				{
					Value = n.Name,
					NameType = string.IsNullOrEmpty(n.Type) ? null : Enum.Parse<CrsNameType>(n.Type)
				}).AsList(),
				ResCountryCode = [string.IsNullOrEmpty(org.Residency) ? null : Enum.Parse<CrsCountryCode>(org.Residency)],
				Address = org.Addresses.Select(a => new CrsRepAddress()
				{
					LegalAddressTypeValue = !string.IsNullOrEmpty(a.Type) ? Enum.Parse<CrsLegalAddressType>(a.Type) : null,
					CountryCode = !string.IsNullOrEmpty(a.Country) ? Enum.Parse<CrsCountryCode>(a.Country) : null,
					AddressFix = new AddressFix
					{
						City = a.City,
						BuildingIdentifier = a.Building,
						CountrySubentity = a.Region,
						DistrictName = a.District,
						FloorIdentifier = a.Floor,
						PostCode = a.Index,
						Street = a.Street,
						SuiteIdentifier = a.OfficeApartment,
						POB = a.Box
					},
					AddressFree = a.FreeForm
				}).AsList()
			};

			// An organisation with a parent reports its own identification numbers. A top-level
			// organisation reports a single UA TIN taken from its Edrpou.
			if (org.ParentId is not null)
			{
				repInfo.In = org.IdentNums.Select(i => new InType
				{
					INType = i.Type,
					IssuedBy = string.IsNullOrEmpty(i.Country) ? null : Enum.Parse<CrsCountryCode>(i.Country),
					Value = i.Num
				}).AsList();
			}
			else
			{
				repInfo.In = [
					new()
					{
						Value = org.Edrpou,
						IssuedBy = CrsCountryCode.UA,
						INType = "TIN"
					}
				];
			}

			var listReportInfo = new List<CrsReportInfoDataModel>()
			{
				new CrsReportInfoDataModel
				{
					ReportingFI = repInfo
				}
			};

			// OrgMainCode falls back to the organisation's own Code when it has no parent. The XML
			// counters in GetXmlFileName are grouped by this value. ReportingPeriod is always 31
			// December of the given year.
			var repData = new CrsReportDataModel
			{
				OrgPFUCode = org.Code,
				OrgMainCode = org.ParentId ?? org.Code,
				EdrpouSender = edrpouSender,
				MessageTypeIndic = type,
				ReportingPeriod = new DateTime(year, 12, 31),
				TransmittingCountry = CrsCountryCode.UA,
				ReceivingCountry = CrsCountryCode.UA,
				MessageType = CrsMessageType.CRS,
				MessageRefId = "UA" + year + "-" + org.Dept.ToUpper() + "-" + Guid.NewGuid().ToString().ToUpper(),
				Editor = editorName,
				SendingCompanyIN = org.Dept,
				Warning = null,
				Contact = org.Contacts,
				Timestamp = DateTime.Now,
				ReportInfos = listReportInfo,
				Status = (int)ReportStatus.New,
				DocStan = type == CrsMessageTypeIndic.CRS702 ? DocStan.Z : DocStan.HZ
			};

			// FormId must be assigned before GetXmlFileName runs, because that method reads HBFORM
			// by FormId. Any database failure in either call is logged and turned into an error
			// Result.
			try
			{
				repData.FormId = await GetFormIdByCharCodeAsync("CRS00101");
				repData.XmlName = await GetXmlFileName(repData) + ".XML";
			}
			catch (Exception ex)
			{
				_logger.LogError(ex, "Помилка при завантаженні інформації про ідентифікатор форми або назви xml файлу при створенні нового звіту.");
				return Result<CrsReportDataModel>.Error("Помилка при завантаженні інформації про ідентифікатор форми або назви xml файлу при створенні нового звіту.");
			}

			return Result.Success(repData);
		}

		/// <summary>
		/// The serializer is built once and reused, so later calls keep the overrides from the
		/// first construction. Serializers built with attribute overrides are not cached by the
		/// framework.
		/// </summary>
		private static XmlSerializer _crsRepXmlSerializer;

		/// <summary>
		/// Серіалізація моделі даних для створення xml файлу
		/// </summary>
		/// <param name="crsRepXmlModel"></param>
		/// <returns>Datа in bytes</returns>
		public byte[] SerializeCrsRep(CrsReportXmlModel crsRepXmlModel)
		{
			byte[] data = null;
			try
			{
				// Renames the root element of CrsReportXmlModel to CRS_OECD without changing the
				// model's own attributes.
				var xmlRootAttr = new XmlAttributes { XmlRoot = new XmlRootAttribute("CRS_OECD") };
				var xmlOverrides = new XmlAttributeOverrides();
				xmlOverrides.Add(typeof(CrsReportXmlModel), xmlRootAttr);

				var xmlSerializer = _crsRepXmlSerializer ??= new XmlSerializer(typeof(CrsReportXmlModel), xmlOverrides);
				using MemoryStream ms = new();
				using XmlSecuredTextWriter txtWriter = new(ms, Encoding.GetEncoding("utf-8"))
				{
					Formatting = System.Xml.Formatting.Indented
				};

				// An empty namespace set stops the serializer from adding the default xsi and xsd
				// declarations to the root.
				XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
				xmlSerializer.Serialize(txtWriter, crsRepXmlModel, ns);

				// Flushing pushes buffered writer output into the stream. Without it, ToArray
				// could return an incomplete document.
				txtWriter.Flush();
				data = ms.ToArray();
				ms.Position = 0;
			}
			catch (Exception ex)
			{
				// On failure the error is only logged, and the method returns null. Callers must
				// check for null.
				_logger.LogError(ex, "Помилка серіалізації CRS_OECD в XML");
			}

			return data;
		}

		/// <summary>
		/// Метод дла отримання назви файлу для створення xml
		/// </summary>
		/// <param name="reportData"></param>
		/// <returns></returns>
		public async Task<string> GetXmlFileName(CrsReportDataModel reportData)
		{
			// The sender code is left-padded to ten characters. For example, 12345678 becomes
			// 0012345678.
			string code = reportData.EdrpouSender;
			code = code.PadLeft(10, '0');
			string formCode;
			using (var connect = await _db.ConnectAsync())
			{
				DynamicParameters parameters = new();
				parameters.Add("FormId", reportData.FormId);
				string sqlFormCode = $"SELECT h.CHARCODE FROM HBFORM h WHERE h.Code = {_db.Param("FormId")}";
				// QuerySingle throws if FormId matches no HBFORM row or more than one.
				formCode = connect.QuerySingle<string>(sqlFormCode, parameters);
			}
			// The state digit is the numeric DocStan value. XXIncrementialNum stays 00 when
			// DocStan is HZ.
			string stan = ((int)reportData.DocStan).ToString();
			string XXIncrementialNum = "00";
			string codeCounterReportType = string.Empty;
			string codeTypeReportingPeriod = "5";
			string codeLastMonth = "12";
			string codeReportingPeriod = reportData.ReportingPeriod.Value.Year.ToString();
			string codeEnding = "9900";

			using (var connect = await _db.ConnectAsync())
			{
				DateTime startPeriod = new(reportData.ReportingPeriod.Value.Year, 1, 1);
				DateTime endPeriod = new(reportData.ReportingPeriod.Value.Year, 12, 31);
				string sql = $"SELECT XML_NAME FROM CRS_REPORTS WHERE XML_NAME IS NOT NULL AND ORG_MAIN_CODE = {_db.Param("OrgMainCode")} " +
					$"AND REPORTING_PERIOD >= {_db.Param("startPeriod")} AND REPORTING_PERIOD <= {_db.Param("endPeriod")}";
				// Reads every stored name for the same main organisation within the report's
				// calendar year.
				var codeIncrimentsDb = await connect.QueryAsync<string>(sql, new { reportData.OrgMainCode, startPeriod, endPeriod });
				// The seven-character counter sits at offset 25. That offset assumes the form code
				// and state together take nine characters, for example an eight-character form
				// code plus a one-digit state. A shorter name or non-numeric text there throws.
				var codeIncrimentsArr = codeIncrimentsDb.Select(x => Convert.ToInt32(x.Substring(25, 7))).ToList();
				if (codeIncrimentsArr.Count > 0)
				{
					// The next counter is the largest stored one plus one, padded to seven digits.
					// For example, stored values 3 and 7 give 0000008. The first report of a year
					// gets 0000001.
					codeCounterReportType = (codeIncrimentsArr.Max() + 1).ToString().PadLeft(7, '0');
				}
				else
				{
					codeCounterReportType = "0000001";
				}

				if (reportData.DocStan != DocStan.HZ)
				{
					// Only names of reports whose state is not HZ count toward the two-digit XX
					// field at offset 23.
					string sql2 = $"SELECT XML_NAME FROM CRS_REPORTS WHERE XML_NAME IS NOT NULL AND C_DOC_STAN != {_db.Param("C_DOC_STAN")} AND " +
						$"ORG_MAIN_CODE = {_db.Param("OrgMainCode")} AND REPORTING_PERIOD >= {_db.Param("startPeriod")} AND " +
						$"REPORTING_PERIOD <= {_db.Param("endPeriod")}";
					var xxNumArrDb = await connect.QueryAsync<string>(sql2, new { C_DOC_STAN = (int)DocStan.HZ, reportData.OrgMainCode, startPeriod, endPeriod });
					var xxNumArr = xxNumArrDb.Select(x => Convert.ToByte(x.Substring(23, 2))).Order().ToList();
					if (xxNumArr.Count > 0)
					{
						// Finds the most frequent stored XX value. The values are sorted ascending
						// and GroupBy keeps first-seen order, so the loop leaves the largest value
						// among those tied. For example, 01, 01, 02 gives 01, and 01, 02 gives 02.
						var groupBy = xxNumArr.GroupBy(x => x);
						int max = groupBy.Select(x => x.Count()).Max();  // select max frequency
						byte elementCount = 0;
						foreach (var item in groupBy)
						{
							if (item.Count() == max)
							{
								elementCount = item.Key;
							}
						}
						// The chosen value plus one becomes XX. For example, 02 becomes 03, and 99
						// wraps back to 01.
						int xxNum = elementCount + 1;
						if (xxNum > 99)
						{
							xxNum = 1;
						}
						XXIncrementialNum = xxNum.ToString().PadLeft(2, '0');
					}
					else
					{
						XXIncrementialNum = "01";
					}
				}
			}

			// The name is built as 9900, the ten-character sender code, the form code, the state
			// digit, XX, the seven-digit counter, 5, 12, the four-digit year and 9900. The caller
			// appends the .XML extension.
			string result = "9900" + code + formCode + stan + XXIncrementialNum + codeCounterReportType +
				codeTypeReportingPeriod + codeLastMonth + codeReportingPeriod + codeEnding;
			return result;
		}

		/// <summary>
		/// Метод для оновлення даних по доповіді в БД
		/// </summary>
		/// <param name="model"></param>
		/// <returns></returns>
		public async Task<Result> UpdateReportDataAsync(CrsReportDataModel model)
		{
			// Public entry point that opens its own connection and transaction around the shared
			// private overload. Any exception rolls everything back, is logged with the report id,
			// and returns an error Result.
			using (var connect = await _db.ConnectAsync())
			{
				using (var trn = connect.BeginTransaction())
				{
					try
					{
						await UpdateReportDataAsync(model, connect, trn);
						trn.Commit();
						return Result.Success();
					}
					catch (Exception ex)
					{
						trn.Rollback();
						_logger.LogError(ex, "Помилка оновлення в БД даних Звіт CRS (reportId = {reportId})", model.Id);
						return Result.Error("Сталася помилка при оновленні даних про звіт CRS в ЦБД.");
					}
				}

			}
		}

		/// <summary>
		/// Writes the report row and its reporting FIs on the caller's connection and transaction.
		/// </summary>
		private async Task UpdateReportDataAsync(CrsReportDataModel model, IDbConnection connect, IDbTransaction trn)
		{
			string sqlUpdateReport = $@"UPDATE CRS_REPORTS SET
					SENDING_COMPANY_IN = {_db.Param("SENDING_COMPANY_IN")},
					TRANSMITTING_COUNTRY = {_db.Param("TRANSMITTING_COUNTRY")},
					RECEIVING_COUNTRY = {_db.Param("RECEIVING_COUNTRY")},
					MESSAGE_TYPE = {_db.Param("MESSAGE_TYPE")},
					WARNING = {_db.Param("WARNING")},
					CONTACT = {_db.Param("CONTACT")},
					MESSAGE_REF_ID = {_db.Param("MESSAGE_REF_ID")},
					MESSAGE_TYPE_INDIC = {_db.Param("MESSAGE_TYPE_INDIC")},
					REPORTING_PERIOD = {_db.Param("REPORTING_PERIOD")},
					TIME_STAMP = {_db.Param("TIME_STAMP")},
					DOC_CODE = {_db.Param("DOC_CODE")},
					REG_NUM = {_db.Param("REG_NUM")},
					EDRPOU_SENDER = {_db.Param("EDRPOU_SENDER")},
					EDITOR = {_db.Param("EDITOR")},
					ORG_MAIN_CODE = {_db.Param("ORG_MAIN_CODE")},
					ORG_PFU_CODE = {_db.Param("ORG_PFU_CODE")},
					FORM_ID = {_db.Param("FORM_ID")},
					XML_NAME = {_db.Param("XML_NAME")},
					C_DOC_STAN = {_db.Param("C_DOC_STAN")},
                    EDITOR_IPN = {_db.Param("EDITOR_IPN")}
					WHERE ID = {_db.Param("ID")}";

			// GetParams must supply every named parameter in the statement except ID, which is
			// added here from the model.
			var parameters = model.GetParams();
			parameters.Add("ID", model.Id);
			await connect.ExecuteAsync(sqlUpdateReport, parameters, trn);

			// Each reporting FI is written on the caller's connection and transaction. A failure
			// in any FI therefore undoes the report-row update as well.
			if (model.ReportInfos != null && model.ReportInfos.Count > 0)
			{
				foreach (var reportInfo in model.ReportInfos)
				{
					await UpdateReportingFIDataAsync(reportInfo, model.Id, connect, trn);
				}
			}
		}

		/// <summary>
		/// Метод для массового додавання рахунків в БД
		/// </summary>
		/// <param name="accounts"></param>
		/// <param name="reportingFiId"></param>
		/// <returns></returns>
		/// <exception cref="ArgumentException"></exception>
		public async Task<Result> AddAccountsAsync(IEnumerable<CrsAccountReportDataModel> accounts, long reportingFiId)
		{
			using (var connect = await _db.ConnectAsync())
			{
				using (var trn = connect.BeginTransaction())
				{
					try
					{
						// This check runs inside the try block. A zero id therefore never reaches
						// the caller as an exception: it is rolled back, logged and returned as an
						// error Result.
						if (reportingFiId == 0)
						{
							throw new ArgumentException(nameof(reportingFiId));
						}

						// All accounts share one transaction, so one failing insert discards every
						// insert. An empty sequence commits nothing and returns success.
						foreach (var accountRepData in accounts)
						{
							await AddAccountRepDataAsync(accountRepData, reportingFiId, connect, trn);
						}

						trn.Commit();
						return Result.Success();
					}
					catch (Exception ex)
					{
						trn.Rollback();
						_logger.LogError(ex, "Помилка при додаванні рахунків в БД (id підзвітної організації = {ReportingFiId})", reportingFiId);
						return Result.Error("Помилка оновлення даних про звіт в БД");
					}
				}

			}
		}

		/// <summary>
		/// Метод для оновлення даних по доповіді після імпорту даних по рахункам
		/// </summary>
		/// <param name="crsReport"></param>
		/// <returns></returns>
		public async Task<Result> UpdateReportByImportAsync(CrsReportDataModel crsReport)
		{
			// Only the first ReportInfos entry is used. An empty list or a null FI throws, and the
			// whole import is rolled back.
			using (var connect = await _db.ConnectAsync())
			{
				using (var trn = connect.BeginTransaction())
				{
					try
					{
						// видалення рахунків
						var accountIds = await connect.QueryAsync<long>("SELECT ID FROM CRS_ACCOUNT_REPORTS WHERE REPORTING_FI_ID = " + _db.Param("ReportingFI"),
									new { ReportingFI = crsReport.ReportInfos[0].ReportingFI.Id }, trn);
						// The old accounts and their linked rows are removed before the imported
						// accounts are inserted under the same FI id.
						await DeleteAccountsWithLinksAsync(accountIds.AsList(), connect, trn);

						// добавлення рахунків
						foreach (var account in crsReport.ReportInfos[0].AccountReports)
						{
							await AddAccountRepDataAsync(account, crsReport.ReportInfos[0].ReportingFI.Id, connect, trn);
						}

						// видалення ідентифікаційних номерів платника
						await connect.ExecuteAsync("DELETE FROM CRS_ACCOUNT_TINS WHERE REPORTING_FI_ID = " + _db.Param("ReportingFI"),
							new { ReportingFI = crsReport.ReportInfos[0].ReportingFI.Id }, trn);
						// видалення назв платника
						await connect.ExecuteAsync("DELETE FROM CRS_ACCOUNT_NAMES WHERE REPORTING_FI_ID = " + _db.Param("ReportingFI"),
							new { ReportingFI = crsReport.ReportInfos[0].ReportingFI.Id }, trn);
						// видалення адрес платника
						await connect.ExecuteAsync("DELETE FROM CRS_ACCOUNT_ADDRESSES WHERE REPORTING_FI_ID = " + _db.Param("ReportingFI"),
							new { ReportingFI = crsReport.ReportInfos[0].ReportingFI.Id }, trn);

						// Every identifier, name and address of the FI is flagged Added before
						// UpdateReportDataAsync writes the report and its FIs in this transaction.
						// A null list here throws and rolls back.
						crsReport.ReportInfos[0].ReportingFI.In
							.ForEach(i => i.Action = RecordAction.Added);
						crsReport.ReportInfos[0].ReportingFI.Name
							.ForEach(i => i.Action = RecordAction.Added);
						crsReport.ReportInfos[0].ReportingFI.Address
							.ForEach(i => i.Action = RecordAction.Added);

						// The private overload is used so the rewrite joins the import transaction
						// instead of committing on its own.
						await UpdateReportDataAsync(crsReport, connect, trn);

						// Earlier check-protocol errors for the report are cleared, since they
						// were recorded against the replaced data.
						await connect.ExecuteAsync("DELETE FROM CRS_CHECK_PROTOCOL_ERRORS WHERE REPORT_ID = " + _db.Param("Id"),
									new { Id = crsReport.Id }, trn);

						// оновлення статусу звіту
						var parameters = new DynamicParameters();

						// The status becomes Imported only after all the data steps have run.
						parameters.Add("Status", (int)ReportStatus.Imported);
						// TIME_STAMP is refreshed together with the status, overwriting the value
						// just written from the model.
						parameters.Add("Timestamp", DateTime.Now);
						parameters.Add("Id", crsReport.Id);
						await connect.ExecuteAsync($"UPDATE CRS_REPORTS SET STATUS = {_db.Param("Status")}, TIME_STAMP = {_db.Param("Timestamp")} WHERE ID = {_db.Param("Id")}", parameters, trn);

						trn.Commit();
						return Result.Success();
					}
					catch (Exception ex)
					{
						// Rolling back restores the deleted accounts, names, addresses and
						// protocol errors along with the previous status.
						trn.Rollback();
						_logger.LogError(ex, "Помилка при оновленні даних про звіт CRS у БД (reportId = {reportId}).", crsReport.Id);
						return Result.Error("Сталася помилка при оновленні даних про звіт CRS у БД.");
					}
				}
			}
		}
	}
}
