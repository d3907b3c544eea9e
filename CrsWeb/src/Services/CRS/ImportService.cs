/*
 * Builds in-memory report and document models from uploaded files: CRS account data from XLS/XLSX
 * workbooks, and CRS reports, statements, statement attachments and decisions from XML. Each
 * public entry point first checks structure (XSD schema, or workbook sheet names and header
 * layout), then applies business rules against the caller's organisation, and only then runs a
 * private converter. Problems never reach the caller as exceptions; they are gathered into HTML
 * message builders and returned as Result.Error, while success returns Result.Success carrying an
 * HTML summary. The workbook readers share a column cursor passed by ref, so the order of their
 * calls decides which column each one reads.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Net;
using System.Text;
using System.Xml.Serialization;
using Ardalis.Result;
using ComponentsCommon.Interfaces;
using CrsWeb.Models;
using CrsWeb.Models.Api;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Statement;
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Sylvan.Data.Excel;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Сервіс для імпорту звітних даних
    /// </summary>
    public class ImportService: IImportService
    {
        /// <summary>
        /// Format templates for per-cell errors; {0} receives the rejected cell text, so an unknown
        /// currency "XYZ" yields the enumError text with "XYZ" substituted, and valueError is used
        /// for values that are not enum codes (flags, amounts, dates).
        /// </summary>
        private static string enumError = "Значення {0} не відповідає допустимим значенням з довідника.";
        private static string valueError = "Невалідне значення {0}.";
        /// <summary>
        /// Separates repeated items inside one cell; "111;222" in a TIN cell becomes two TIN
        /// entries, and the same position in parallel cells (issuer, type) belongs to the same
        /// item.
        /// </summary>
        private static char splitChar = ';';
        /// <summary>
        /// Separates sub-items inside one ';' item, used for lists nested in a single name such as
        /// several middle names, titles, generation identifiers or suffixes ("A#B" gives two
        /// entries).
        /// </summary>
        private static char splitSubChar = '#';


        /// <summary>
        /// Dependencies are assigned once in the constructor and only read afterwards; the XML
        /// service supplies the XSD checks, the doc service supplies form ids and XML file names,
        /// and the statement service supplies sequence numbers and file names.
        /// </summary>
        private ILogger<ImportService> _logger;
        private IXmlService _xmlService;
        private IDocService _docService;
        /// <summary>
        /// Only StartYear is read from the configuration here; it is the lowest period year
        /// accepted for statements, attachments and decisions.
        /// </summary>
        private readonly AppConfig _appConfig;
        private readonly IDb _db;
        private readonly IStatementService _statementService;

        /// <summary>
        /// ctor
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="xmlService"></param>
        /// <param name="appConfig"></param>
        public ImportService(ILogger<ImportService> logger, IXmlService xmlService, IDocService docService,
            IOptions<AppConfig> appConfig, IDb db, IStatementService statementService)
        {
            // Stores the injected services; appConfig.Value is read once here, so later
            // configuration reloads are not seen by this instance.
            _logger = logger;
            _xmlService = xmlService;
            _docService = docService;
            _appConfig = appConfig.Value;
            _db = db;
            _statementService = statementService;
        }

        /// <summary>
        /// Отримання інформації про рахунки з excel файлу
        /// </summary>
        /// <param name="model">DocExcelImport</param>
        /// <param name="sendingCompanyIN">ResName</param>
        /// <returns></returns>
        public Result<List<CrsAccountReportDataModel>> GetAccountsFromFile(DocExcelImport model, string sendingCompanyIN)
        {
            // Chooses the workbook reader from the file extension, runs ConvertExcel and turns its
            // single combined ImportError or its account list into a Result. Nothing is returned
            // partially: any error makes the whole import fail and the caller gets only the HTML
            // error text.
            var reportAccounts = new List<CrsAccountReportDataModel>();

            var fail = false;
            StringBuilder sb = new StringBuilder();

            // Extension is compared after removing the dot and upper-casing, so "report.Xlsx" and
            // "report.XLSX" both select the XLSX branch.
            string ext = Path.GetExtension(model.File.FileName).TrimStart('.').ToUpper();

            try
            {
                Tuple<List<CrsAccountReportDataModel>, ImportError> tableAccounts = null;
                // XLS goes to the older binary workbook reader and XLSX to the XML-based one; both
                // feed the same ConvertExcel pipeline with the sending company's code used later
                // to build DocRefId values.
                switch (ext)
                {
                    case "XLS":
                        tableAccounts = ConvertExcel(model.File, ExcelWorkbookType.Excel, sendingCompanyIN);
                        break;
                    case "XLSX":
                        tableAccounts = ConvertExcel(model.File, ExcelWorkbookType.ExcelXml, sendingCompanyIN);
                        break;
                    default:
                        fail = true;
                        sb.AppendLine("Некоректний тип файлу.");
                        break;
                }

                // ConvertExcel reports every sheet and row problem as one ImportError whose text
                // is already grouped by sheet, so a single line is appended here rather than one
                // per problem.
                if (tableAccounts.Item2 != null)
                {
                    fail = true;
                    sb.AppendLine(tableAccounts.Item2.ToString());
                }
                else
                {
                    // An empty but valid workbook leaves reportAccounts as the empty list created
                    // above, so success may carry zero accounts.
                    if (tableAccounts.Item1 != null && tableAccounts.Item1.Any())
                    {
                        reportAccounts = tableAccounts.Item1;
                    }
                }
            }
            catch (Exception e)
            {
                // Unexpected exceptions are only logged; the user sees just the generic heading
                // and the "data not loaded" footer added below.
                fail = true;
                _logger.LogError((Exception?) e, "Помилка імпорту рахунків.");     
            }
            
            

            // On success the builder holds only the success sentence, which becomes the Result's
            // message next to the account list.
            if (!fail)
            {
                sb.AppendLine("Імпорт виконано вдало.");

                return Result.Success(reportAccounts, sb.ToString());
            }
            else
            {
                // Each Insert(0) puts text in front of what is already there, so the wrapper div
                // is inserted last to end up first: div, bold heading, collected errors, result
                // line, closing div.
                sb.Insert(0, "<b>Виникли помилки під час імпорту</b><br><br>");
                sb.Insert(0, "<div class=\"text-start\">");
                sb.AppendLine("<b>Результат обробки:</b> дані не завантажено.");
                sb.AppendLine("</div>");

                return Result.Error(sb.ToString());
            }
        }

        /// <summary>
        /// Отримання інформації зі звітних даних з xml файлу
        /// </summary>
        /// <param name="model">DocXmlImport</param>
        /// <param name="mainOrg">BratavexContextOrg зтабличною частиною</param>
        /// <param name="userName">Користувач</param>
        /// <returns></returns>
        public async Task<Result<CrsReportDataModel>> GetCrsReportFromFile(DocXmlImport model, 
            BratavexContextOrg mainOrg, string userName)
        {

            // Reads an uploaded CRS report XML, validates it against the schema, deserializes it
            // into CRS_OECD, checks the sender against mainOrg and its subordinate list, runs
            // CheckControlsReport, forces both country codes to UA with warnings, pads required
            // sections and converts it. Each stage runs only when no earlier stage set fail, so
            // one upload yields either schema errors or business errors, not both.
            var fail = false;
            StringBuilder sb = new StringBuilder();

            CrsReportDataModel reportDataModel = null;

            try
            {
                CRS_OECD importedModel = null;
                using (var ms = new MemoryStream())
                {
                    // The whole upload is buffered in memory because the bytes are needed twice:
                    // once for XSD validation and once for deserialization.
                    await model.File.CopyToAsync(ms);
                    var xmlByteArray = ms.ToArray();
                    // The isValid out flag is not a pass/fail result here; errors come from the
                    // returned collection, and the flag only chooses which of the two
                    // deserialization models is used below.
                    var xsdErrors = _xmlService.ValidateXmlByXSD(xmlByteArray, out bool isValid);

                    if (xsdErrors.Any())
                    {
                        fail = true;
                        foreach (var error in xsdErrors)
                        {
                            // A validation key may span several lines; each line is wrapped in its
                            // own xmp element so the browser shows it literally instead of parsing
                            // any markup inside the XML fragment.
                            var keyParts = error.Key.Split(Environment.NewLine);

                            foreach (var keyPart in keyParts)
                            {
                                sb.AppendLine("<xmp class=\"import-error-xmp\">" + keyPart + "</xmp>");
                            }

                            sb.AppendLine(Environment.NewLine + error.Value + Environment.NewLine); 
                        }
                    }
                    else
                    {
                        // When the flag is set the XML is read as CrsReportXmlModel, which allows
                        // several CrsBody elements, and is then reduced to the single-body
                        // CRS_OECD shape used by the rest of the method.
                        if (isValid)
                        {
                            //Old 1.0 
                            XmlSerializer serializer = new XmlSerializer(typeof(CrsReportXmlModel));
                            // Bytes are decoded as UTF-8 text and read through
                            // IgnoreNamespaceXmlTextReader so elements bind to the model whatever
                            // namespace the file declares.
                            StringReader xmlStream = new StringReader(Encoding.UTF8.GetString(xmlByteArray));
                            var modelOld = (CrsReportXmlModel)serializer.Deserialize(new IgnoreNamespaceXmlTextReader(xmlStream));
                            // Exactly one CrsBody is allowed; two bodies set fail with an error,
                            // though the first body is still copied below. A missing CrsBody list
                            // passes this check and is caught later by CheckControlsReport.
                            if (modelOld.CrsBody != null && modelOld.CrsBody.Count != 1)
                            {
                                fail = true;
                                sb.AppendLine(Environment.NewLine + "CRS_OECD/CrsBody/: Тіло звітних даних не може повторюватись.");
                            }

                            // Only the first body and the MessageSpec survive the conversion; any
                            // other part of the older model is dropped.
                            importedModel = new CRS_OECD()
                            {
                                CrsBody = modelOld.CrsBody?.FirstOrDefault(),
                                MessageSpec = modelOld.MessageSpec
                            };

                        }
                        else
                        {
                            //New 2.0
                            XmlSerializer serializer = new XmlSerializer(typeof(CRS_OECD));
                            // CopyToAsync left the stream positioned at its end, so it is rewound
                            // before the serializer reads it; without this the deserializer would
                            // see no data.
                            ms.Seek(0, SeekOrigin.Begin);
                            importedModel = (CRS_OECD)serializer.Deserialize(ms);
                        }
                    }
                }

                // Past this point importedModel is non-null, because fail stays false only when
                // deserialization ran without throwing.
                if (!fail)
                {
                    var sendingCompanyCode = mainOrg.Code;
                    var sendingCompanyIn = mainOrg.Edrpou;
                    long orgPFUCode = 0;

                    // An empty or missing SendingCompanyIN is an error of its own; otherwise it
                    // must match the main organisation's EDRPOU or the Dept of one of its OrgsPFU
                    // entries.
                    if(!string.IsNullOrEmpty(importedModel.MessageSpec.SendingCompanyIN))
                    {

                        // A match on the main organisation uses its own code as orgPFUCode; the
                        // comparison is exact and case-sensitive, so the code must be written
                        // exactly as stored.
                        if (mainOrg.Edrpou.Equals(importedModel.MessageSpec.SendingCompanyIN))
                        {
                            orgPFUCode = mainOrg.Code;
                        }
                        else
                        {
                            // Only the first matching OrgsPFU entry is used; a missing match gives
                            // 0, which the next check treats as "not found or not accessible".
                            var orgsPFU = mainOrg.OrgsPFU.Where(p => p.Dept.Equals(importedModel.MessageSpec.SendingCompanyIN)).FirstOrDefault();
                            orgPFUCode = orgsPFU != null ? orgsPFU.Code : 0;
                        }

                        if (orgPFUCode == 0)
                        {
                            fail = true;
                            // The value from the file is HTML-encoded because the message is shown
                            // as HTML, while the surrounding fixed text is not.
                            sb.AppendLine("CRS_OECD/MessageSpec/SendingCompanyIN/ : В системі відсутня організація з вказаним реєстраційним номером в Переліку ПФУ " +
                                "(" + WebUtility.HtmlEncode(importedModel.MessageSpec.SendingCompanyIN) + ") або користувач не має доступу до неї." + Environment.NewLine);
                        }
                    }
                    else
                    {
                        fail = true;
                        sb.AppendLine("CRS_OECD/MessageSpec/SendingCompanyIN/ : Елемент \"Ідентифікаційний номер відправника\"" +
                                " (Реєстраційний номер в Переліку ПФУ) є обов'язковим." + Environment.NewLine);
                    }

                    
                    if(!fail)
                    {
                        // Structural and date rules of the report; each error is rendered as
                        // "identifier - message", and any error stops the import before
                        // conversion.
                        var errors = CheckControlsReport(importedModel);

                        if(errors.Any())
                        {
                            fail = true;

                            foreach (var error in errors)
                            {
                                sb.AppendLine($"{error.Identifier} - {error.ErrorMessage}{Environment.NewLine}");
                            }

                        }
                        else
                        {
                            // A country other than UA is not rejected: it is replaced with UA and
                            // a warning is kept in sb, which later turns the success message into
                            // a block that lists these corrections. A missing value is left
                            // untouched.
                            if (importedModel.MessageSpec.TransmittingCountry.HasValue)
                            {
                                if (importedModel.MessageSpec.TransmittingCountry.Value != CrsCountryCode.UA) 
                                {
                                    sb.AppendLine(Environment.NewLine + "CRS_OECD/MessageSpec/TransmittingCountry/ : Код країни"+
                                        " - відправника має бути UA. Системою автоматично виправлено на UA.");
                                    importedModel.MessageSpec.TransmittingCountry= CrsCountryCode.UA;
                                }
                            }

                            if (importedModel.MessageSpec.ReceivingCountry.HasValue)
                            {
                                if (importedModel.MessageSpec.ReceivingCountry.Value != CrsCountryCode.UA)
                                {
                                    sb.AppendLine(Environment.NewLine + "CRS_OECD/MessageSpec/ReceivingCountry/ : Код країни" +
                                      " - отримувача має бути UA. Системою автоматично виправлено на UA.");

                                    importedModel.MessageSpec.ReceivingCountry = CrsCountryCode.UA;
                                }
                            }

                            // Must run before conversion so the converted model's ReportingFI and
                            // holder collections each contain at least one element.
                            FillRequiredSections(importedModel);

                            // orgPFUCode is the code matched from SendingCompanyIN, while
                            // sendingCompanyCode and sendingCompanyIn always come from mainOrg, so
                            // a report filed for a subordinate still records the main organisation
                            // as sender.
                            reportDataModel = await ConvertImportedReportToDataModel(importedModel, orgPFUCode,
                                sendingCompanyCode, sendingCompanyIn, userName);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception during reading, validation or conversion becomes one generic line,
                // and details go only to the log.
                fail = true;
                sb.AppendLine("Не вдалося обробити файл.");
                _logger.LogError((Exception?)e, "Помилка імпорту xml-файлу.");
            }

            if (!fail)
            {
                // Warnings present: the success sentence is inserted before the opening div,
                // giving "sentence, div, warnings, closing div". No warnings: the message is just
                // the sentence.
                if (sb.Length > 0)
                {
                    sb.Insert(0, "<div class=\"text-start\">");
                    sb.Insert(0, "Дані успішно завантажено");
                    sb.AppendLine("</div>");
                }
                else
                {
                    sb.AppendLine("Дані успішно завантажено");
                }

                return Result.Success(reportDataModel, sb.ToString());
            }
            else
            {
                // Same reversed Insert(0) order as in GetAccountsFromFile, so the wrapper div
                // precedes the heading and the collected errors.
                sb.Insert(0, "<b>Виникли помилки під час імпорту</b><br><br>");
                sb.Insert(0, "<div class=\"text-start\">");
                sb.AppendLine("<b>Результат обробки:</b> файл не завантажено.");
                sb.AppendLine("</div>");

                return Result.Error(sb.ToString());
            }
        }

        #region Декларація про наявність рахунків

        public async Task<Result<(DocStatementModel, List<string>)>> GetStatementFromFile(IFormFile file, string editor, string editorIpn, BratavexContext ctx)
        {
            // Imports one statement XML: schema check, period year and TIN checks against the
            // current organisation, then conversion; it also returns the file names listed in
            // LINKED_DOCS so the caller can match attachment files to this statement.
            var fail = false;
            StringBuilder sb = new StringBuilder();
            // Errors go to a separate builder so they can be wrapped in their own block and placed
            // after the file-name header held in sb.
            StringBuilder sbErrors = new StringBuilder();

            // The uploaded file name is user-controlled, so it is HTML-encoded before being placed
            // in the message.
            sb.Append($"<div class=\"mb-2 fw-semibold\">Файл: {WebUtility.HtmlEncode(file.FileName)}</div>");

            List<string> attachments = null;
            DocStatementModel statementDataModel = null;

            try
            {
                DocStatementXmlModel importedModel = null;

                using (var ms = new MemoryStream())
                {
                    await file.CopyToAsync(ms);
                    var xmlByteArray = ms.ToArray();
                    // Unlike the report import, statement validation returns only the error
                    // collection; one model type is used for every valid file.
                    var xsdErrors = _xmlService.ValidateStatementXmlByXSD(xmlByteArray);

                    if (xsdErrors.Any())
                    {
                        fail = true;
                        foreach (var error in xsdErrors)
                        {
                            var keyParts = error.Key.Split(Environment.NewLine);

                            foreach (var keyPart in keyParts)
                            {
                                sbErrors.AppendLine("<xmp class=\"import-error-xmp\">" + keyPart + "</xmp>");
                            }

                            sbErrors.AppendLine(Environment.NewLine + error.Value + Environment.NewLine);
                        }
                    }
                    else
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DocStatementXmlModel));

                        ms.Seek(0, SeekOrigin.Begin);
                        importedModel = (DocStatementXmlModel)serializer.Deserialize(ms);
                    }
                }

                if (!fail)
                {
                    // The period year must lie between StartYear and the current year, both
                    // inclusive; with StartYear 2023 in 2025, years 2023 to 2025 pass and 2022 or
                    // 2026 fail. This check does not stop the TIN check below, so both messages
                    // can appear together.
                    if (importedModel.DECLARHEAD.PERIOD_YEAR < _appConfig.StartYear ||
                            importedModel.DECLARHEAD.PERIOD_YEAR > DateTime.Now.Year)
                    {
                        fail = true;
                        sbErrors.AppendLine("DECLAR/DECLARHEAD/PERIOD_YEAR/ Некоректне значення &lt;PERIOD_YEAR&gt;" + Environment.NewLine); 
                    }

                    // The TIN from the file is looked up as an EDRPOU; null means no such
                    // organisation or a failed query.
                    var mainOrgCode = await GetOrgCodeByEdrpou(importedModel.DECLARHEAD.TIN);

                    // The file must belong to the organisation the user is currently working under
                    // (ctx.CurrentOrg), not just to any known organisation.
                    if (!mainOrgCode.HasValue || mainOrgCode.Value != ctx.CurrentOrg)
                    {
                        fail = true;
                        sbErrors.AppendLine($"DECLAR/DECLARHEAD/TIN/ : Ви працюєте під організацією з ЄДРПОУ ({ctx.Org.Edrpou})," +
                            $" але намагаєтеся завантажити файл за організацію ({WebUtility.HtmlEncode(importedModel.DECLARHEAD.TIN)})" + Environment.NewLine);
                    }

                    if (!fail)
                    {
                        // mainOrgCode.Value is safe here because fail would be set if it had no
                        // value.
                        statementDataModel = await ConvertImportedStatementToDataModel(importedModel, mainOrgCode.Value,
                            editor, editorIpn);

                        // Attachments are returned as file names only; null, not an empty list,
                        // means the statement declares no linked documents.
                        attachments = importedModel.DECLARHEAD.LINKED_DOCS != null ? importedModel.DECLARHEAD.LINKED_DOCS.Select(x => x.FILENAME).ToList() : null;
                    }
                }
            }
            catch (Exception e)
            {
                // Errors here are already wrapped in a div, unlike the plain lines added by the
                // validation steps.
                fail = true;
                sbErrors.AppendLine("<div>Не вдалося обробити файл.</div>");
                _logger.LogError((Exception?)e, "Помилка імпорту xml-файлу.");
            }

            if (!fail)
            {
                // The success summary takes the month name and year from the converted model, so
                // it shows the period as stored rather than the raw XML values.
                sb.Append("<div class=\"mb-2 fw-semibold\">Результат обробки: документ успішно завантажено</div>");
                sb.Append("<div class=\"mb-2\">Код документа: J1308701</div>");
                sb.Append("<div class=\"mb-2\">Найменування документа: Заява про взяття на облік/зняття з обліку фінансової установи</div>");
                sb.Append($"<div class=\"mb-2\">Період документа: {statementDataModel.PeriodMonthName} {statementDataModel.PeriodYear}</div>");

                return Result.Success((statementDataModel,attachments), sb.ToString());
            }
            else
            {
                // The error block is opened before the collected messages and closed after them,
                // then appended to the file-name header with the final status line.
                sbErrors.Insert(0, "<div class=\"mb-2\">Виникли помилки під час імпорту файлу:<br>");
                sbErrors.Append("</div>");

                sb.Append(sbErrors);
                sb.Append("<div class=\"mb-4 fw-semibold\">Результат обробки: документ не завантажено</div>");

                return Result.Error(sb.ToString());
            }
        }

        public async Task<Result<DocAttachmentStmtModel>> GetAttachmentFromFile(IFormFile formFile, DocStatementModel statementModel, string editor, string editorIpn, BratavexContext ctx)
        {
            // Imports one attachment XML that carries a base64-encoded PDF. When statementModel.Id
            // is 0 the attachment stands alone and its own period and TIN are checked; otherwise
            // it belongs to an existing statement and those checks are skipped because the
            // parent's values are used in conversion.
            var fail = false;
            StringBuilder sb = new StringBuilder();
            StringBuilder sbErrors = new StringBuilder();

            sb.Append($"<div class=\"mb-2 fw-semibold\">Файл: {WebUtility.HtmlEncode(formFile.FileName)}</div>");

            DocAttachmentStmtModel attachmentDataModel = null;

            try
            {
                DocStmtAttachmentXmlModel importedModel = null;

                using (var ms = new MemoryStream())
                {
                    await formFile.CopyToAsync(ms);
                    var xmlByteArray = ms.ToArray();
                    var xsdErrors = _xmlService.ValidateAttachmentXmlByXSD(xmlByteArray);

                    if (xsdErrors.Any())
                    {
                        fail = true;
                        foreach (var error in xsdErrors)
                        {
                            var keyParts = error.Key.Split(Environment.NewLine);

                            foreach (var keyPart in keyParts)
                            {
                                sbErrors.AppendLine("<xmp class=\"import-error-xmp\">" + keyPart + "</xmp>");
                            }

                            sbErrors.AppendLine(Environment.NewLine + error.Value + Environment.NewLine);
                        }
                    }
                    else
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DocStmtAttachmentXmlModel));

                        ms.Seek(0, SeekOrigin.Begin);
                        importedModel = (DocStmtAttachmentXmlModel)serializer.Deserialize(ms);
                    }
                }

                if (!fail)
                {
                    // Id 0 marks a statement that does not exist yet, so the attachment's own
                    // PERIOD_YEAR must satisfy the same StartYear to current-year range as a
                    // statement.
                    if (statementModel.Id == 0)
                    {
                        if (importedModel.DECLARHEAD.PERIOD_YEAR < _appConfig.StartYear ||
                            importedModel.DECLARHEAD.PERIOD_YEAR > DateTime.Now.Year)
                        {
                            fail = true;
                            sbErrors.AppendLine("DECLAR/DECLARHEAD/PERIOD_YEAR/ Некоректне значення &lt;PERIOD_YEAR&gt;" + Environment.NewLine); 
                        }
                    }

                    byte[]? file = null;
                    try
                    {
                        // The decoded bytes become the stored file; invalid base64 is reported as
                        // a damaged file instead of aborting, so the checks that follow still add
                        // their messages.
                        file = Convert.FromBase64String(importedModel.DECLARBODY.R01G1B);
                    }
                    catch
                    {
                        fail = true;
                        sbErrors.AppendLine("DECLAR/DECLARBODY/R01G1B/ Помилка файлу: Передані дані у форматі base64 не валідні." +
                            " Можливо, файл пошкоджений." + Environment.NewLine); 
                    }

                    long? mainOrgCode = null;
                    // The organisation check mirrors GetStatementFromFile and applies only to
                    // standalone attachments; with a parent statement mainOrgCode stays null and
                    // is not used later.
                    if (statementModel.Id == 0)
                    {
                        mainOrgCode = await GetOrgCodeByEdrpou(importedModel.DECLARHEAD.TIN);

                        if (!mainOrgCode.HasValue || mainOrgCode.Value != ctx.CurrentOrg)
                        {
                            fail = true;
                            sbErrors.AppendLine($"DECLAR/DECLARHEAD/TIN/ : Ви працюєте під організацією з ЄДРПОУ ({ctx.Org.Edrpou}), " +
                                $"але намагаєтеся завантажити файл за організацію ({WebUtility.HtmlEncode(importedModel.DECLARHEAD.TIN)})" + Environment.NewLine);
                        }
                    }

                    // Only the extension of the declared file name R01G1S is checked,
                    // case-insensitively: "scan.PDF" passes, while "scan.pdf.zip" and a name
                    // without an extension fail. The decoded bytes themselves are not inspected.
                    string fileExtension = Path.GetExtension(importedModel.DECLARBODY.R01G1S);

                    if (!string.Equals(fileExtension, ".pdf", StringComparison.OrdinalIgnoreCase))
                    {
                        fail = true;
                        sbErrors.AppendLine("DECLAR/DECLARBODY/R01G1S/ : Допускається додавання файлів тільки у форматі *.PDF" + Environment.NewLine);
                    }

                    if (!fail)
                    {
                        // file is non-null here because a base64 failure sets fail.
                        attachmentDataModel = await ConvertImportedAttachmentToDataModel(importedModel, statementModel, editor, editorIpn, file);
                    }
                }
            }
            catch (Exception e)
            {
                fail = true;
                sbErrors.AppendLine("<div>Не вдалося обробити файл.</div>");
                _logger.LogError((Exception?)e, "Помилка імпорту xml-файлу.");
            }

            // The summary reports the period stored on the converted model, which for an
            // attachment with a parent is the parent's period.
            if (!fail)
            {
                sb.Append("<div class=\"mb-2 fw-semibold\">Результат обробки: документ успішно завантажено</div>");
                sb.Append("<div class=\"mb-2\">Код документа: J1360102</div>");
                sb.Append("<div class=\"mb-2\">Найменування документа: Документ довільного формату (для подання сканкопій документів)</div>");
                sb.Append($"<div class=\"mb-2\">Період документа: {attachmentDataModel.PeriodMonthName} {attachmentDataModel.PeriodYear}</div>");

                return Result.Success(attachmentDataModel, sb.ToString());
            }
            else
            {
                sbErrors.Insert(0, "<div class=\"mb-2\">Виникли помилки під час імпорту файлу:<br>");
                sbErrors.Append("</div>");

                sb.Append(sbErrors);
                sb.Append("<div class=\"mb-4 fw-semibold\">Результат обробки: документ не завантажено</div>");

                return Result.Error(sb.ToString());
            }
        }

        #endregion

        #region Рішення про зняття з обліку ПФУ/про відмову у знятті з обліку ПФУ

        public async Task<Result<(DocDecisionDataModel, byte[])>> GetDecisionFromFile(IFormFile file, string editor)
        {
            // Imports a decision XML: schema check, a date read from D_FILL, a lookup of the TIN,
            // then builds DocDecisionDataModel directly. The raw XML bytes are returned alongside
            // the model so the caller keeps the original file.
            var fail = false;
            StringBuilder sb = new StringBuilder();
            StringBuilder sbErrors = new StringBuilder();

            sb.Append($"<div class=\"mb-2 fw-semibold\">Файл: {WebUtility.HtmlEncode(file.FileName)}</div>");

            DocDecisionDataModel decisionDataModel = null;

            // Declared outside the using block so the buffered bytes survive disposal of the
            // stream and can be returned on success.
            byte[] xmlByteArray = null;

            try
            {
                DecisionXmlModel importedModel = null;

                using (var ms = new MemoryStream())
                {
                    await file.CopyToAsync(ms);
                    xmlByteArray = ms.ToArray();
                    var xsdErrors = _xmlService.ValidateDecisionXmlByXSD(xmlByteArray);

                    if (xsdErrors.Any())
                    {
                        fail = true;
                        foreach (var error in xsdErrors)
                        {
                            var keyParts = error.Key.Split(Environment.NewLine);

                            foreach (var keyPart in keyParts)
                            {
                                sbErrors.AppendLine("<xmp class=\"import-error-xmp\">" + keyPart + "</xmp>");
                            }

                            sbErrors.AppendLine(Environment.NewLine + error.Value + Environment.NewLine);
                        }
                    }
                    else
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(DecisionXmlModel));

                        ms.Seek(0, SeekOrigin.Begin);
                        importedModel = (DecisionXmlModel)serializer.Deserialize(ms);
                    }
                }

                if (!fail)
                {
                    // D_FILL must be exactly eight digits in day-month-year order; "15032024"
                    // gives 15 March 2024, so the period becomes month 3, year 2024. Any other
                    // shape throws and ends in the generic "could not process file" message.
                    var periodDate = DateTime.ParseExact(importedModel.Head.D_FILL, "ddMMyyyy", CultureInfo.InvariantCulture);

                    // Same inclusive year range as for statements, but taken from the fill date
                    // rather than a PERIOD_YEAR element.
                    if (periodDate.Year < _appConfig.StartYear || periodDate.Year > DateTime.Now.Year)
                    {
                        fail = true;
                        sbErrors.AppendLine("DECLAR/DECLARHEAD/D_FILL/ Некоректне значення &lt;D_FILL&gt;" + Environment.NewLine); 
                    }

                    var mainOrgCode = await GetOrgCodeByEdrpou(importedModel.Head.TIN);

                    // Unlike statements and attachments, the decision's TIN only has to exist; it
                    // is not compared with the user's current organisation.
                    if (!mainOrgCode.HasValue)
                    {
                        fail = true;
                        sbErrors.AppendLine($"DECLAR/DECLARHEAD/TIN/ : Організації з заданим ЄДРПОУ &lt;TIN&gt; немає в системі" + Environment.NewLine);
                    }

                    if (!fail)
                    {
                        // The decision is created unlinked (DocStmtId null) with status 1; the
                        // form id is fetched by its character code, and the file name is kept as
                        // uploaded.
                        decisionDataModel = new DocDecisionDataModel()
                        {
                            DocStmtId = null,
                            CreateDate = DateTime.Now,
                            NamePfu = importedModel.Body.NamePfu,
                            NumPfu = importedModel.Body.NumPfu,
                            PeriodMonth = periodDate.Month,
                            PeriodYear = periodDate.Year,
                            FormId = await _docService.GetFormIdByCharCodeAsync("J1408701"),
                            FileName = file.FileName,
                            OrgMainCode = mainOrgCode.Value,
                            Editor = editor,
                            Status = 1
                        };
                    }
                }
            }
            catch (Exception e)
            {
                fail = true;
                sbErrors.AppendLine("<div>Не вдалося обробити файл.</div>");
                _logger.LogError((Exception?)e, "Помилка імпорту xml-файлу.");
            }

            if (!fail)
            {
                sb.Append("<div class=\"mb-2 fw-semibold\">Результат обробки: документ успішно завантажено</div>");
                sb.Append("<div class=\"mb-2\">Код документа: J1408701</div>");
                sb.Append("<div class=\"mb-2\">Найменування документа: Рішення про зняття з обліку ПФУ/про відмову у знятті з обліку ПФУ</div>");
                sb.Append($"<div class=\"mb-2\">Період документа: {decisionDataModel.PeriodMonthName} {decisionDataModel.PeriodYear}</div>");

                // The tuple pairs the model with the original XML bytes read earlier.
                return Result.Success((decisionDataModel, xmlByteArray), sb.ToString());
            }
            else
            {
                sbErrors.Insert(0, "<div class=\"mb-2\">Виникли помилки під час імпорту файлу:<br>");
                sbErrors.Append("</div>");

                sb.Append(sbErrors);
                sb.Append("<div class=\"mb-4 fw-semibold\">Результат обробки: документ не завантажено</div>");

                return Result.Error(sb.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Конвертація excel в datatable
        /// </summary>
        /// <param name="goodsExcel">File</param>
        /// <param name="fileType">ExcelWorkbookType тип страої MS Excel (2003,2007, або 2010)</param>
        /// <returns>Попередньо перевіряє пустий або ні файл</returns>
        private Tuple<List<CrsAccountReportDataModel>, ImportError> ConvertExcel(IFormFile goodsExcel, ExcelWorkbookType fileType,
            string sendingCompanyIN)
        {
            // Reads the three template sheets in a fixed order: accounts, controlling persons,
            // payments. A missing sheet or a header mismatch ends the import at once, while
            // row-level errors from all sheets are collected. When every row is clean, persons and
            // payments are attached to accounts by the record ID in their first column.
            using (var stream = goodsExcel.OpenReadStream())
            using (var csvData = ExcelDataReader.Create(stream, fileType, new ExcelDataReaderOptions { 
                FormulaErrorHandling = FormulaErrorHandling.ConvertToBlank
            }))
            {
                // Row errors from every sheet are gathered here so one import reports all of them,
                // grouped by sheet at the end.
                var errors = new List<ImportError>();

                #region Рахунки

                // Sheet names must match exactly; a missing accounts sheet returns at once without
                // checking the other sheets.
                var isOpenAcc = csvData.TryOpenWorksheet("Рахунок (AccountReport)");
                if (!isOpenAcc)
                {
                    return new Tuple<List<CrsAccountReportDataModel>, ImportError>(null,
                        new ImportError("Помилка. Відсутній лист 'Рахунок (AccountReport)'."));
                }

                //рахунки
                var accounts = new List<Tuple<string, CrsAccountReportDataModel>>();
                // Always true at this point, since a missing sheet already returned.
                if (isOpenAcc)
                {
                    //результати по сторінці Excel з рахунками
                    var accRes = GetDataTableFromExcel(csvData, "Рахунок (AccountReport)");
                    // A header mismatch is returned at once because reading rows by position would
                    // be meaningless with a different column layout.
                    if (accRes.Item2 != null)
                    {
                        return new Tuple<List<CrsAccountReportDataModel>, ImportError>(null,
                            accRes.Item2);
                    }

                    // Each account is paired with its record ID so that rows from the other sheets
                    // can be linked to it later; when the sheet has errors, accounts stays empty
                    // and only the errors are kept.
                    var accountsRes = GetAccountsFromTable(accRes.Item1, "Рахунок (AccountReport)", sendingCompanyIN);
                    if (accountsRes.Item2 != null)
                    {
                        errors.AddRange(accountsRes.Item2);
                    }
                    else
                    {
                        accounts = accountsRes.Item1;
                    }
                }

                #endregion

                #region КО

                // The same reader moves on to the next sheet; the earlier sheet's rows were
                // already copied into a DataTable, so switching does not lose them.
                isOpenAcc = csvData.TryOpenWorksheet("КО (ControllingPerson)");
                if (!isOpenAcc)
                {
                    return new Tuple<List<CrsAccountReportDataModel>, ImportError>(null,
                            new ImportError("Помилка. Відсутній лист 'КО (ControllingPerson)'."));
                }

                //КО
                var ctrlPersons = new List<Tuple<string, ControllingPerson>>();
                if (isOpenAcc)
                {
                    //результати по сторінці Excel з КО
                    var cpRes = GetDataTableFromExcel(csvData, "КО (ControllingPerson)");
                    if (cpRes.Item2 != null)
                    {
                        return new Tuple<List<CrsAccountReportDataModel>, ImportError>(null,
                            cpRes.Item2);
                    }

                    // Controlling persons keep their own record ID, which refers to the ID of the
                    // account they belong to.
                    var cpsRes = GetCtrlPersonsFromTable(cpRes.Item1, "КО (ControllingPerson)");
                    if (cpsRes.Item2 != null)
                    {
                        errors.AddRange(cpsRes.Item2);
                    }
                    else
                    {
                        ctrlPersons = cpsRes.Item1;
                    }
                }

                #endregion

                #region Виплати

                isOpenAcc = csvData.TryOpenWorksheet("Виплати (Payment)");
                if (!isOpenAcc)
                {
                    return new Tuple<List<CrsAccountReportDataModel>, ImportError>(null,
                            new ImportError("Помилка. Відсутній лист 'Виплати (Payment)'."));
                }

                //виплати
                var payments = new List<Tuple<string, Payment>>();
                if (isOpenAcc)
                {
                    //результати по сторінці Excel з виплатами
                    var paymentRes = GetDataTableFromExcel(csvData, "Виплати (Payment)");
                    if (paymentRes.Item2 != null)
                    {
                        return new Tuple<List<CrsAccountReportDataModel>, ImportError>(null,
                            paymentRes.Item2);
                    }

                    // Payments are tied to accounts the same way, through the record ID in the
                    // first column.
                    var paymentsRes = GetPaymentsFromTable(paymentRes.Item1, "Виплати (Payment)");
                    if (paymentsRes.Item2 != null)
                    {
                        errors.AddRange(paymentsRes.Item2);
                    }
                    else
                    {
                        payments = paymentsRes.Item1;
                    }
                }

                #endregion

                // Linking is skipped when any sheet had errors, since those lists may be empty or
                // incomplete.
                if (errors.Count == 0)
                {
                    foreach (var acc in accounts)
                    {
                        // Every row whose ID equals the account's ID is attached; rows whose ID
                        // matches no account are not attached anywhere. Example: account "A1" with
                        // person rows "A1", "A1" and payment row "A1" gets two controlling persons
                        // and one payment.
                        acc.Item2.ControllingPerson = ctrlPersons.Where(cp => cp.Item1 == acc.Item1)
                            .Select(cp => cp.Item2).ToList().AsList();

                        acc.Item2.Payment = payments.Where(cp => cp.Item1 == acc.Item1)
                            .Select(cp => cp.Item2).ToList().AsList();

                        // An account whose holder is an individual (IsJur false) must have no
                        // controlling persons; each such account adds one error naming its record
                        // ID.
                        if (!acc.Item2.IsJur)
                        {
                            if (acc.Item2.ControllingPerson.Count > 0)
                            {
                                errors.Add(new ImportError() { 
                                    WorkSheetName = "Рахунок (AccountReport)", 
                                    Message = "ID запису = " + acc.Item1 + ". Якщо власник рахунку - фізична особа, то не може бути вказано жодної контролюючої особи." 
                                });
                            }
                        }
                    }
                    
                }

                if (errors.Count > 0)
                {
                    StringBuilder sb = new StringBuilder();

                    // Errors are grouped by sheet name, and each group is printed under a "====
                    // sheet ====" header followed by blank lines.
                    var errGroup = errors.GroupBy(e => e.WorkSheetName);

                    foreach (var err in errGroup)
                    {
                        sb.AppendLine($"==== {err.Key} ====");
                        sb.AppendLine();
                        // Each error text is HTML-encoded before joining, since it may contain
                        // cell values from the file.
                        sb.AppendLine(String.Join('\n',err.Select(e => WebUtility.HtmlEncode(e.ToString()))));

                        sb.AppendLine();
                        sb.AppendLine();
                    }

                    return new Tuple<List<CrsAccountReportDataModel>, ImportError>(null,
                        new ImportError(sb.ToString()));
                }

                // Only the account models are returned; the record IDs were used only for linking
                // and are dropped here.
                return new Tuple<List<CrsAccountReportDataModel>, ImportError>(
                        accounts.Select(a => a.Item2).ToList().AsList(), null);
            }

        }

        /// <summary>
        /// Записує дані excel документа в datatable
        /// </summary>
        /// <param name="csvData">Дані excel докумен</param>
        /// <returns>Datatable</returns>
        private Tuple<DataTable, ImportError> GetDataTableFromExcel(ExcelDataReader csvData, string workSheetName)
        {
            // Copies the current sheet into a DataTable of strings after checking its headers.
            // Column names come from the reader's schema, and each data row becomes one table row,
            // with cells that are blank after trimming left as DBNull.
            var tbl = new DataTable();

            // The schema is checked against the template before any row is read, so a wrong layout
            // reads no data.
            var columns = csvData.GetColumnSchema();

            var isColumnsMatch = AllColumnsMatch(columns, workSheetName);
            if (!isColumnsMatch.Item1)
            {
                return new Tuple<DataTable, ImportError>(null, isColumnsMatch.Item2);
            }

            foreach (var col in columns)
            {
                tbl.Columns.Add(col.ColumnName);
            }
            // Every data row is added, including a row whose cells are all blank; in the sheet
            // readers such a row has no ID and gets the matching error.
            while (csvData.Read())
            {
                DataRow row = tbl.NewRow();
                for (var i = 0; i < csvData.FieldCount; i++)
                {
                    // Values are trimmed; a blank cell keeps DBNull, whose ToString() is the empty
                    // string, which is why the sheet readers test with IsNullOrEmpty.
                    var val = csvData.GetString(i)?.Trim();

                    if (!string.IsNullOrEmpty(val))
                    {
                        row[i] = val;
                    }
                }

                tbl.Rows.Add(row);
            }
            return new Tuple<DataTable, ImportError>(tbl,null);
        }

        /// <summary>
        /// Перевірка заголовків Excel документу на відповідність шаблону
        /// </summary>
        /// <param name="columns">Columns of Headings</param>
        /// <returns>True or False</returns>
        private Tuple<bool, ImportError> AllColumnsMatch(IReadOnlyCollection<DbColumn> columns, string workSheetName)
        {
            // Compares the sheet's header names with the template captions for that sheet: the
            // count must be equal and the names must match position by position, ignoring case.
            // All mismatched positions are listed in one error, not just the first.
            var captions = DocExcelImportHelper.GetCaptions(workSheetName);

            // No template for the sheet name counts as a column-count mismatch, so an unknown
            // sheet cannot pass.
            if (captions == null || columns.Count != captions.Count)
            {
                return new Tuple<bool, ImportError>(false,
                     new ImportError()
                     {
                         WorkSheetName = workSheetName,
                         Message = $"Лист '{workSheetName}'. Кількість колонок в файлі не відповідає затвердженій структурі."
                     });
            }

            var sb = new StringBuilder();

            var cols = columns.ToArray();
            for (int i = 0; i < columns.Count; i++)
            {
                var col = cols[i];
                var caption = captions[i];

                // Only the caption Key is compared; a header "account number" matches a caption
                // key "Account Number", while two swapped columns are reported as two mismatches.
                if (!caption.Key.Equals(col.ColumnName, StringComparison.InvariantCultureIgnoreCase))
                {
                    sb.AppendLine($"Колонка '{WebUtility.HtmlEncode(col.ColumnName)}' не відповідає шаблону '{caption.Key}'.");
                }
            }

            if (sb.Length > 0)
            {
                // The header text starts with the sheet name and ends with two <br> tags, so the
                // list of bad columns follows as HTML.
                sb.Insert(0, $"Лист '{workSheetName}'. Перевірте відповідність колонок у файлі затвердженому шаблону.<br><br>");

                return new Tuple<bool, ImportError>(false,
                     new ImportError() { WorkSheetName = workSheetName, Message = sb.ToString() });
            }

            return new Tuple<bool, ImportError>(true, null);
        }

        /// <summary>
        /// Зчитує дані таблиці 'Рахунок (AccountReport)'
        /// </summary>
        /// <param name="tbl">таблиця excel</param>
        /// <returns>Записи із таблиці та помилки якщо є</returns>
        private Tuple<List<Tuple<string, CrsAccountReportDataModel>>, List<ImportError>> GetAccountsFromTable(DataTable tbl,
            string workSheetName, string sendingCompanyIN)
        {
            // Turns each row of the accounts sheet into a CrsAccountReportDataModel by reading
            // columns strictly in template order through the cursor cl. With the helpers below, a
            // row spans 8 account columns, 34 person columns, 18 organisation columns and one
            // holder-type column: 61 in all.
            List<Tuple<string, CrsAccountReportDataModel>> accounts = new List<Tuple<string, CrsAccountReportDataModel>>();
            List<ImportError> errors = new List<ImportError>();

            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                try
                {
                    DataRow row = tbl.Rows[i];
                    // rowNum counts data rows from 1 and does not count the header row, so the
                    // first data row is reported as row 1.
                    var rowNum = i + 1;
                    int cl;

                    var cols = row.Table.Columns;

                    // Each imported account gets a new random DocRefId and is marked OECD1; with
                    // sending company code "ab12" the id looks like "UA-AB12-" followed by an
                    // upper-case GUID.
                    var acc = new CrsAccountReportDataModel()
                    {
                        DocSpec = new DocSpec()
                        {
                            DocRefId = "UA-" + sendingCompanyIN.ToUpper() + "-" + Guid.NewGuid().ToString().ToUpper(),
                            DocTypeIndic = CrsDocTypeIndic.OECD1
                        },
                        AccountNumber = new AccountNumber(),
                        AccountBalance = new Amount()
                    };

                    //idзаписю
                    cl = -1;
                    // cl starts at -1, so the pre-increment reads column 0, the record ID; every
                    // later read advances cl by one more column.
                    var accId = row[cols[++cl]].ToString();
                    if (string.IsNullOrEmpty(accId))
                    {
                        errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, "Не вказано ID запису рахунку."));
                    }

                    //значення номеру "Номер рахунку на який посилається Відправник"
                    var str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        acc.AccountNumber.Value = row[cols[cl]].ToString();
                    }

                    //Значення "Тип номеру, на який посилається Відправник"
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        // A value is accepted only if it is not a plain number and names a defined
                        // member, ignoring case. The number test is needed because Enum.TryParse
                        // also accepts numeric text such as "5" even when no member has that
                        // value.
                        if (int.TryParse(row[cols[cl]].ToString(), out _)
                                || !Enum.TryParse(row[cols[cl]].ToString(), true, out CrsAcctNumberType numbType))
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(enumError, row[cols[cl]])));
                        }
                        else
                        {
                            acc.AccountNumber.AcctNumberTypeValue = numbType;
                        }
                    }

                    //Незадокументований
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        // The three flag columns accept only "1" for true; an empty cell leaves
                        // the flag unset, and any other text such as "0" or "yes" is an error.
                        if (string.Equals(row[cols[cl]].ToString(), "1"))
                        { 
                            acc.AccountNumber.UndocumentedAccountValue = true;
                        }
                        else
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(valueError, row[cols[cl]])));
                        }
                    }

                    //Закритий
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (string.Equals(row[cols[cl]].ToString(), "1"))
                        { 
                            acc.AccountNumber.ClosedAccountValue = true;
                        }
                        else
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(valueError, row[cols[cl]])));
                        }
                    }

                    //Бездіяльний
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (string.Equals(row[cols[cl]].ToString(),"1"))
                        { 
                            acc.AccountNumber.DormantAccountValue = true;
                        }
                        else
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(valueError, row[cols[cl]])));
                        }
                    }

                    //залишок на рахунку
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        // The balance is parsed with invariant culture, so the decimal separator
                        // is '.'; "1500.50" reads as 1500.50.
                        if (decimal.TryParse(row[cols[cl]].ToString(), CultureInfo.InvariantCulture,
                                out decimal dec))
                        {
                            // A negative balance adds an error but is still stored on the model;
                            // the stored value is never returned because the error makes the whole
                            // sheet fail.
                            if (dec < 0M)
                            {
                                errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, "Від'ємна сума залишку на рахунку."));
                            }
                            acc.AccountBalance.Value = dec;
                        }
                        else
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(valueError, row[cols[cl]])));
                        }
                    }

                    //код валюти
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (int.TryParse(row[cols[cl]].ToString(), out _)
                                || !Enum.TryParse(row[cols[cl]].ToString(),true,out CrsCurrCode currCode))
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(enumError, row[cols[cl]])));
                        }
                        else
                        {
                            acc.AccountBalance.CurrCodeValue = currCode;
                        }
                    }

                    //Інформація про власника (Юр особа/фіз особа)
                    var resPerson = GetPerson(row, cols, ref cl,rowNum, workSheetName);
                    // GetPerson always advances the cursor across all 34 person columns, even when
                    // they are empty, so the organisation block that follows starts at the right
                    // column.
                    if (resPerson.Item2 != null)
                    {
                        errors.AddRange(resPerson.Item2);
                    }
                    if(resPerson.Item1 != null)
                    {
                        acc.IsJur = false;
                        acc.Individual = resPerson.Item1;
                    }

                    // Called whether or not a person was found, so the cursor always skips the 18
                    // organisation columns; filling both blocks is caught by the check below.
                    var resOrg = GetOrganisation(row, cols, ref cl, rowNum, workSheetName);
                    if (resOrg.Item2 != null)
                    {
                        errors.AddRange(resOrg.Item2);
                    }
                    if (resOrg.Item1 != null)
                    {
                        acc.IsJur = true;
                        acc.Organisation = resOrg.Item1;
                    }

                    // The holder-type column comes after the organisation block and applies to
                    // organisation holders only.
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (int.TryParse(row[cols[cl]].ToString(), out _)
                                || !Enum.TryParse(row[cols[cl]].ToString(), true, out CrsAcctHolderType acctType))
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(enumError, row[cols[cl]].ToString())));
                        }
                        else
                        {
                            acc.AcctHolderType = acctType;
                        }
                    }

                    // An individual holder may not also have organisation data or a holder type;
                    // both are reported as one error without a column name.
                    if(acc.Individual != null)
                    {
                        if(acc.Organisation != null || acc.AcctHolderType.HasValue)
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, string.Empty, "Власником рахунку не може одночасно бути юридична особа та фізична особа."));
                        }
                    }

                    // A row with neither holder block filled gets an empty placeholder
                    // organisation with one empty name, IN and address, and is marked as a legal
                    // entity.
                    if (acc.Individual == null && acc.Organisation == null)
                    {
                        acc.IsJur = true;
                        acc.Organisation = new Organisation()
                        {
                            ResCountryCode = new List<CrsCountryCode>(),
                            Name = new List<OrganisationName>() { new OrganisationName() },
                            In = new List<InType>() { new InType() },
                            Address = new List<CrsRepAddress>() { new CrsRepAddress() { AddressFix = new AddressFix() } }
                        };
                    }

                    // IDs must be unique within the sheet; the second "A1" is reported against the
                    // first column and is not added. Rows with an empty ID are still added, but
                    // their missing-ID error already makes the sheet fail.
                    if (!string.IsNullOrEmpty(accId) && accounts.Any(a => string.Equals(a.Item1, accId)))
                    {
                        errors.Add(new ImportError(workSheetName, rowNum, cols[0].ColumnName, "Вказано однакові ID запису."));
                    }
                    else
                    {
                        accounts.Add(new Tuple<string, CrsAccountReportDataModel>(accId, acc));
                    }
                }
                catch (Exception e)
                {
                    // An unexpected exception, such as reading past the last column, is recorded
                    // against the row with the exception message, and reading stops at that row
                    // because break leaves the loop.
                    errors.Add(new ImportError(workSheetName, i + 1, null, e.Message));
                    break;
                }
            }

            // The list and the error list never both carry values: either the accounts with null
            // errors, or null with every error.
            return new Tuple<List<Tuple<string, CrsAccountReportDataModel>>, List<ImportError>>(errors.Count == 0 ? accounts : null,
                errors.Count == 0 ? null : errors);
        }

        /// <summary>
        /// Зчитує дані таблиці 'КО (ControllingPerson)'
        /// </summary>
        /// <param name="tbl">таблиця excel</param>
        /// <returns>Записи із таблиці та помилки якщо є</returns>
        private Tuple<List<Tuple<string, ControllingPerson>>, List<ImportError>> GetCtrlPersonsFromTable(DataTable tbl,
            string workSheetName)
        {
            // Reads the controlling-person sheet: record ID, the same 34-column person block used
            // for account holders, then the person type, 36 columns in all.
            List<Tuple<string, ControllingPerson>> ctrlPersons = new List<Tuple<string, ControllingPerson>>();
            List<ImportError> errors = new List<ImportError>();

            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                try
                {
                    DataRow row = tbl.Rows[i];
                    var rowNum = i + 1;
                    int cl;

                    var cols = row.Table.Columns;

                    // The person starts with empty placeholder collections; if the person block is
                    // entirely blank they stay in place, so the controlling person is still added
                    // with empty data.
                    var cp = new ControllingPerson()
                    {
                        Action = RecordAction.Added,
                        Individual = new Person()
                        {
                            ResCountryCode = new List<CrsCountryCode>(),
                            Tin = new List<Tin>() { new Tin() },
                            Address = new List<CrsRepAddress>() { new CrsRepAddress() { AddressFix = new AddressFix() } },
                            BirthInfo = new BirthInfo() { CountryInfo = new CountryInfo() }
                        }
                    };

                    //idзаписю
                    cl = -1;
                    var accId = row[cols[++cl]].ToString();
                    if (string.IsNullOrEmpty(accId))
                    {
                        errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, "Не вказано ID запису для контролюючої особи."));
                    }

                    // GetPerson moves cl past the whole person block, so the next read is the
                    // person-type column.
                    var resPerson = GetPerson(row, cols, ref cl, rowNum, workSheetName);
                    if (resPerson.Item2 != null)
                    {
                        errors.AddRange(resPerson.Item2);
                    }
                    if (resPerson.Item1 != null)
                    {
                        cp.Individual = resPerson.Item1;
                    }

                    var str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (int.TryParse(row[cols[cl]].ToString(), out _)
                                || !Enum.TryParse(row[cols[cl]].ToString(), true, out CrsCtrlgPersonType accType))
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(enumError, row[cols[cl]])));
                        }
                        else
                        {
                            cp.CtrlgPersonTypeValue = accType;
                        }
                    }

                    // A row is added even when it had errors; those errors are returned and the
                    // list is discarded.
                    ctrlPersons.Add(new Tuple<string, ControllingPerson>(accId, cp));
                }
                catch (Exception e)
                {
                    errors.Add(new ImportError(workSheetName, i + 1, null, e.Message));
                    break;
                }
            }

            return new Tuple<List<Tuple<string, ControllingPerson>>, List<ImportError>>(errors.Count == 0 ? ctrlPersons : null,
                errors.Count == 0 ? null : errors);
        }

        /// <summary>
        /// Зчитує дані таблиці 'Виплати (Payment)'
        /// </summary>
        /// <param name="tbl">таблиця excel</param>
        /// <returns>Записи із таблиці та помилки якщо є</returns>
        private Tuple<List<Tuple<string, Payment>>, List<ImportError>> GetPaymentsFromTable(DataTable tbl,
            string workSheetName)
        {
            // Reads the payment sheet: record ID, payment type, amount and currency, four columns.
            // Unlike the account sheet, all three value columns are required.
            List<Tuple<string, Payment>> payments = new List<Tuple<string, Payment>>();
            List<ImportError> errors = new List<ImportError>();

            for (int i = 0; i < tbl.Rows.Count; i++)
            {
                try
                {
                    DataRow row = tbl.Rows[i];
                    var rowNum = i + 1;
                    int cl;

                    var cols = row.Table.Columns;

                    var payment = new Payment()
                    {
                        Action = RecordAction.Added,
                        PaymentAmnt = new Amount()
                    };

                    //idзаписю
                    cl = -1;
                    var accId = row[cols[++cl]].ToString();
                    if (string.IsNullOrEmpty(accId))
                    {
                        errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, "Не вказано ID запису для виплати."));
                    }

                    // An empty payment type is an error of its own, separate from an invalid one,
                    // so an empty cell and a bad code produce different messages.
                    var str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (int.TryParse(row[cols[cl]].ToString(), out _)
                                || !Enum.TryParse(row[cols[cl]].ToString(), true, out CrsPaymentType payType))
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(enumError, row[cols[cl]])));
                        }
                        else
                        {
                            payment.PaymentType = payType;
                        }
                    }
                    else
                    {
                        errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, "Для запису про виплати поле \"Тип виплати (надходження)\" обов'язкове до заповнення"));
                    }

                    //Сума виплати
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        // The payment amount uses invariant parsing like the balance but, unlike
                        // the balance, negative values are not rejected here.
                        if (decimal.TryParse(row[cols[cl]].ToString(), CultureInfo.InvariantCulture,
                                out decimal dec))
                        {
                            payment.PaymentAmnt.Value = dec;
                        }
                        else
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(valueError, row[cols[cl]])));
                        }
                    }
                    else
                    {
                        errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, "Для запису про виплати поле \"Сума виплати (надходження)\" обов'язкове до заповнення"));
                    }

                    //код валюти
                    str = row[cols[++cl]].ToString();
                    if (!string.IsNullOrEmpty(str))
                    {
                        if (int.TryParse(row[cols[cl]].ToString(), out _)
                                || !Enum.TryParse(row[cols[cl]].ToString(), true, out CrsCurrCode currCode))
                        {
                            errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, string.Format(enumError, row[cols[cl]])));
                        }
                        else
                        {
                            payment.PaymentAmnt.CurrCodeValue = currCode;
                        }
                    }
                    else
                    {
                        errors.Add(new ImportError(workSheetName, rowNum, cols[cl].ColumnName, "Для запису про виплати поле \"Код валюти\" обов'язкове до заповнення"));
                    }

                    // Rows are kept in file order; linking to accounts happens later in
                    // ConvertExcel.
                    payments.Add(new Tuple<string, Payment>(accId, payment));

                }
                catch (Exception e)
                {
                    errors.Add(new ImportError(workSheetName, i + 1, null, e.Message));
                    break;
                }
            }

            return new Tuple<List<Tuple<string, Payment>>, List<ImportError>>(errors.Count == 0 ? payments : null,
                errors.Count == 0 ? null : errors);
        }

        #region Person helpers

        /// <summary>
        /// Формування інформації про власника 
        /// </summary>
        /// <param name="row">DataRow</param>
        /// <param name="columns">Колонки таблиці</param>
        /// <param name="i">лічильник</param>
        /// <param name="rowIndex">Індекс запису</param>
        /// <param name="workSheetName">Лист Excel в якому сидить запис</param>
        /// <returns></returns>
        private Tuple<Person, List<ImportError>> GetPerson(DataRow row, DataColumnCollection columns, ref int i,
            int rowIndex, string workSheetName)
        {
            // Reads a 34-column person block starting after the cursor: one residence-country
            // column, then TIN (2), name (14), address (12) and birth info (5). A person is
            // returned only when some part was filled and nothing failed; an all-blank block
            // returns null with no errors, which lets the caller treat the holder as not an
            // individual.
            var errors = new List<ImportError>();

            // fill records whether any part of the block had data; a person made only of default
            // placeholders is not returned.
            bool fill = false;
            

            //Адреса інформація про грмадянство/податкове резиденство
            var person = new Person()
            {
                ResCountryCode = new List<CrsCountryCode>(),
                Tin = new List<Tin>() { new Tin() },
                Address = new List<CrsRepAddress>() { new CrsRepAddress() { AddressFix = new AddressFix() } },
                BirthInfo = new BirthInfo() { CountryInfo = new CountryInfo() }
            };

            string str;

            //ResCountryCode
            str = row[columns[++i]].ToString();
            if (!string.IsNullOrEmpty(str))
            {
                // Several residence countries are separated by ';'; each is validated separately,
                // so "UA;5" keeps UA and reports 5.
                var values = row[columns[i]].ToString()
                .Split(splitChar, StringSplitOptions.TrimEntries);

                foreach (var val in values)
                {
                    if (int.TryParse(val, out _)
                        || !Enum.TryParse(val, true, out CrsCountryCode res))
                    {
                        errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, val)));
                    }
                    else
                    {
                        person.ResCountryCode.Add(res);
                    }
                }

                fill = true;
            }

            // Each helper advances i by its own fixed column count, so the order of these calls
            // must follow the template column order.
            var resIndividualTin = GetIndividualTin(row, columns, ref i, rowIndex, workSheetName);
            if (resIndividualTin.Item2 != null)
            {
                errors.AddRange(resIndividualTin.Item2);
            }
            if (resIndividualTin.Item1 != null && resIndividualTin.Item1.Any())
            {
                person.Tin = resIndividualTin.Item1;
                fill = true;
            }

            var resIndividualName = GetIndividualName(row, columns, ref i, rowIndex, workSheetName);
            if (resIndividualName.Item2 != null)
            {
                errors.AddRange(resIndividualName.Item2);
            }
            if (resIndividualName.Item1 != null && resIndividualName.Item1.Any())
            {
                person.Name = resIndividualName.Item1;
                fill = true;
            }

            var resAddress = GetAddress(row, columns, ref i, rowIndex, workSheetName);
            if (resAddress.Item2 != null)
            {
                errors.AddRange(resAddress.Item2);
            }
            if (resAddress.Item1 != null && resAddress.Item1.Any())
            {
                person.Address = resAddress.Item1;
                fill = true;
            }

            var resBirthInfo = GetIndividualBirthInfo(row, columns, ref i, rowIndex, workSheetName);
            if (resBirthInfo.Item2 != null)
            {
                errors.AddRange(resBirthInfo.Item2);
            }
            if (resBirthInfo.Item1 != null)
            {
                person.BirthInfo = resBirthInfo.Item1;
                fill = true;
            }

            // Errors win over data: even a filled person is dropped when any part failed.
            return new Tuple<Person, List<ImportError>>(errors.Count == 0 && fill ? person : null,
                errors.Count == 0 ? null : errors);
        }

        /// <summary>
        /// ТІН
        /// </summary>
        /// <param name="row">DataRow</param>
        /// <param name="columns">columns</param>
        /// <param name="i">i</param>
        /// <param name="rowIndex">Індекс запису</param>
        /// <param name="workSheetName">Лист Excel в якому сидить запис</param>
        /// <returns></returns>
        private Tuple<List<Tin>, List<ImportError>> GetIndividualTin(DataRow row, DataColumnCollection columns, ref int i,
            int rowIndex, string workSheetName)
        {
            // Reads two columns, TIN values and issuing countries, and aligns them by position
            // into Tin objects. Example: TIN "111;222" with issuers "UA;UA" gives two Tins each
            // issued by UA.
            List<Tin> tins = new List<Tin>();
            List<ImportError> errors = new List<ImportError>();

            // rowCount always equals tins.Count after each column, so the padding below adds
            // exactly the missing entries.
            var rowCount = tins.Count;
            
            //5 tin
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var tinsVal = row[columns[i]].ToString()
                .Split(splitChar, StringSplitOptions.TrimEntries);

                for (int j = 0; j < tinsVal.Length; j++)
                {
                    tins.Add(new Tin()
                    {
                        Value = string.IsNullOrEmpty(tinsVal[j]) ? null : tinsVal[j]
                    });
                }

                rowCount = tins.Count;
            }

            //issuedby
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var codes = row[columns[i]].ToString()
                .Split(splitChar, StringSplitOptions.TrimEntries);

                // More issuers than TINs pad the list with empty Tins; "111" with issuers "UA;UA"
                // gives a second Tin that has an issuer but no number.
                if (codes.Length > tins.Count)
                {
                    for (int j = 0; j < codes.Length - rowCount; j++)
                    {
                        tins.Add(new Tin());
                    }
                    rowCount = tins.Count;
                }

                for (int j = 0; j < codes.Length; j++)
                {
                    if (string.IsNullOrEmpty(codes[j]))
                    {
                        tins[j].IssuedBy = null;
                    }
                    else
                    {
                        // An empty slot, such as the middle of "UA;;UA", clears IssuedBy for that
                        // position instead of being an error.
                        if (int.TryParse(codes[j], out _)
                             || !Enum.TryParse(codes[j], true, out CrsCountryCode res))
                        {
                            errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, codes[j])));
                        }
                        else
                        {
                            tins[j].IssuedBy = res;
                        }
                    }
                }
            }

            // An empty list with no errors means both columns were blank; GetPerson then keeps its
            // default single empty Tin.
            return new Tuple<List<Tin>, List<ImportError>>(errors.Count == 0 ? tins : null,
                errors.Count == 0 ? null : errors);
        }

        /// <summary>
        /// Ім'я Особи
        /// </summary>
        /// <param name="row">DataRow</param>
        /// <param name="columns">columns</param>
        /// <param name="i">i</param>
        /// <param name="rowIndex">Індекс запису</param>
        /// <param name="workSheetName">Лист Excel в якому сидить запис</param>
        /// <returns></returns>
        private Tuple<List<Name>, List<ImportError>> GetIndividualName(DataRow row, DataColumnCollection columns, ref int i,
            int rowIndex, string workSheetName)
        {
            // Reads 14 columns into Name objects: name type, first name and its type, last name
            // and its type, middle names and their types, preceding title, titles, name prefix and
            // its type, generation identifiers, suffixes and general suffix. The ';' position
            // links values across columns, and any column with more entries than there are names
            // pads the list with empty names.
            List<Name> names = new List<Name>();
            List<ImportError> errors = new List<ImportError>();

            var rowCountName = names.Count;

            //5 lastname
            string colLastName;

            //2 CrsNameType
            i++;
            // Each name-type entry creates a Name; an empty entry leaves NameType null rather than
            // failing.
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var types = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);
                foreach (var val in types)
                {
                    var name = new Name()
                    {
                        FirstName = new Name_FirstName(),
                        MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                        LastName = new Name_LastName(),
                        NamePrefix = new Name_NamePrefix()
                    };
                    names.Add(name);

                    if (string.IsNullOrEmpty(val))
                    {
                        name.NameType = null;
                    }
                    else
                    {
                        if (int.TryParse(val, out _)
                            || !Enum.TryParse(val, true, out CrsNameType res))
                        {
                            errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, val)));
                        }
                        else
                        {
                            name.NameType = res;
                        }
                    }
                }

                rowCountName = names.Count;
            }

            //3 FirstName
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var firstNames = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                // Padding adds exactly the shortfall; with one name type and first names "A;B",
                // one empty Name is added so "B" has a place.
                if (firstNames.Length > names.Count)
                {
                    for (int j = 0; j < firstNames.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < firstNames.Length; j++)
                {
                    names[j].FirstName.Value = string.IsNullOrEmpty(firstNames[j]) ? null : firstNames[j];
                }
            }

            //2 CrsNameType
            colLastName = columns[i].ColumnName;
            // The column just read for first names was saved as colLastName, so a missing first
            // name is reported against that column.
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var types = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (types.Length > names.Count)
                {
                    for (int j = 0; j < types.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < types.Length; j++)
                {
                    // Type columns store their text as-is in xnlNameType without enum validation,
                    // unlike NameType above.
                    names[j].FirstName.xnlNameType = string.IsNullOrEmpty(types[j]) ? null : types[j];
                }
            }

            //5 lastname
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var lastNames = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (lastNames.Length > names.Count)
                {
                    for (int j = 0; j < lastNames.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < lastNames.Length; j++)
                {
                    names[j].LastName.Value = string.IsNullOrEmpty(lastNames[j]) ? null : lastNames[j];
                }
            }

            //2 CrsNameType
            var actLastName = columns[i].ColumnName;
            // The last-name column was saved as actLastName, the column a missing surname is
            // reported against.
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var types = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (types.Length > names.Count)
                {
                    for (int j = 0; j < types.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < types.Length; j++)
                {
                    names[j].LastName.xnlNameType = string.IsNullOrEmpty(types[j]) ? null : types[j];
                }
            }

            //1 MiddleName
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var mNames = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);


                if (mNames.Length > names.Count)
                {
                    for (int j = 0; j < mNames.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < mNames.Length; j++)
                {
                    // Within one name, '#' separates middle names and empty parts are dropped;
                    // "A#B;C" gives the first name two middle names and the second one.
                    var mNames2 = mNames[j].Split(splitSubChar, StringSplitOptions.RemoveEmptyEntries).AsList();

                    var mItems = new List<Name_MiddleName>();

                    for (int k = 0; k < mNames2.Count; k++)
                    {
                        mItems.Add(new Name_MiddleName()
                        {
                            Value = string.IsNullOrEmpty(mNames2[k]) ? null : mNames2[k]
                        });
                    }

                    // An entry with no middle-name parts keeps the name's default single empty
                    // MiddleName.
                    names[j].MiddleName = mItems.Count > 0 ? mItems : names[j].MiddleName;
                }
            }

            //2 CrsNameType
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var types = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (types.Length > names.Count)
                {
                    for (int j = 0; j < types.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < types.Length; j++)
                {
                    var tps = types[j].Split(splitSubChar, StringSplitOptions.RemoveEmptyEntries).AsList();

                    // Types are matched to middle names by '#' position, and extra types add
                    // middle names that have only a type.
                    if (tps.Count > names[j].MiddleName.Count)
                    {
                        var count = tps.Count - names[j].MiddleName.Count;
                        for (int k = 0; k < count; k++)
                        {
                            names[j].MiddleName.Add(new Name_MiddleName());
                        }
                    }

                    for (int k = 0; k < tps.Count; k++)
                    {
                        names[j].MiddleName[k].xnlNameType = string.IsNullOrEmpty(tps[k]) ? null : tps[k];
                    }
                }
            }

            //5 PrecedingTitle
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var pTitles = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (pTitles.Length > names.Count)
                {
                    for (int j = 0; j < pTitles.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < pTitles.Length; j++)
                {
                    names[j].PrecedingTitle = string.IsNullOrEmpty(pTitles[j]) ? null : pTitles[j];
                }
            }

            //5 Титули після
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var pTitles = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (pTitles.Length > names.Count)
                {
                    for (int j = 0; j < pTitles.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < pTitles.Length; j++)
                {
                    // Titles, generation identifiers and suffixes are '#'-lists stored as plain
                    // string lists, so "A#B" gives two titles for that name.
                    names[j].Title = pTitles[j].Split(splitSubChar, StringSplitOptions.RemoveEmptyEntries).AsList();
                }
            }

            //5 namePrefix
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var namePrefix = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (namePrefix.Length > names.Count)
                {
                    for (int j = 0; j < namePrefix.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < namePrefix.Length; j++)
                {
                    names[j].NamePrefix.Value = string.IsNullOrEmpty(namePrefix[j]) ? null : namePrefix[j];
                }
            }

            //2 CrsNameType
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var types = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (types.Length > names.Count)
                {
                    for (int j = 0; j < types.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < types.Length; j++)
                {
                    names[j].NamePrefix.xnlNameType = string.IsNullOrEmpty(types[j]) ? null : types[j];
                }
            }

            //5 GenerationIdentifier
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var gnIden = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (gnIden.Length > names.Count)
                {
                    for (int j = 0; j < gnIden.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < gnIden.Length; j++)
                {
                    names[j].GenerationIdentifier = gnIden[j].Split(splitSubChar, StringSplitOptions.RemoveEmptyEntries).AsList();
                }
            }

            //5 Suffix
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var suffix = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (suffix.Length > names.Count)
                {
                    for (int j = 0; j < suffix.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < suffix.Length; j++)
                {
                    names[j].Suffix = suffix[j].Split(splitSubChar, StringSplitOptions.RemoveEmptyEntries).AsList();
                }
            }

            //5 GeneralSuffix
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var jurs = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (jurs.Length > names.Count)
                {
                    for (int j = 0; j < jurs.Length - rowCountName; j++)
                    {
                        names.Add(new Name()
                        {
                            FirstName = new Name_FirstName(),
                            MiddleName = new List<Name_MiddleName>() { new Name_MiddleName() },
                            LastName = new Name_LastName(),
                            NamePrefix = new Name_NamePrefix()
                        });
                    }
                    rowCountName = names.Count;
                }

                for (int j = 0; j < jurs.Length; j++)
                {
                    names[j].GeneralSuffix = string.IsNullOrEmpty(jurs[j])? null : jurs[j];
                }
            }

            // Once any name exists, every name must have both a first and a last name; one error
            // of each kind is reported even when several names lack the value.
            if (names.Count > 0)
            {
                if (names.Any(n => string.IsNullOrEmpty(n.FirstName.Value)))
                {
                    errors.Add(new ImportError(workSheetName, rowIndex, colLastName, "Для фізичної особи поле \"Власне ім'я\" обов'язкове до заповнення."));
                }

                if (names.Any(n => string.IsNullOrEmpty(n.LastName.Value)))
                {
                    errors.Add(new ImportError(workSheetName, rowIndex, actLastName, "Для фізичної особи поле \"Прізвище\" обов'язкове до заповнення."));
                }
            }

            // An empty list with no errors means the whole name section was blank.
            return new Tuple<List<Name>, List<ImportError>>(errors.Count == 0 ? names : null,
                errors.Count == 0 ? null : errors);
        }

        /// <summary>
        /// Адреса Особи
        /// </summary>
        /// <param name="row">DataRow</param>
        /// <param name="columns">columns</param>
        /// <param name="i">i</param>
        /// <param name="rowIndex">Індекс запису</param>
        /// <param name="workSheetName">Лист Excel в якому сидить запис</param>
        /// <returns></returns>
        private Tuple<List<CrsRepAddress>, List<ImportError>> GetAddress(DataRow row, DataColumnCollection columns, ref int i,
            int rowIndex, string workSheetName)
        {
            // Reads 12 address columns: legal address type, country code, street, building, suite,
            // floor, district, post office box, post code, city, country subentity and free-form
            // address. Each column is split by ';' and aligned by position, so the second value in
            // every column belongs to the second address.
            List<CrsRepAddress> addresses = new List<CrsRepAddress>();
            List<ImportError> errors = new List<ImportError>();

            var rowCountAdr = addresses.Count;

            //1
            i++;
            // Each legal-address-type entry starts a new address; the types are validated as enum
            // codes in the same way as country codes.
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var types = row[columns[i]].ToString()
                .Split(splitChar, StringSplitOptions.TrimEntries);

                foreach (var val in types)
                {
                    var adr = new CrsRepAddress() { AddressFix = new AddressFix() };
                    addresses.Add(adr);

                    if (string.IsNullOrEmpty(val))
                    {
                        adr.LegalAddressTypeValue = null;
                    }
                    else
                    {
                        if (int.TryParse(val, out _)
                             || !Enum.TryParse(val, true, out CrsLegalAddressType res))
                        {
                            errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, val)));
                        }
                        else
                        {
                            adr.LegalAddressTypeValue = res;
                        }
                    }
                }

                rowCountAdr = addresses.Count;
            }

            //23 CountryCode
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var countriesVal = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                // The same padding rule as for names: extra entries in later columns add empty
                // addresses with an AddressFix part.
                if (countriesVal.Length > addresses.Count)
                {
                    for (int j = 0; j < countriesVal.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < countriesVal.Length; j++)
                {
                    if (string.IsNullOrEmpty(countriesVal[j]))
                    {
                        addresses[j].CountryCode = null;
                    }
                    else
                    {
                        if (int.TryParse(countriesVal[j], out _)
                            || !Enum.TryParse(countriesVal[j], true, out CrsCountryCode res))
                        {
                            errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, countriesVal[j])));
                        }
                        else
                        {
                            addresses[j].CountryCode = res;
                        }
                    }
                }
            }

            //25 Street
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var streets = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (streets.Length > addresses.Count)
                {
                    for (int j = 0; j < streets.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < streets.Length; j++)
                {
                    addresses[j].AddressFix.Street = string.IsNullOrEmpty(streets[j]) ? null : streets[j];
                }
            }

            //26 BuildingIdentifier
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var builds = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (builds.Length > addresses.Count)
                {
                    for (int j = 0; j < builds.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < builds.Length; j++)
                {
                    addresses[j].AddressFix.BuildingIdentifier = string.IsNullOrEmpty(builds[j]) ? null : builds[j];
                }
            }

            // The next three columns fill suite, floor and district in that order; the shared
            // local name suites does not reflect which field is set.
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var suites = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (suites.Length > addresses.Count)
                {
                    for (int j = 0; j < suites.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < suites.Length; j++)
                {
                    addresses[j].AddressFix.SuiteIdentifier = string.IsNullOrEmpty(suites[j]) ? null : suites[j];
                }
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var suites = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (suites.Length > addresses.Count)
                {
                    for (int j = 0; j < suites.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < suites.Length; j++)
                {
                    addresses[j].AddressFix.FloorIdentifier = string.IsNullOrEmpty(suites[j]) ? null : suites[j];
                }
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var suites = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (suites.Length > addresses.Count)
                {
                    for (int j = 0; j < suites.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < suites.Length; j++)
                {
                    addresses[j].AddressFix.DistrictName = string.IsNullOrEmpty(suites[j]) ? null : suites[j];
                }
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var pobs = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (pobs.Length > addresses.Count)
                {
                    for (int j = 0; j < pobs.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < pobs.Length; j++)
                {
                    addresses[j].AddressFix.POB = string.IsNullOrEmpty(pobs[j]) ? null : pobs[j];
                }
            }

            //29 PostCode
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var postCodes = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (postCodes.Length > addresses.Count)
                {
                    for (int j = 0; j < postCodes.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < postCodes.Length; j++)
                {
                    addresses[j].AddressFix.PostCode = string.IsNullOrEmpty(postCodes[j]) ? null : postCodes[j];
                }
            }

            //30 City
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var cities = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (cities.Length > addresses.Count)
                {
                    for (int j = 0; j < cities.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < cities.Length; j++)
                {
                    addresses[j].AddressFix.City = string.IsNullOrEmpty(cities[j]) ? null : cities[j];
                }
            }

            //28
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var cities = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (cities.Length > addresses.Count)
                {
                    for (int j = 0; j < cities.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < cities.Length; j++)
                {
                    addresses[j].AddressFix.CountrySubentity = string.IsNullOrEmpty(cities[j]) ? null : cities[j];
                }
            }

            


            // The free-form address is the last address column; after it the cursor points to the
            // next block's last-consumed column.
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var freeAdr = row[columns[i]].ToString()
                .Split(splitChar, StringSplitOptions.TrimEntries);

                if (freeAdr.Length > addresses.Count)
                {
                    for (int j = 0; j < freeAdr.Length - rowCountAdr; j++)
                    {
                        addresses.Add(new CrsRepAddress() { AddressFix = new AddressFix() });
                    }
                    rowCountAdr = addresses.Count;
                }

                for (int j = 0; j < freeAdr.Length; j++)
                {
                    addresses[j].AddressFree = string.IsNullOrEmpty(freeAdr[j]) ? null : freeAdr[j];
                }
            }

            // No address column is required; an all-blank section returns an empty list, and the
            // caller keeps its default address.
            return new Tuple<List<CrsRepAddress>, List<ImportError>>(errors.Count == 0 ? addresses : null,
                errors.Count == 0 ? null : errors);
        }

        /// <summary>
        /// Інформація про народження
        /// </summary>
        /// <param name="row">DataRow</param>
        /// <param name="columns">columns</param>
        /// <param name="i">i</param>
        /// <param name="rowIndex">Індекс запису</param>
        /// <param name="workSheetName">Лист Excel в якому сидить запис</param>
        /// <returns></returns>
        private Tuple<BirthInfo, List<ImportError>> GetIndividualBirthInfo(DataRow row, DataColumnCollection columns, ref int i,
            int rowIndex, string workSheetName)
        {
            // Reads five birth columns: date, city, city subentity, country code and former
            // country name. The result is returned only when something was filled and no error
            // occurred.
            var birthInfo = new BirthInfo() { CountryInfo = new CountryInfo() };
            List<ImportError> errors = new List<ImportError>();

            bool isChanged = false;

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                // No format provider is passed, so the date is read with the current culture's
                // rules, and the accepted day/month order depends on the server's culture
                // settings.
                if (DateTime.TryParse(row[columns[i]].ToString(), out DateTime dt))
                {
                    birthInfo.BirthDateValue = dt;
                    isChanged = true;
                }
                else
                {
                    errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(valueError, row[columns[i]])));
                }
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                birthInfo.City = row[columns[i]].ToString();
                isChanged = true;
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                birthInfo.CitySubentity = row[columns[i]].ToString();
                isChanged = true;
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                // Birth country uses the same test as other codes, written inverted: accepted only
                // when it is not a number and is a defined member.
                if (!int.TryParse(row[columns[i]].ToString(), out _) &&
                            Enum.TryParse(row[columns[i]].ToString(), true, out CrsCountryCode code))
                {
                    birthInfo.CountryInfo.CountryCode = code;
                    isChanged = true;
                }
                else
                {
                    errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, row[columns[i]])));
                }
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                birthInfo.CountryInfo.FormerCountryName = row[columns[i]].ToString();
                isChanged = true;
            }

            // The former-country-name column is remembered so the conflict error below points at
            // it.
            var colBirth2 = columns[i].ColumnName;

            if (isChanged)
            {
                // A birth country code and a former country name are mutually exclusive; filling
                // both is an error.
                if (birthInfo.CountryInfo.CountryCode.HasValue
                    && !string.IsNullOrEmpty(birthInfo.CountryInfo.FormerCountryName))
                {
                    errors.Add(new ImportError(workSheetName, rowIndex, colBirth2,
                        "В розділі про народження не може одночасно бути заповнено \"Код країни народження\" та \"Попередня назва країни\"."));
                }
            }

            return new Tuple<BirthInfo, List<ImportError>>(errors.Count == 0 && isChanged ? birthInfo : null,
                errors.Count == 0 ? null : errors);
        }

        #endregion

        #region Organisation helpers

        private Tuple<Organisation, List<ImportError>> GetOrganisation(DataRow row, DataColumnCollection columns, ref int i,
            int rowIndex, string workSheetName)
        {
            // Reads an 18-column organisation block: residence countries, IN (3), name (2) and
            // address (12). Like GetPerson, it returns an organisation only when something was
            // filled and no part failed, so an all-blank block returns null.
            List<ImportError> errors = new List<ImportError>();
            bool fill = false;

            var organisation = new Organisation()
            {
                ResCountryCode = new List<CrsCountryCode>(),
                Name = new List<OrganisationName> { new OrganisationName() },
                In = new List<InType> { new InType() },
                Address = new List<CrsRepAddress>() { new CrsRepAddress() { AddressFix = new AddressFix() } }
            };

            // Residence countries use the same ';' list and enum rules as for persons.
            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var countriesValues = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                foreach (var val in countriesValues)
                {
                    if (int.TryParse(val, out _)
                            || !Enum.TryParse(val, true, out CrsCountryCode res))
                    {
                        errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, val)));
                    }
                    else
                    {
                        organisation.ResCountryCode.Add(res);
                    }
                }
                fill = true;
            }

            // The sub-readers run in template order and each advances i past its own columns.
            var resOrgIn = GetOrganisationIn(row, columns, ref i, rowIndex, workSheetName);
            if (resOrgIn.Item2 != null)
            {
                errors.AddRange(resOrgIn.Item2);
            }
            if (resOrgIn.Item1 != null && resOrgIn.Item1.Any())
            {
                organisation.In = resOrgIn.Item1;
                fill = true;
            }

            var resOrgName = GetOrganisationName(row, columns, ref i, rowIndex, workSheetName);
            if (resOrgName.Item2 != null)
            {
                errors.AddRange(resOrgName.Item2);
            }
            if (resOrgName.Item1 != null && resOrgName.Item1.Any())
            {
                organisation.Name = resOrgName.Item1;
                fill = true;
            }

            var resOrgAddress = GetAddress(row, columns, ref i, rowIndex, workSheetName);
            if(resOrgAddress.Item2 != null)
            {
                errors.AddRange(resOrgAddress.Item2);
            }
            if(resOrgAddress.Item1 != null && resOrgAddress.Item1.Any())
            {
                organisation.Address = resOrgAddress.Item1;
                fill = true;
            }

            // The placeholder collections set above remain for any part that was blank.
            return new Tuple<Organisation, List<ImportError>>(errors.Count == 0 && fill ? organisation : null,
                errors.Count == 0 ? null : errors);
        }

        private Tuple<List<InType>, List<ImportError>> GetOrganisationIn(DataRow row, DataColumnCollection columns, ref int i,
            int rowIndex, string workSheetName)
        {
            // Reads three columns, IN value, issuing country and IN type, and aligns them by ';'
            // position like TINs.
            var ins = new List<InType>();
            var errors = new List<ImportError>();

            var rowCountOrg = ins.Count;

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var vals = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                foreach (var val in vals)
                {
                    var o = new InType();
                    o.Value = string.IsNullOrEmpty(val) ? null : val;
                    ins.Add(o);
                }

                rowCountOrg = ins.Count;
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var codes = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (codes.Length > ins.Count)
                {
                    for (int j = 0; j < codes.Length - rowCountOrg; j++)
                    {
                        ins.Add(new InType());
                    }
                    rowCountOrg = ins.Count;
                }

                for (int j = 0; j < codes.Length; j++)
                {
                    if (string.IsNullOrEmpty(codes[j]))
                    {
                        ins[j].IssuedBy = null;
                    }
                    else
                    {
                        if (int.TryParse(codes[j], out _) 
                            || !Enum.TryParse(codes[j], true, out CrsCountryCode res))
                        {
                            errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, codes[j])));
                        }
                        else
                        {
                            ins[j].IssuedBy = res;
                        }
                    }
                }
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var tTypes = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (tTypes.Length > ins.Count)
                {
                    for (int j = 0; j < tTypes.Length - rowCountOrg; j++)
                    {
                        ins.Add(new InType());
                    }
                    rowCountOrg = ins.Count;
                }

                for (int j = 0; j < tTypes.Length; j++)
                {
                    // The IN type is stored as given text; only the issuing country is checked
                    // against the enum.
                    ins[j].INType = string.IsNullOrEmpty(tTypes[j]) ? null : tTypes[j];
                }
            }

            return new Tuple<List<InType>, List<ImportError>>(errors.Count == 0 ? ins : null,
                errors.Count == 0 ? null : errors);
        }

        private Tuple<List<OrganisationName>, List<ImportError>> GetOrganisationName(DataRow row, DataColumnCollection columns, ref int i,
            int rowIndex, string workSheetName)
        {
            // Reads two columns, organisation names and their name types, aligned by ';'; each
            // name entry creates an OrganisationName, and extra types pad the list.
            var names = new List<OrganisationName>();
            var errors = new List<ImportError>();

            var rowCountOrg = names.Count;

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var vals = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                foreach (var val in vals)
                {
                    var o = new OrganisationName();
                    o.Value = string.IsNullOrEmpty(val) ? null : val;
                    names.Add(o);
                }

                rowCountOrg = names.Count;
            }

            i++;
            if (!string.IsNullOrEmpty(row[columns[i]].ToString()))
            {
                var codes = row[columns[i]].ToString()
                    .Split(splitChar, StringSplitOptions.TrimEntries);

                if (codes.Length > names.Count)
                {
                    for (int j = 0; j < codes.Length - rowCountOrg; j++)
                    {
                        names.Add(new OrganisationName());
                    }
                    rowCountOrg = names.Count;
                }

                for (int j = 0; j < codes.Length; j++)
                {
                    if (string.IsNullOrEmpty(codes[j]))
                    {
                        names[j].NameType = null;
                    }
                    else
                    {
                        if (int.TryParse(codes[j], out _)
                            || !Enum.TryParse(codes[j], true, out CrsNameType res))
                        {
                            errors.Add(new ImportError(workSheetName, rowIndex, columns[i].ColumnName, string.Format(enumError, codes[j])));
                        }
                        else
                        {
                            names[j].NameType = res;
                        }
                    }
                }
            }

            return new Tuple<List<OrganisationName>, List<ImportError>>(errors.Count == 0 ? names : null,
                errors.Count == 0 ? null : errors);
        }

        #endregion

        

        private void FillRequiredSections(CRS_OECD model)
        {
            // Makes sure the reporting institution and each account holder or controlling person
            // carry at least one element in their name, IN, country, address and TIN collections,
            // adding empty placeholders where a list is null or empty.
            if (model == null || model.CrsBody == null)
            {
                return;
            }

            if (model.CrsBody.ReportingFI != null)
            {
                if (model.CrsBody.ReportingFI.Name == null || model.CrsBody.ReportingFI.Name.Count == 0)
                {
                    model.CrsBody.ReportingFI.Name = new List<OrganisationName>() { new OrganisationName() };
                }

                if (model.CrsBody.ReportingFI.In == null || model.CrsBody.ReportingFI.In.Count == 0)
                {
                    model.CrsBody.ReportingFI.In = new List<InType>() { new InType() };
                }
                
                if (model.CrsBody.ReportingFI.ResCountryCode == null || model.CrsBody.ReportingFI.ResCountryCode.Count == 0)
                {
                    // Residence countries get a single null entry rather than a default code, so
                    // no country is implied.
                    model.CrsBody.ReportingFI.ResCountryCode = new List<CrsCountryCode?>() { null };
                }

                if (model.CrsBody.ReportingFI.Address == null || model.CrsBody.ReportingFI.Address.Count == 0)
                {
                    model.CrsBody.ReportingFI.Address = new List<CrsRepAddress>() { new CrsRepAddress()};
                }
            }

            // Accounts are padded only when there is exactly one reporting group, the same
            // condition CheckControlsReport enforces.
            if (model.CrsBody.ReportingGroup != null && model.CrsBody.ReportingGroup.Count == 1)
            {
                if (model.CrsBody.ReportingGroup[0].AccountReport != null)
                {
                    FillRequiredSectionsInAccounts(model.CrsBody.ReportingGroup[0].AccountReport);
                }
            }
        }

        private void FillRequiredSectionsInAccounts(IEnumerable<AccountReport> accounts)
        {
            // An individual holder gets one empty Tin and an organisation holder one empty IN when
            // none were given; controlling persons that are individuals get the same Tin padding.
            foreach (var acc in accounts)
            {
                if (acc.AccountHolder.ItemsJSON.Individual != null)
                {
                    if (acc.AccountHolder.ItemsJSON.Individual.Tin == null || acc.AccountHolder.ItemsJSON.Individual.Tin.Count == 0)
                    {
                        acc.AccountHolder.ItemsJSON.Individual.Tin = new List<Tin>() { new Tin() };
                    }
                }

                if (acc.AccountHolder.ItemsJSON.Organisation != null)
                {
                    if(acc.AccountHolder.ItemsJSON.Organisation.In == null || acc.AccountHolder.ItemsJSON.Organisation.In.Count == 0)
                    {
                        acc.AccountHolder.ItemsJSON.Organisation.In = new List<InType>() { new InType() };
                    }
                }

                if(acc.ControllingPerson != null && acc.ControllingPerson.Count > 0)
                {
                    foreach (var cp in acc.ControllingPerson)
                    {
                        if (cp.Individual != null)
                        {
                            if(cp.Individual.Tin == null || cp.Individual.Tin.Count == 0)
                            {
                                cp.Individual.Tin = new List<Tin>() { new Tin() };
                            }
                        }
                    }
                }
            }
        }

        private async Task<DocStatementModel> ConvertImportedStatementToDataModel(DocStatementXmlModel importedModel, 
            long orgMainCode, string editor, string editorIpn)
        {
            // Builds DocStatementModel from the XML: two tables assembled from ROWNUM-keyed cell
            // lists, then the header and body fields copied one to one, then a sequence number and
            // file name from the statement service.
            var tab1 = new List<DocStatementsTab1Model>();
            var rowCount = (importedModel.DECLARBODY.T4RXXXXG2S != null ? importedModel.DECLARBODY.T4RXXXXG2S.Count : 0);
            rowCount = Math.Max(rowCount, importedModel.DECLARBODY.T4RXXXXG3S != null ? importedModel.DECLARBODY.T4RXXXXG3S.Count : 0);
            rowCount = Math.Max(rowCount, importedModel.DECLARBODY.T4RXXXXG4 != null ? importedModel.DECLARBODY.T4RXXXXG4.Count : 0);

            // Rows are numbered from 1 to the largest of the three list counts and matched by
            // ROWNUM, not by list position. Example: G2S rows {1,2}, G3S row {1}, G4 row {2} give
            // rowCount 2; row 1 is kept with T4RXXXXG4 null, and row 2 is skipped because G3S is
            // missing.
            for (int i = 1; i <= rowCount; i++)
            {
                var col1 = importedModel.DECLARBODY.T4RXXXXG2S
                    .Where(x => x != null && x.ROWNUM == i).FirstOrDefault();
                var col2 = importedModel.DECLARBODY.T4RXXXXG3S
                    .Where(x => x != null && x.ROWNUM == i).FirstOrDefault();
                var col3 = importedModel.DECLARBODY.T4RXXXXG4
                    .Where(x => x != null && x.ROWNUM == i).FirstOrDefault();

                // A row is kept only when both text columns exist; the third column is a marker,
                // and its presence alone sets true.
                if (col1 != null && col2 != null)
                {
                    tab1.Add(new DocStatementsTab1Model()
                    {
                        T4RXXXXG2S = col1 != null ? col1.Value : null,
                        T4RXXXXG3S = col2 != null ? col2.Value : null,
                        T4RXXXXG4 = col3 != null ? true : null,
                    });
                }
            }

            var tab2 = new List<DocStatementsTab2Model>();

            // Table 2 rows are also matched by ROWNUM from 1 to the list count; a ROWNUM outside
            // that range is never picked up.
            for (int i = 1; i <= importedModel.DECLARBODY.T5RXXXXG2S.Count; i++)
            {
                var col1 = importedModel.DECLARBODY.T5RXXXXG2S
                    .Where(x => x != null && x.ROWNUM == i).FirstOrDefault();

                if (col1 != null)
                {
                    tab2.Add(new DocStatementsTab2Model()
                    {
                        T5RXXXXG2S = col1 != null ? col1.Value : null
                    });
                }
            }

            // Choice groups become booleans: H1 depends only on which element was present, while
            // H2, M1, M2 and M5 also need that element's value to be 1, so a chosen element with
            // value 0 leaves every flag in its group false.
            var model = new DocStatementModel()
            {
                OrgMainCode = orgMainCode,
                FormId = await _docService.GetFormIdByCharCodeAsync("J1308701"),
                Editor = editor,
                EditorIpn = editorIpn,
                Timestamp = DateTime.Now,
                EdrpouSender = importedModel.DECLARHEAD.TIN,
                Tin = importedModel.DECLARHEAD.TIN,
                CDoc = importedModel.DECLARHEAD.C_DOC,
                CDocSub = importedModel.DECLARHEAD.C_DOC_SUB,
                CDocVer = importedModel.DECLARHEAD.C_DOC_VER,
                CReg = importedModel.DECLARHEAD.C_REG,
                CRaj = importedModel.DECLARHEAD.C_RAJ,
                PeriodMonth = importedModel.DECLARHEAD.PERIOD_MONTH,
                PeriodType = importedModel.DECLARHEAD.PERIOD_TYPE,
                PeriodYear = importedModel.DECLARHEAD.PERIOD_YEAR,
                CStiOrig = importedModel.DECLARHEAD.C_STI_ORIG,
                CDocStan = importedModel.DECLARHEAD.C_DOC_STAN,
                Software = importedModel.DECLARHEAD.SOFTWARE,
                H11 = importedModel.DECLARBODY.H1ElementName == H1ChoiceTypeStmt.H11,
                H12 = importedModel.DECLARBODY.H1ElementName == H1ChoiceTypeStmt.H12,
                H13 = importedModel.DECLARBODY.H1ElementName == H1ChoiceTypeStmt.H13,
                H21 = importedModel.DECLARBODY.H2ElementName == H2ChoiceTypeStmt.H21 && importedModel.DECLARBODY.H2Value == 1,
                H22 = importedModel.DECLARBODY.H2ElementName == H2ChoiceTypeStmt.H22 && importedModel.DECLARBODY.H2Value == 1,
                H23 = importedModel.DECLARBODY.H2ElementName == H2ChoiceTypeStmt.H23 && importedModel.DECLARBODY.H2Value == 1,
                H24 = importedModel.DECLARBODY.H2ElementName == H2ChoiceTypeStmt.H24 && importedModel.DECLARBODY.H2Value == 1,
                M11 = importedModel.DECLARBODY.M1ElementName == M1ChoiceTypeStmt.M11 && importedModel.DECLARBODY.M1Value == 1,
                M12 = importedModel.DECLARBODY.M1ElementName == M1ChoiceTypeStmt.M12 && importedModel.DECLARBODY.M1Value == 1,
                R021G3S = importedModel.DECLARBODY.R021G3S,
                R022G3S = importedModel.DECLARBODY.R022G3S,
                R023G3S = importedModel.DECLARBODY.R023G3S,
                M241 = importedModel.DECLARBODY.M2ElementName == M2ChoiceTypeStmt.M241 && importedModel.DECLARBODY.M2Value == 1,
                M242 = importedModel.DECLARBODY.M2ElementName == M2ChoiceTypeStmt.M242 && importedModel.DECLARBODY.M2Value == 1,
                HZIP = importedModel.DECLARBODY.HZIP,
                HCOUNTRY = importedModel.DECLARBODY.HCOUNTRY,
                HREG = importedModel.DECLARBODY.HREG,
                HRAJ = importedModel.DECLARBODY.HRAJ,
                HCITY = importedModel.DECLARBODY.HCITY,
                HTSTREET = importedModel.DECLARBODY.HTYPESTR,
                HSTREET = importedModel.DECLARBODY.HSTREET,
                HBUILD = importedModel.DECLARBODY.HBUILD,
                HSHOT = importedModel.DECLARBODY.HSHOT,
                HCORP = importedModel.DECLARBODY.HCORP,
                HAPT = importedModel.DECLARBODY.HAPT,
                R031G3S = importedModel.DECLARBODY.R031G3S,
                R032G3S = importedModel.DECLARBODY.R032G3S,
                R033G3S = importedModel.DECLARBODY.R033G3S,
                R034G3S = importedModel.DECLARBODY.R034G3S,
                R035G3S = importedModel.DECLARBODY.R035G3S,
                R051G1S = importedModel.DECLARBODY.R051G1S,
                M521 = importedModel.DECLARBODY.M5ElementName == M5ChoiceTypeStmt.M521 && importedModel.DECLARBODY.M5Value == 1,
                M522 = importedModel.DECLARBODY.M5ElementName == M5ChoiceTypeStmt.M522 && importedModel.DECLARBODY.M5Value == 1,
                R0521G1S = importedModel.DECLARBODY.R0521G1S,
                HBOS = importedModel.DECLARBODY.HBOS,
                HKBOS = importedModel.DECLARBODY.HKBOS,
                HFILL = DateTime.ParseExact(importedModel.DECLARBODY.HFILL, "ddMMyyyy", CultureInfo.InvariantCulture),
                Status = 1
            };

            // The sequence number is requested per period and sender and is set before the file
            // name is generated, so the name generator sees it.
            model.CDocCnt = (await _statementService.GetNextStatementsCDocCnt(model.PeriodMonth, model.PeriodYear, model.EdrpouSender)).Value;
            // The tables are attached after naming; the name is built from the model's header
            // fields.
            model.FileName = _statementService.GetStatementXMLFileName(model);
            model.Tab1 = tab1;
            model.Tab2 = tab2;

            return model;
        }

        private async Task<DocAttachmentStmtModel> ConvertImportedAttachmentToDataModel(DocStmtAttachmentXmlModel importedModel, 
            DocStatementModel statementModel, string editor, string editorIpn, byte[] file)
        {
            // With a parent statement (Id not 0) the TIN and period come from the parent, so the
            // attachment always matches its statement; otherwise the attachment's own header is
            // used. ParentCode is the parent's Id, or 0 for a standalone attachment.
            var model = new DocAttachmentStmtModel()
            {
                Editor = editor,
                EditorIpn = editorIpn,
                Timestamp = DateTime.Now,
                Tin = statementModel.Id != 0 ? statementModel.Tin : importedModel.DECLARHEAD.TIN,
                CDoc = importedModel.DECLARHEAD.C_DOC,
                CDocSub = importedModel.DECLARHEAD.C_DOC_SUB,
                CDocVer = importedModel.DECLARHEAD.C_DOC_VER,
                CReg = importedModel.DECLARHEAD.C_REG,
                CRaj = importedModel.DECLARHEAD.C_RAJ,
                PeriodMonth = statementModel.Id != 0 ? statementModel.PeriodMonth : importedModel.DECLARHEAD.PERIOD_MONTH,
                PeriodType = importedModel.DECLARHEAD.PERIOD_TYPE,
                PeriodYear = statementModel.Id != 0 ? statementModel.PeriodYear : importedModel.DECLARHEAD.PERIOD_YEAR,
                CStiOrig = importedModel.DECLARHEAD.C_STI_ORIG,
                CDocStan = importedModel.DECLARHEAD.C_DOC_STAN,
                Software = importedModel.DECLARHEAD.SOFTWARE,
                HFILL = DateTime.ParseExact(importedModel.DECLARBODY.HFILL, "ddMMyyyy", CultureInfo.InvariantCulture),
                HNUM = importedModel.DECLARBODY.HNUM,
                HSTI = importedModel.DECLARBODY.HSTI,
                HNAME = importedModel.DECLARBODY.HNAME,
                HTIN = importedModel.DECLARBODY.HTIN,
                NAMEDOC = importedModel.DECLARBODY.NAMEDOC,
                NUMDOC = importedModel.DECLARBODY.NUMDOC,
                FILLDOC = DateTime.ParseExact(importedModel.DECLARBODY.FILLDOC, "ddMMyyyy", CultureInfo.InvariantCulture),
                R01G1S = importedModel.DECLARBODY.R01G1S,
                R01G1B = file,
                HBOS = importedModel.DECLARBODY.HBOS,

                ParentCode = statementModel.Id,
                Status = 1
            };

            // The sequence number is taken per period and the TIN chosen above, then used when
            // building the attachment's file name.
            model.CDocCnt = (await _statementService.GetNextAttachmentCDocCnt(model.PeriodMonth, model.PeriodYear, model.Tin)).Value;
            model.FileName = _statementService.GetAttachmentXMLFileName(model);

            return model;
        }

        /// <summary>
        /// Отримання коду головної організації по ЄДРПОУ
        /// </summary>
        /// <param name="edrpou">ЄДРПОУ</param>
        /// <returns>Код головної організації або null, якщо не знайдено відповідну головну організацію</returns>
        public async Task<long?> GetOrgCodeByEdrpou(string edrpou)
        {
            // Returns the ORG code for an EDRPOU, or null when no row matches or the query fails;
            // callers treat both as "organisation not found".
            try
            {
                using (var connect = await _db.ConnectAsync())
                {
                    // The EDRPOU is passed as a named query parameter built by _db.Param rather
                    // than concatenated into the SQL text.
                    var res = await connect.QueryFirstOrDefaultAsync<long?>($"SELECT CODE FROM ORG WHERE EDRPOU = {_db.Param("edrpou")}"
                        , new { edrpou });

                    return res;
                }
            }
            catch(Exception ex)
            {
                // Query errors are logged and turned into null, so a database outage shows up to
                // the user as a TIN mismatch rather than as an exception.
                _logger.LogError(ex, "Отримання головної організації по ЄДРПОУ");
                return null;
            }
            
        }

        private async Task<CrsReportDataModel> ConvertImportedReportToDataModel(CRS_OECD importedModel, long orgPFUCode, 
            long orgMainCode, string edrpouSender, string editor)
        {
            // Maps the validated CRS_OECD into CrsReportDataModel: one report info built from the
            // single reporting group and the reporting institution, with MessageSpec values copied
            // to the top-level model. It relies on CheckControlsReport having required exactly one
            // reporting group.
            var reportInfos = new List<CrsReportInfoDataModel>();
            var accounts = new List<CrsAccountReportDataModel>();

            var rpGroup = importedModel.CrsBody.ReportingGroup.First();
            foreach (var acc in rpGroup.AccountReport)
            {
                // IsJur is true only when the holder has an Organisation; a missing AccountHolder
                // leaves the holder fields null and IsJur false. Each account also records the
                // reporting institution's Id.
                accounts.Add(new CrsAccountReportDataModel()
                {
                    AccountBalance = acc.AccountBalance,
                    AccountNumber = acc.AccountNumber,
                    AcctHolderType = acc.AccountHolder?.ItemsJSON.AcctHolderType,
                    Individual = acc.AccountHolder?.ItemsJSON.Individual,
                    Organisation = acc.AccountHolder?.ItemsJSON.Organisation,
                    ControllingPerson = acc.ControllingPerson,
                    DocSpec = acc.DocSpec,
                    Payment = acc.Payment,
                    IsJur = acc.AccountHolder != null ? acc.AccountHolder.ItemsJSON.Organisation != null : false,
                    ReportingFiId = importedModel.CrsBody.ReportingFI.Id,
                });
            }

            // Null name, IN or address lists fall back to one empty element, the same guarantee
            // FillRequiredSections gives.
            var reportInfo = new CrsReportInfoDataModel()
            {
                ReportingFI = new OrganisationExtension()
                {
                    DocSpec = importedModel.CrsBody.ReportingFI.DocSpec,
                    Address = importedModel.CrsBody.ReportingFI.Address ?? new() { new CrsRepAddress() },
                    In = importedModel.CrsBody.ReportingFI.In ?? new() { new InType() },
                    Name = importedModel.CrsBody.ReportingFI.Name ?? new() { new OrganisationName() },
                    ResCountryCode = importedModel.CrsBody.ReportingFI.ResCountryCode,
                    Id = importedModel.CrsBody.ReportingFI.Id
                },
                AccountReports = accounts,
            };

            reportInfos.Add(reportInfo);

            // DocStan is HZU when MessageTypeIndic is CRS702 and HZ otherwise; the report starts
            // with Id 0 and status 1.
            var modelFinal = new CrsReportDataModel()
            {
                Id = 0,
                OrgPFUCode = orgPFUCode,
                OrgMainCode = orgMainCode,
                EdrpouSender = edrpouSender,
                MessageTypeIndic = importedModel.MessageSpec.MessageTypeIndic,
                ReportingPeriod = importedModel.MessageSpec.ReportingPeriod.Value,
                TransmittingCountry = importedModel.MessageSpec.TransmittingCountry.Value,
                ReceivingCountry = importedModel.MessageSpec.ReceivingCountry.Value,
                MessageType = importedModel.MessageSpec.MessageType,
                MessageRefId = importedModel.MessageSpec.MessageRefId,
                FormId = await _docService.GetFormIdByCharCodeAsync("CRS00101"),
                Editor = editor,
                SendingCompanyIN = importedModel.MessageSpec.SendingCompanyIN,
                ReportInfos = reportInfos,
                Warning = importedModel.MessageSpec.Warning,
                Contact = importedModel.MessageSpec.Contact,
                Timestamp = DateTime.Now,
                Status = 1,
                DocStan = importedModel.MessageSpec.MessageTypeIndic == CrsMessageTypeIndic.CRS702
                                ? DocStan.HZU : DocStan.HZ,
            };

            // The doc service returns the base name from the finished model, and ".XML" is
            // appended here.
            modelFinal.XmlName = await _docService.GetXmlFileName(modelFinal) + ".XML";

            return modelFinal;
        }

        private List<ValidationError> CheckControlsReport(CRS_OECD model)
        {
            // Business checks on a deserialized report. Structural problems (missing body,
            // reporting institution or group, or more than one group) return at once with a single
            // error, because the remaining checks assume exactly one group.
            var errors = new List<ValidationError>();

            if (model.CrsBody == null || model.CrsBody.ReportingFI == null || model.CrsBody.ReportingGroup == null || model.CrsBody.ReportingGroup.Count == 0)
            {
                errors.Add(new ValidationError("CRS_OECD/CrsBody/", 
                    "Не заповнено основну частину Звіту.", "80015_1", ValidationSeverity.Error));

                return errors;
            }
            else if(model.CrsBody.ReportingGroup.Count != 1)
            {
                errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/", 
                    "Група звітних даних не може повторюватись.", "60007", ValidationSeverity.Error));

                return errors;
            }


            // Periods up to and including 2022 are rejected; a period ending 2022-12-31 fails and
            // one in 2023 passes.
            if (model.MessageSpec.ReportingPeriod.Value.Year <= 2022)
            {
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/ReportingPeriod/", 
                    "Звіт не може надаватись за роки до 2023 року.", "98002", ValidationSeverity.Error));
            }

            // The reporting year may not exceed the year of the message Timestamp; a 2025 period
            // in a message stamped in 2024 fails.
            if(model.MessageSpec.ReportingPeriod.Value.Year > model.MessageSpec.Timestamp.Value.Year)
            {
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/ReportingPeriod/", 
                    "Звіт не може надаватись за наступний рік.", "98002", ValidationSeverity.Error));
            }

            // A Timestamp later than the server's current local time is rejected; a null Timestamp
            // does not trigger this check.
            if (model.MessageSpec.Timestamp > DateTime.Now)
            {
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/Timestamp/", 
                    "Неправильна дата і час формування звіта.", "98003", ValidationSeverity.Error));
            }

            // Each account is checked on its own, so one report can yield several errors with the
            // account number in each message.
            foreach (var r in model.CrsBody.ReportingGroup[0].AccountReport)
            {
                if (r.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD0)
                {
                    errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/AccountReport/DocSpec/DocTypeIndic/", 
                        $"Рахунок {r.AccountNumber.Value}. Тип даних інформації про рахунок не може " +
                        $"вказувати на повторне надсилання даних {r.DocSpec.DocTypeIndic}.", "80008", ValidationSeverity.Error));
                }

                // An individual holder with controlling persons is rejected, the same rule
                // ConvertExcel applies to workbooks; the message quotes the holder's first name
                // entry.
                if (r.AccountHolder.ItemsJSON.Individual != null && r.ControllingPerson != null && r.ControllingPerson.Count > 0)
                {
                    errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/AccountReport/ControllingPerson/",
                        $"Рахунок {r.AccountNumber.Value}. Для власника рахунку - фізичної особи {r.AccountHolder.ItemsJSON.Individual.Name[0].LastName.Value} " +
                        $"{r.AccountHolder.ItemsJSON.Individual.Name[0].FirstName.Value} не повинні вказуватись дані контролюючої особи.", "60016", ValidationSeverity.Error));
                }

            }
                

            // An empty list means the report passed; every entry is of Error severity and blocks
            // the import.
            return errors;
        }
    }
}
