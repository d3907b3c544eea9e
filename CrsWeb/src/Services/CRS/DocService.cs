/*
 * DocService stores, reads and converts CRS report data. AddReportDataAsync inserts a CRS_REPORTS
 * header inside one transaction and passes the returned key to AddReportingFIDataAsync for each
 * report info. GetReportDataAsync reads a header back and rebuilds its reporting FIs and,
 * optionally, their account reports. GetReportDataForAccessCheckAsync reads only the identifying
 * columns. ProcessConvertReportDataModelToXml turns such a loaded model into the XML model. SQL
 * placeholders and the key-returning clause come from IDb, and the database methods log exceptions
 * and return them as Result errors instead of throwing.
 */
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Doc;
using CryptoServices;
using Dapper;
using System.Data;

namespace CrsWeb.Services.CRS
{
    public partial class DocService : IDocService
    {
        /// <summary>
        /// Per-country pairs of TIN and IN pattern lists, built once per instance by
        /// GenerateTinInPatterns in the constructor.
        /// </summary>
        private readonly Dictionary<CrsCountryCode, (List<string> TinPatterns, List<string> InPatterns)> _tinInPatterns;
        private readonly IDb _db;
        private readonly ILogger<DocService> _logger;
        private readonly ICrypto _crypto;
        private readonly List<string> _prohibitedSymbols = ["&#", "--", "/*"];
        /// <summary>
        /// GetReportDataAsync appends one line per CRS_REPORTS query with its elapsed time as
        /// m:ss.fff; being an instance field, the text grows across calls on the same service
        /// instance.
        /// </summary>
        private string _timerLog = string.Empty;
        private int _maxProtocolErrorSize = 1000;

        /// <summary>
        /// The pattern dictionary is built eagerly here, so every DocService instance pays for it
        /// once at construction.
        /// </summary>
        public DocService(IDb db, ILogger<DocService> logger, ICrypto crypto)
        {
            _db = db;
            _logger = logger;
            _crypto = crypto;
            _tinInPatterns = GenerateTinInPatterns();
        }

        /// <summary>
        /// Insert to database new CRS report data with CRS_REPORTING_FI and CRS_ACCOUNT_REPORTS.
        /// </summary>
        /// <param name="model">CrsReportDataModel</param>
        /// <returns>Result</returns>
        public async Task<Result> AddReportDataAsync(CrsReportDataModel model)
        {
            // The transaction is opened on this connection and passed to every insert, including
            // the reporting FI inserts, so the header and all its children commit or roll back
            // together.
            using (IDbConnection connect = await _db.ConnectAsync())
            using (IDbTransaction trn = connect.BeginTransaction())
            {
                // Columns and VALUES placeholders are matched by position, so adding a column
                // means adding its placeholder in the same place; _db.Returning("ID") makes the
                // database hand back the generated key.
                string report_sql = @$"INSERT INTO CRS_REPORTS
                (SENDING_COMPANY_IN, TRANSMITTING_COUNTRY, RECEIVING_COUNTRY, MESSAGE_TYPE, WARNING, CONTACT, MESSAGE_REF_ID, MESSAGE_TYPE_INDIC, REPORTING_PERIOD, 
				TIME_STAMP, DOC_CODE, STATUS, REG_NUM, RECEIPT_FIRST_DATE, RECEIPT_SECOND_DATE, RECEIPT_FIRST_ACCEPTED, RECEIPT_SECOND_ACCEPTED, EDRPOU_SENDER, EDITOR, ORG_MAIN_CODE, 
                ORG_PFU_CODE, FORM_ID, DELETED, XML_NAME, GATE_ID, C_DOC_STAN, EDITOR_IPN)
                VALUES({_db.Param("SENDING_COMPANY_IN")}, {_db.Param("TRANSMITTING_COUNTRY")}, {_db.Param("RECEIVING_COUNTRY")}, {_db.Param("MESSAGE_TYPE")}, 
				{_db.Param("WARNING")}, {_db.Param("CONTACT")}, {_db.Param("MESSAGE_REF_ID")}, {_db.Param("MESSAGE_TYPE_INDIC")},{_db.Param("REPORTING_PERIOD")},
				{_db.Param("TIME_STAMP")}, {_db.Param("DOC_CODE")}, {_db.Param("STATUS")}, {_db.Param("REG_NUM")}, {_db.Param("RECEIPT_FIRST_DATE")},
				{_db.Param("RECEIPT_SECOND_DATE")}, {_db.Param("RECEIPT_FIRST_ACCEPTED")}, {_db.Param("RECEIPT_SECOND_ACCEPTED")}, {_db.Param("EDRPOU_SENDER")}, {_db.Param("EDITOR")}, 
                {_db.Param("ORG_MAIN_CODE")}, {_db.Param("ORG_PFU_CODE")}, {_db.Param("FORM_ID")}, {_db.Param("DELETED")}, {_db.Param("XML_NAME")}, {_db.Param("GATE_ID")}, {_db.Param("C_DOC_STAN")}, {_db.Param("EDITOR_IPN")})
                {_db.Returning("ID")}";

                try
                {
                    DynamicParameters param = model.GetParams();
                    // The output parameter is added after GetParams so the returning clause has a
                    // target; its value is only readable after ExecuteAsync completes.
                    param.Add("ID", dbType: DbType.Int64, direction: ParameterDirection.Output);
                    await connect.ExecuteAsync(report_sql, param, trn);                    
                    // repId becomes the parent key for every reporting FI row written below.
                    long repId = param.Get<long>("ID");

                    // With ReportInfos null or empty only the header row is inserted and
                    // committed.
                    if (model.ReportInfos != null && model.ReportInfos.Count > 0)
                    {
                        foreach (CrsReportInfoDataModel info in model.ReportInfos)
                            await AddReportingFIDataAsync(repId, info, connect, trn);
                    }

                    // Commit happens only after all child inserts succeeded, and model.Id is set
                    // after it, so a failed save leaves model.Id untouched.
                    trn.Commit();
                    model.Id = repId;
                    return Result.Success();
                }
                catch (Exception ex)
                {
                    // Rollback discards the header and any FI rows already written; the exception
                    // is logged and turned into a Result.Error message.
                    trn.Rollback();
                    _logger.LogError(ex, "Помилка запису до ЦБД даних Звіт CRS.");
                    return Result.Error("Сталася помилка при завантаженні даних про Звіт CRS до ЦБД.");
                }
            }
        }

        /// <summary>
        /// Get CRS Report data by Id. Include Reporting FIs and Account reports
        /// </summary>
        public async Task<Result<CrsReportDataModel>> GetReportDataAsync(long id, bool includeAccounts = true)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // Column aliases match CrsReportDataModel property names so Dapper can map
                    // them; the country and message columns land in the *Text properties.
                    string report_sql = @$"SELECT DISTINCT
                    t.ID AS Id,
                    t.SENDING_COMPANY_IN AS SendingCompanyIN,
                    t.TRANSMITTING_COUNTRY AS TransmittingCountryText,
                    t.RECEIVING_COUNTRY AS ReceivingCountryText,
                    t.MESSAGE_TYPE AS MessageTypeText,
                    t.WARNING AS Warning,
                    t.CONTACT AS Contact,
                    t.MESSAGE_REF_ID AS MessageRefId,
                    t.MESSAGE_TYPE_INDIC AS MessageTypeIndicText,
                    t.REPORTING_PERIOD AS ReportingPeriod,
                    t.TIME_STAMP AS Timestamp,
                    t.DOC_CODE AS DocumentCode,
                    t.STATUS AS Status,
                    t.REG_NUM AS RegNum,
                    t.RECEIPT_FIRST_DATE AS ReceiptFirstDate,
                    t.RECEIPT_SECOND_DATE AS ReceiptSecondDate,
                    t.RECEIPT_FIRST_ACCEPTED AS ReceiptFirstAccepted,
                    t.RECEIPT_SECOND_ACCEPTED AS ReceiptSecondAccepted,
                    t.EDRPOU_SENDER AS EdrpouSender,
					t.EDITOR AS Editor,
					t.ORG_MAIN_CODE AS OrgMainCode,
					t.ORG_PFU_CODE AS OrgPFUCode,
					t.FORM_ID AS FormId,
                    t.DELETED AS Deleted,
                    t.XML_NAME AS XmlName,
                    t.GATE_ID AS GateId,
					t.C_DOC_STAN AS DocStan,
                    t.SIGN_DATE AS SignDate,
                    t.SEND_DATE AS SendDate,
                    t.NOTIFICATION_DATE AS NotificationDate,
                    t.NOTE AS Note,
                    t.EDITOR_IPN AS EditorIpn
				FROM CRS_REPORTS t
                WHERE t.ID = {_db.Param(nameof(id))}";

                    // Only the header query is timed; the reporting FI and account queries below
                    // are not.
                    System.Diagnostics.Stopwatch timer = new System.Diagnostics.Stopwatch();
                    timer.Start();
                    CrsReportDataModel model = await connect.QueryFirstOrDefaultAsync<CrsReportDataModel>(report_sql, new { id });
                    timer.Stop();
                    _timerLog += $"Запит на отримання даних з CRS_REPORTS (id {id}) - {timer.Elapsed.ToString(@"m\:ss\.fff")}\n";

                    // A missing id yields NotFound rather than Error, letting callers tell an
                    // absent report from a failure.
                    if (model == null)
                    {
                        _logger.LogWarning("Документ з ідентифікатором {id} відсутній в базі", id);
                        return Result<CrsReportDataModel>.NotFound($"Документ з ідентифікатором {id} відсутній в базі");
                    }
                    else
                    {
                        // ReportInfos is replaced with a fresh list so the result holds only what
                        // this call loads.
                        model.ReportInfos = new List<CrsReportInfoDataModel>();

                        // Reporting FIs are read on the same open connection; each one becomes one
                        // CrsReportInfoDataModel.
                        List<OrganisationExtension> reportingFi = await GetReportingFiRepDataAsync(model.Id, connect);
                        if (reportingFi.Any())
                        {
                            foreach (OrganisationExtension organisationExtension in reportingFi)
                            {
                                // With includeAccounts true each FI costs one more query, e.g.
                                // three FIs mean three account queries; with false AccountReports
                                // is left at its default.
                                if (includeAccounts)
                                    model.ReportInfos.Add(new CrsReportInfoDataModel() { ReportingFI = organisationExtension, AccountReports = await GetAccountReportsRepDataAsync(organisationExtension.Id, connect) });
                                else
                                    model.ReportInfos.Add(new CrsReportInfoDataModel() { ReportingFI = organisationExtension });
                            }
                        }
                    }

                    return Result<CrsReportDataModel>.Success(model);
                }
            }
            catch (Exception ex)
            {
                // Any exception, including failure to connect, ends here and is returned as Error
                // with a generic message while the id goes only to the log.
                _logger.LogError(ex, "Помилка при завантаженні інформації про звіт з ідентифікатором {id}.", id);
                return Result<CrsReportDataModel>.Error($"Помилка при завантаженні інформації про звіт.");
            }
        }

        /// <summary>
        /// Get CRS Report data by Id for access check.
        /// </summary>
        public async Task<Result<DocInfoForAccessCheck>> GetReportDataForAccessCheckAsync(long id)
        {
            try
            {
                using (IDbConnection connect = await _db.ConnectAsync())
                {
                    // Only the four columns needed to decide access are read, avoiding the full
                    // header mapping.
                    string report_sql = @$"SELECT DISTINCT
                    t.ID AS Id,
					t.SENDING_COMPANY_IN AS SendingCompanyIN,
					t.ORG_MAIN_CODE AS OrgMainCode,
					t.ORG_PFU_CODE AS OrgPFUCode
					FROM CRS_REPORTS t
					WHERE t.ID = {_db.Param(nameof(id))}";

                    DocInfoForAccessCheck? model = await connect.QueryFirstOrDefaultAsync<DocInfoForAccessCheck>(report_sql, new { id });

                    // As in GetReportDataAsync, an unknown id returns NotFound instead of Error.
                    if (model == null)
                    {
                        _logger.LogWarning("Документ з ідентифікатором {id} відсутній в базі", id);
                        return Result<DocInfoForAccessCheck>.NotFound($"Документ з ідентифікатором {id} відсутній в базі");
                    }

                    return Result<DocInfoForAccessCheck>.Success(model);
                }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при завантаженні інформації про звіт з ідентифікатором {id}.", id);
                return Result<DocInfoForAccessCheck>.Error($"Помилка при завантаженні інформації про звіт з ЦБД.");
            }
        }

        /// <summary>
        /// Process convert ReportDataModel to XML CrsReportXmlModel.
        /// </summary>
        /// <param name="dataModel">Convert class CrsReportDataModel</param>
        /// <returns>XML CrsReportXmlModel.</returns>
        public CrsReportXmlModel ProcessConvertReportDataModelToXml(CrsReportDataModel dataModel)
        {
            // Only the first ReportInfos entry is filtered and converted; any further reporting
            // FIs are left out of the XML. An empty ReportInfos skips the filtering.
            if (dataModel.ReportInfos.Count > 0 && dataModel.ReportInfos[0].AccountReports != null && dataModel.ReportInfos[0].AccountReports.Count > 0)
            {
                // The filtering edits the caller's dataModel in place, so the removed entries are
                // gone from the data model too.
                foreach (CrsAccountReportDataModel accountReport in dataModel.ReportInfos[0].AccountReports)
                {
                    if (!accountReport.IsJur)
                    {
                        // A TIN survives if it has a value or IssuedByJSONSpecified is set; a TIN
                        // with empty Value and the flag false is dropped.
                        accountReport.Individual.Tin = accountReport.Individual.Tin
                            .Where(x => x.IssuedByJSONSpecified || !string.IsNullOrEmpty(x.Value)).ToList();
                        foreach (Name name in accountReport.Individual.Name)
                        {
                            // A middle name entry is dropped only when both Value and xnlNameType
                            // are empty.
                            name.MiddleName = name.MiddleName
                                .Where(n => !string.IsNullOrEmpty(n.Value) || !string.IsNullOrEmpty(n.xnlNameType)).ToList();
                        }
                        // Individual holders have no controlling persons to clean, so the loop
                        // moves on here.
                        continue;
                    }

                    // For entity holders only the controlling persons' individual data is
                    // filtered; the organisation itself is not touched.
                    foreach (ControllingPerson person in accountReport.ControllingPerson)
                    {
                        person.Individual.Tin = person.Individual.Tin
                            .Where(x => x.IssuedByJSONSpecified || !string.IsNullOrEmpty(x.Value)).ToList();
                        foreach (Name name in person.Individual.Name)
                        {
                            name.MiddleName = name.MiddleName
                                .Where(n => !string.IsNullOrEmpty(n.Value) || !string.IsNullOrEmpty(n.xnlNameType)).ToList();
                        }
                    }
                }
            }

            // MessageSpec takes the typed properties (TransmittingCountry, MessageType and so on),
            // not the *Text columns that the query fills.
            CrsReportXmlModel xmlModel = new CrsReportXmlModel()
            {
                MessageSpec = new MessageSpec()
                {
                    SendingCompanyIN = dataModel.SendingCompanyIN,
                    TransmittingCountry = dataModel.TransmittingCountry,
                    ReceivingCountry = dataModel.ReceivingCountry,
                    MessageType = dataModel.MessageType,
                    MessageRefId = dataModel.MessageRefId,
                    MessageTypeIndic = dataModel.MessageTypeIndic,
                    ReportingPeriod = dataModel.ReportingPeriod,
                    Timestamp = dataModel.Timestamp
                },

                CrsBody = new List<CrsBody>()
            };

            // Contact and Warning are assigned only when non-empty, so empty values leave the XML
            // model's defaults in place.
            if (!string.IsNullOrEmpty(dataModel.Contact))
            {
                xmlModel.MessageSpec.Contact = dataModel.Contact!;
            }

            if (!string.IsNullOrEmpty(dataModel.Warning))
            {
                xmlModel.MessageSpec.Warning = dataModel.Warning!;
            }

            // converted_data is the same object as dataModel, not a copy.
            var converted_data = dataModel;
            var reportInfo = converted_data.ReportInfos.FirstOrDefault();
            // With no report info the result has a MessageSpec and an empty CrsBody list.
            if (reportInfo == null)
                return xmlModel;

            List<AccountReport> accountReports = new List<AccountReport>();
            foreach (var account in reportInfo.AccountReports)
            {
                accountReports.Add(
                    new AccountReport()
                    {
                        DocSpec = account.DocSpec,
                        AccountNumber = account.AccountNumber,
                        AccountHolder = new AccountHolder()
                        {
                            Items = account.IsJur ? [account.Organisation!, account.AcctHolderType!] : [account.Individual!]
                        },
                        AccountBalance = account.AccountBalance,
                        ControllingPerson = account.ControllingPerson,
                        Payment = account.Payment
                    }
                );
            }

            // All account reports go into one CrsBody holding a single ReportingGroup.
            xmlModel.CrsBody.Add(new CrsBody()
            {
                ReportingFI = reportInfo.ReportingFI,
                ReportingGroup = new List<ReportingGroup>()
                    {
                        new ReportingGroup()
                        {
                            AccountReport = accountReports
                        }
                    }
            });

            return xmlModel;
        }

    }
}
