/*
 * Exposes a token-protected HTTP API for CRS reports. It lists a client's organisations, imports
 * whole CRS_OECD reports as XML or JSON, replaces stored reports, appends account reports to a
 * stored report, and converts XML to JSON. Each endpoint first resolves the token to a main
 * organisation id and edrpou code through IOrgStore, then calls CheckIfUserHasLicence. Imports
 * then run XSD validation, deserialization, sender resolution, CheckControlsReport,
 * FillRequiredSections and ConvertImportedReportToDataModel in that order. IDocService stores the
 * result and logs a document action. JSON bodies are first rewritten as XML so the same schema
 * applies.
 */
using Ardalis.Result;
using Ardalis.Result.AspNetCore;
using ComponentsCommon.Extensions;
using CrsWeb.Models;
using CrsWeb.Models.Api;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;
using CrsWeb.Services;
using CrsWeb.Services.CRS;
using CrsWeb.Services.CRS.Licence;
using Dapper;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace CrsWeb.Controllers
{
    /// <summary>
    /// Every public action is a POST behind AuthorizeFilter. The Result-returning actions rely on
    /// TranslateResultToActionResult to turn the Ardalis Result status into the HTTP response.
    /// Apart from the injected services, the controller holds only two values fixed at
    /// construction, so nothing carries over between requests.
    /// </summary>
    [Route("api")]
    [ApiController]
    public class ImportApiController : ControllerBase
    {
        /// <summary>
        /// Injected collaborators: _orgStore maps tokens to organisations, _service validates XML
        /// against schemas, _docService reads and writes reports, and _licenceManager is asked
        /// about licences only when AppConfig.IsCloud is false.
        /// </summary>
        private readonly IOrgStore _orgStore;
        private readonly IXmlService _service;
        private readonly IDocService _docService;
        private readonly IOptions<AppConfig> _appConfig;
        private readonly ILicenceManager _licenceManager;
        private readonly ResourcesService _resources;
        /// <summary>
        /// Text returned by every endpoint when CheckIfUserHasLicence reports no access. It is read
        /// once, from the resource messages under the key withLicenceOnly.
        /// </summary>
        private readonly string withLicenceOnlyMessage;
        /// <summary>
        /// Statuses in which a stored report may no longer be changed here. UpdateReportXML,
        /// UpdateReportJSON and both bill endpoints cast the stored numeric status to ReportStatus
        /// and refuse the request when it appears in this list. Any other status lets the change go
        /// through.
        /// </summary>
        private readonly List<ReportStatus> forbiddenToChangeStatuses = new List<ReportStatus>
        {
            ReportStatus.OnTheSignature, ReportStatus.Ready, ReportStatus.EnRoute, ReportStatus.Waiting1, ReportStatus.Waiting2,
            ReportStatus.Unaccepted, ReportStatus.Accepted
        };

        /// <summary>
        /// Stores the injected services and resolves the licence message once, so every request
        /// reuses the same text.
        /// </summary>
        public ImportApiController(IOrgStore orgStore, IXmlService service, IDocService docService, IOptions<AppConfig> appConfig, ILicenceManager licenceManager, ResourcesService res)
        {
            _orgStore = orgStore;
            _service = service;
            _docService = docService;
            _appConfig = appConfig;
            _licenceManager = licenceManager;
            _resources = res;
            withLicenceOnlyMessage = _resources.Messages["withLicenceOnly"];
        }

        [HttpPost("org/list")]
        [AuthorizeFilter]
        [TranslateResultToActionResult]
        public async Task<Result<List<OrgApiModel>>> OrgList()
        {
            // The token is taken from AuthorizeFilter.GetToken rather than from a parameter. The
            // other endpoints do the same inline.
            string token = AuthorizeFilter.GetToken();
            var result = await _orgStore.GetMainOrgIdByTokenAsync(token);
            // On failure the token result is re-typed to this endpoint's result type. Only its
            // status and errors carry over, so the null mapping function is not invoked for a
            // failed result.
            if (!result.IsSuccess) return result.Map(default(Func<(long?, string), List<OrgApiModel>>));
            // The token resolves to a pair: the nullable main organisation id and the edrpou
            // string. orgId.Value below assumes an id is present whenever the lookup succeeds.
            string edrpou = string.Empty;
            (long? orgId, edrpou) = result.Value;

            var accessResult = await CheckIfUserHasLicence(edrpou);
            // Both outcomes yield Error, but they differ in text. A failing licence lookup joins
            // its errors with ';', while a denied licence uses the fixed withLicenceOnly message.
            if (!accessResult.IsSuccess) return Result.Error(string.Join(';', accessResult.Errors));
            if (!accessResult.Value) return Result.Error(withLicenceOnlyMessage);

            // The main organisation is fetched by edrpou. Its children are fetched by the numeric
            // id from the token, so both lookups must agree on the same organisation.
            var orgResult = await _orgStore.GetMainOrgAsync(edrpou);
            if (!orgResult.IsSuccess) return orgResult.Map(default(Func<OrgModel, List<OrgApiModel>>));

            var orgsResult = await _orgStore.GetSubOrgsByParentIdAsync(orgId.Value);
            if (!orgsResult.IsSuccess) return orgsResult.Map(default(Func<List<OrgModel>, List<OrgApiModel>>));
            var mainOrg = orgResult.Value;
            var orgs = orgsResult.Value;
            // Inserting at index 0 puts the main organisation first, followed by the
            // sub-organisations in the order the store returned them.
            orgs.Insert(0, mainOrg);

            // Projects each organisation for the API. IsMain is true only for the entry without a
            // ParentId. Identification numbers are emitted only for sub-organisations; the main
            // entry gets null. A country text is turned into CrsCountryCode by Enum.Parse, which
            // throws for a name the enum does not define.
            var orgsView = orgs.Select(s => new OrgApiModel
            {
                Edrpou = s.Edrpou,
                SendingCompanyIN = s.Dept,
                Name = s.Name,
                IsMain = s.ParentId == null,
                Names = s.Names?.Select(n => new OrganisationName(n.typeValue, n.Name)).ToList(),
                IdentNums = s.ParentId != null ? s.IdentNums?.Select(
                    d => new InType
                    {
                        Value = d.Num,
                        IssuedBy = d.Country == null ? null : Enum.Parse<CrsCountryCode>(d.Country),
                        INType = d.Type
                    }).ToList() : null
            }
            ).ToList();

            return Result.Success(orgsView);
        }

        /// <summary>
        /// Imports a new report from an XML body. The steps are: request checks, token and licence,
        /// XSD validation, deserialization into CRS_OECD, sending organisation, content checks,
        /// required sections, conversion, insert, and an Import action logged as user API. Any
        /// exception inside the try block, including a failed deserialization, becomes a
        /// CriticalError carrying only the exception message.
        /// </summary>
        [HttpPost("report/createxml")]
        [AuthorizeFilter]
        [TranslateResultToActionResult]
        public async Task<Result<ApiSuccessResponse>> CreateReportXML(ApiCreateReportRequest data)
        {
            // A missing request or an empty Body is refused before any store call. The error code
            // is -1, like the other request-level errors in this controller.
            if (data == null)
            {
                return Result.Invalid(new ValidationError("data", "Запит не містить даних.", "-1", ValidationSeverity.Error));
            }
            if (data.Body == null || data.Body.Length < 1)
            {
                return Result.Invalid(new ValidationError("Body", "Параметр Body має бути заповненим.", "-1", ValidationSeverity.Error));
            }

            // A token that cannot be resolved is reported as Invalid on ApiKey rather than as
            // Error. The store's messages are joined with ';'.
            var tokenResult = await _orgStore.GetMainOrgIdByTokenAsync(AuthorizeFilter.GetToken());
            if (!tokenResult.IsSuccess)
            {
                return Result.Invalid(new ValidationError("ApiKey", string.Join(';', tokenResult.Errors), "-1", ValidationSeverity.Error));
            }
            string edrpou = string.Empty;
            (long? mainOrgId, edrpou) = tokenResult.Value;
            var accessResult = await CheckIfUserHasLicence(edrpou);
            if (!accessResult.IsSuccess) return Result.Error(string.Join(';', accessResult.Errors));
            if (!accessResult.Value) return Result.Error(withLicenceOnlyMessage);

            try
            {
                // ValidateXmlByXSD returns schema violations as path and message pairs and sets
                // the gggg flag. When the flag is set, the body is refused with a message saying
                // XML with namespaces is not yet supported. That check comes before the violations
                // are looked at.
                List<KeyValuePair<string, string>> errXsd = _service.ValidateXmlByXSD(data.Body, out bool gggg);
                if (gggg) return Result.Invalid(new ValidationError("XML", "Завантаження XML з namespaces поки знаходиться в стадії розробки.", "-1", ValidationSeverity.Error));
                // Each schema violation becomes its own Invalid entry, so the caller sees all of
                // them at once rather than only the first.
                if (errXsd.Any()) return Result.Invalid(errXsd.Select(e => new ValidationError(e.Key, e.Value, "-1", ValidationSeverity.Error)).AsList());

                // Only bodies that passed the schema check reach the serializer. A body that still
                // cannot be read throws, and the exception ends in the catch block.
                var serializerModel = new XmlSerializer(typeof(CRS_OECD));
                CRS_OECD importedModel;
                using (var stream = new MemoryStream(data.Body))
                {
                    importedModel = (CRS_OECD)serializerModel.Deserialize(stream);
                }

                // перевірка та розрахунок параметрів основної частини звіту для імпорту
                long orgPFUCode = 0;
                // Works out which organisation the report is filed for. Example: the token
                // resolves to edrpou 111 and main id 5. SendingCompanyIN 111 gives orgPFUCode 5.
                // SendingCompanyIN 222 searches the sub-organisations of 5 for one whose Dept is
                // 222 and takes its Code. An empty SendingCompanyIN, or a value matching neither,
                // ends the import as Invalid.
                if (!string.IsNullOrEmpty(importedModel.MessageSpec.SendingCompanyIN))
                {
                    if (string.Equals(edrpou, importedModel.MessageSpec.SendingCompanyIN))
                    {
                        // ЄДРПОУ - головної, ідентифікатор - головної
                        orgPFUCode = mainOrgId.Value;
                    }
                    else
                    {
                        var orgsResult = await _orgStore.GetSubOrgsByParentIdAsync(mainOrgId.Value);
                        if (!orgsResult.IsSuccess) return Result.Error(string.Join(';', orgsResult.Errors));
                        // Dept is compared with Equals, so the match is exact and case-sensitive.
                        // When several sub-organisations share a Dept, FirstOrDefault takes the
                        // first one the store returned.
                        var existingOrg = orgsResult.Value.Where(o => o.Dept.Equals(importedModel.MessageSpec.SendingCompanyIN)).FirstOrDefault();
                        orgPFUCode = existingOrg != null ? existingOrg.Code : 0;
                    }
                    // Zero stands for "not found" here, so a sub-organisation whose Code is 0 is
                    // refused just like a missing one.
                    if (orgPFUCode == 0)
                    {
                        return Result.Invalid(new ValidationError("CRS_OECD/MessageSpec/SendingCompanyIN/",
                            $"В системі відсутня організація з вказаним реєстраційним номером в Переліку ПФУ ({importedModel.MessageSpec.SendingCompanyIN}) або користувач не має доступу до неї.",
                            "-1", ValidationSeverity.Error)
                        );
                    }
                }
                else
                {
                    return Result.Invalid(new ValidationError("CRS_OECD/MessageSpec/SendingCompanyIN/",
                        "Елемент \"Ідентифікаційний номер відправника\" (Реєстраційний номер в Переліку ПФУ) є обов'язковим.",
                        "-1", ValidationSeverity.Error)
                    );
                }

                // CheckControlsReport both validates and repairs the model. Warnings describe
                // values it rewrote in place, such as identifiers; errors stop the import. On
                // failure only the Error entries are returned and the warnings are dropped.
                List<ValidationError> errors = CheckControlsReport(importedModel);
                if (errors.Any(e => e.Severity == ValidationSeverity.Error))
                {
                    return Result.Invalid(errors.Where(e => e.Severity == ValidationSeverity.Error).AsList());
                }

                // Runs after the checks and before conversion, so the blank Tin and In entries it
                // adds end up in the stored model.
                FillRequiredSections(importedModel);

                // Called without a stored report, so the model gets Id 0, a state chosen from the
                // message type, and a newly generated XML file name. The Id the response and the
                // action log use is read from the model after AddReportDataAsync returns.
                var reportDataModel = await ConvertImportedReportToDataModel(importedModel, orgPFUCode, mainOrgId.Value, edrpou);
                // Editor is set on the model only when creating. The update paths record the
                // editor through UpdateTimestampEditorAsync instead.
                reportDataModel.Editor = "API";

                var addResult = await _docService.AddReportDataAsync(reportDataModel);
                if (!addResult.IsSuccess)
                {
                    // A failing insert is a CriticalError, and no document action is written in
                    // that case.
                    return Result.CriticalError(string.Join(';', addResult.Errors));
                }
                // The Import action uses local time and the user name API. It is written after the
                // insert, so it refers to the id the report has at that point.
                await _docService.CreateDocumentAction(new DocumentActionModel() { ReportId = reportDataModel.Id, TimeStamp = DateTime.Now, Action = DocumentActionTypes.Import, UserName = "API" });
                // By this point the errors list holds only warnings, since any Error already
                // returned. They go back to the caller as identifier and message pairs next to the
                // report id.
                return Result.Success(new ApiSuccessResponse(reportDataModel.Id, errors.Select(e => new KeyValuePair<string, string>(e.Identifier, e.ErrorMessage)).AsList()));
            }
            catch (Exception ex)
            {
                // Everything from schema validation to action logging sits inside this handler. A
                // failure in CreateDocumentAction after a successful insert still reports
                // CriticalError, although the report was stored.
                return Result.CriticalError(ex.Message);
            }
        }

        /// <summary>
        /// Replaces the content of a stored report with a new XML body. Compared with creation it
        /// adds gates: DocId must be set, the stored report must belong to the token's main
        /// organisation, its status must not be in forbiddenToChangeStatuses, and its message type
        /// must not change. The stored report is passed to the conversion, so its ids, state and,
        /// within the same year, its file name are kept.
        /// </summary>
        [HttpPost("report/updatexml")]
        [AuthorizeFilter]
        [TranslateResultToActionResult]
        public async Task<Result<ApiSuccessResponse>> UpdateReportXML(ApiUpdateReportRequest data)
        {
            if (data == null)
            {
                return Result.Invalid(new ValidationError("data", "Запит не містить даних.", "-1", ValidationSeverity.Error));
            }
            if (data.Body == null || data.Body.Length < 1)
            {
                return Result.Invalid(new ValidationError("Body", "Параметр Body має бути заповненим.", "-1", ValidationSeverity.Error));
            }
            // DocId is nullable; both null and 0 count as missing.
            if (data.DocId == null || data.DocId == 0)
            {
                return Result.Invalid(new ValidationError("DocId", "Параметр DocId має бути заповненим.", "-1", ValidationSeverity.Error));
            }

            var tokenResult = await _orgStore.GetMainOrgIdByTokenAsync(AuthorizeFilter.GetToken());
            if (!tokenResult.IsSuccess)
            {
                return Result.Invalid(new ValidationError("ApiKey", string.Join(';', tokenResult.Errors), "-1", ValidationSeverity.Error));
            }
            string edrpou = string.Empty;
            (long? mainOrgId, edrpou) = tokenResult.Value;
            var accessResult = await CheckIfUserHasLicence(edrpou);
            if (!accessResult.IsSuccess) return Result.Error(string.Join(';', accessResult.Errors));
            if (!accessResult.Value) return Result.Error(withLicenceOnlyMessage);

            // This lookup happens outside the try block. A failed lookup is reported as Invalid on
            // DocId with the service's messages joined by ';'.
            var report = await _docService.GetReportDataAsync(data.DocId.Value, false);
            if (!report.IsSuccess)
                return Result.Invalid(new ValidationError("DocId", string.Join(';', report.Errors), "-1", ValidationSeverity.Error));
            var oldDoc = report.Value;

            // EdrpouSender is stored as the token's edrpou on every import, so this compares main
            // organisations. A report filed for any sub-organisation under the same main
            // organisation passes.
            if (!oldDoc.EdrpouSender.Equals(edrpou))
            {
                return Result.Invalid(new ValidationError("DocId", "Звіт не належить головній організації, під якою авторизовано дію.", "-1", ValidationSeverity.Error));
            }
            // Example: a stored status of ReportStatus.Ready is refused, and its description
            // appears in the message. A status not in the list lets the update continue.
            if (forbiddenToChangeStatuses.Contains((ReportStatus)oldDoc.Status))
            {
                return Result.Invalid(new ValidationError("Status", "Звіт знаходиться в статусі '" + ((ReportStatus)oldDoc.Status).GetDescription() + "' і не може бути змінений.", "-1", ValidationSeverity.Error));
            }

            try
            {
                List<KeyValuePair<string, string>> errXsd = _service.ValidateXmlByXSD(data.Body, out bool gggg);
                // Same namespace and schema gate as CreateReportXML. It runs only after ownership
                // and status have passed.
                if (gggg) return Result.Invalid(new ValidationError("XML", "Завантаження XML з namespaces поки знаходиться в стадії розробки.", "-1", ValidationSeverity.Error));
                if (errXsd.Any()) return Result.Invalid(errXsd.Select(e => new ValidationError(e.Key, e.Value, "-1", ValidationSeverity.Error)).AsList());

                var serializerModel = new XmlSerializer(typeof(CRS_OECD));
                CRS_OECD importedModel;
                using (var stream = new MemoryStream(data.Body))
                {
                    importedModel = (CRS_OECD)serializerModel.Deserialize(stream);
                }

                // перевірка та розрахунок параметрів основної частини звіту для імпорту
                long orgPFUCode = 0;
                if (!string.IsNullOrEmpty(importedModel.MessageSpec.SendingCompanyIN))
                {
                    if (string.Equals(edrpou, importedModel.MessageSpec.SendingCompanyIN))
                    {
                        // ЄДРПОУ - головної, ідентифікатор - головної
                        orgPFUCode = mainOrgId.Value;
                    }
                    else
                    {
                        var orgsResult = await _orgStore.GetSubOrgsByParentIdAsync(mainOrgId.Value);
                        if (!orgsResult.IsSuccess) return Result.Error(string.Join(';', orgsResult.Errors));
                        var existingOrg = orgsResult.Value.Where(o => o.Dept.Equals(importedModel.MessageSpec.SendingCompanyIN)).FirstOrDefault();
                        orgPFUCode = existingOrg != null ? existingOrg.Code : 0;
                    }
                    if (orgPFUCode == 0)
                    {
                        return Result.Invalid(new ValidationError("CRS_OECD/MessageSpec/SendingCompanyIN/",
                            $"В системі відсутня організація з вказаним реєстраційним номером в Переліку ПФУ ({importedModel.MessageSpec.SendingCompanyIN}) або користувач не має доступу до неї.",
                            "-1", ValidationSeverity.Error)
                        );
                    }
                }
                else
                {
                    return Result.Invalid(new ValidationError("CRS_OECD/MessageSpec/SendingCompanyIN/",
                        "Елемент \"Ідентифікаційний номер відправника\" (Реєстраційний номер в Переліку ПФУ) є обов'язковим.",
                        "-1", ValidationSeverity.Error)
                    );
                }

                // The list starts empty so that the message-type rule and the content checks are
                // reported together in one Invalid result.
                List<ValidationError> errors = new List<ValidationError>();
                // Changing MessageTypeIndic on a stored report is an Error. For example, a stored
                // CRS702 report cannot be replaced by a body carrying a different indicator.
                if (oldDoc.MessageTypeIndic != importedModel.MessageSpec.MessageTypeIndic)
                {
                    errors.Add(new ValidationError("MessageTypeIndic",
                        $"Не можна змінити тип існуючого звіту {oldDoc.MessageTypeIndic.GetDescription()} на {importedModel.MessageSpec.MessageTypeIndic.GetDescription()}.",
                        "-1", ValidationSeverity.Error)
                    );
                }
                // The content checks may rewrite identifiers and TransmittingCountry in
                // importedModel before it replaces the stored content.
                var errorsContr = CheckControlsReport(importedModel);
                errors.AddRange(errorsContr);
                if (errors.Any(e => e.Severity == ValidationSeverity.Error))
                {
                    return Result.Invalid(errors.Where(e => e.Severity == ValidationSeverity.Error).AsList());
                }

                FillRequiredSections(importedModel);

                // Passing oldDoc keeps the stored report Id, its ReportingFI Id and its DocStan.
                // The XmlName is also kept unless the reporting year changed.
                var reportDataModel = await ConvertImportedReportToDataModel(importedModel, orgPFUCode, mainOrgId.Value, edrpou, oldDoc);

                // UpdateReportByImportAsync receives the whole converted model, including every
                // account from the new body.
                var addResult = await _docService.UpdateReportByImportAsync(reportDataModel);
                if (!addResult.IsSuccess)
                {
                    return Result.CriticalError(string.Join(';', addResult.Errors));
                }
                // One timestamp is shared by the Redacted action and the editor update, so both
                // records show the same instant.
                var timestamp = DateTime.Now;
                await _docService.CreateDocumentAction(new DocumentActionModel() { ReportId = reportDataModel.Id, TimeStamp = timestamp, Action = DocumentActionTypes.Redacted, UserName = "API" });
                await _docService.UpdateTimestampEditorAsync(reportDataModel.Id, "API", null, timestamp);
                return Result.Success(new ApiSuccessResponse(reportDataModel.Id, errors.Select(e => new KeyValuePair<string, string>(e.Identifier, e.ErrorMessage)).AsList()));
            }
            catch (Exception ex)
            {
                return Result.CriticalError(ex.Message);
            }
        }

        /// <summary>
        /// Imports a new report from a JSON body. Newtonsoft deserializes the JSON into CRS_OECD,
        /// which is then serialized back to UTF-8 XML and validated with the same XSD as the XML
        /// path, so both formats meet one schema. From there the flow matches CreateReportXML:
        /// sender, checks, filling, conversion, insert and an Import action.
        /// </summary>
        [HttpPost("report/createjson")]
        [AuthorizeFilter]
        [TranslateResultToActionResult]
        public async Task<Result<ApiSuccessResponse>> CreateReportJSON(ApiCreateReportRequest data)
        {
            if (data == null)
            {
                return Result.Invalid(new ValidationError("data", "Запит не містить даних.", "-1", ValidationSeverity.Error));
            }
            if (data.Body == null || data.Body.Length < 1)
            {
                return Result.Invalid(new ValidationError("Body", "Параметр Body має бути заповненим.", "-1", ValidationSeverity.Error));
            }

            var tokenResult = await _orgStore.GetMainOrgIdByTokenAsync(AuthorizeFilter.GetToken());
            if (!tokenResult.IsSuccess)
            {
                return Result.Invalid(new ValidationError("ApiKey", string.Join(';', tokenResult.Errors), "-1", ValidationSeverity.Error));
            }
            string edrpou = string.Empty;
            (long? mainOrgId, edrpou) = tokenResult.Value;
            var accessResult = await CheckIfUserHasLicence(edrpou);
            if (!accessResult.IsSuccess) return Result.Error(string.Join(';', accessResult.Errors));
            if (!accessResult.Value) return Result.Error(withLicenceOnlyMessage);

            try
            {
                CRS_OECD importedModel;
                using (MemoryStream stream = new MemoryStream(data.Body))
                {
                    // StreamReader takes the text encoding from a byte order mark when one is
                    // present and otherwise reads the body as UTF-8.
                    using (StreamReader reder = new StreamReader(stream))
                    {
                        string json = reder.ReadToEnd();
                        // JSON that cannot be read as CRS_OECD throws, and the exception ends in
                        // the catch block as CriticalError.
                        importedModel = Newtonsoft.Json.JsonConvert.DeserializeObject<CRS_OECD>(json);
                    }
                }

                byte[] bodyXml;
                // Serializing back to XML is what lets this path reuse ValidateXmlByXSD. The
                // writer is flushed before ToArray so the buffered output has reached the
                // MemoryStream.
                var serializerModel = new XmlSerializer(typeof(CRS_OECD));
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Encoding = Encoding.GetEncoding("utf-8");
                    using (XmlWriter xmlWriter = XmlWriter.Create(ms, settings))
                    {                        
                        serializerModel.Serialize(xmlWriter, importedModel);
                        xmlWriter.Flush();
                        bodyXml = ms.ToArray();
                    }
                }

                // Only the list of violations is consulted here; the gggg flag is not checked on
                // this path.
                List<KeyValuePair<string, string>> errXsd = _service.ValidateXmlByXSD(bodyXml, out bool gggg);
                if (errXsd.Any()) return Result.Invalid(errXsd.Select(e => new ValidationError(e.Key, e.Value, "-1", ValidationSeverity.Error)).AsList());

                // перевірка та розрахунок параметрів основної частини звіту для імпорту
                long orgPFUCode = 0;
                if (!string.IsNullOrEmpty(importedModel.MessageSpec.SendingCompanyIN))
                {
                    if (string.Equals(edrpou, importedModel.MessageSpec.SendingCompanyIN))
                    {
                        // ЄДРПОУ - головної, ідентифікатор - головної
                        orgPFUCode = mainOrgId.Value;
                    }
                    else
                    {
                        var orgsResult = await _orgStore.GetSubOrgsByParentIdAsync(mainOrgId.Value);
                        if (!orgsResult.IsSuccess) return Result.Error(string.Join(';', orgsResult.Errors));
                        var existingOrg = orgsResult.Value.Where(o => o.Dept.Equals(importedModel.MessageSpec.SendingCompanyIN)).FirstOrDefault();
                        orgPFUCode = existingOrg != null ? existingOrg.Code : 0;
                    }
                    if (orgPFUCode == 0)
                    {
                        return Result.Invalid(new ValidationError("CRS_OECD/MessageSpec/SendingCompanyIN/",
                            $"В системі відсутня організація з вказаним реєстраційним номером в Переліку ПФУ ({importedModel.MessageSpec.SendingCompanyIN}) або користувач не має доступу до неї.",
                            "-1", ValidationSeverity.Error)
                        );
                    }
                }
                else
                {
                    return Result.Invalid(new ValidationError("CRS_OECD/MessageSpec/SendingCompanyIN/",
                        "Елемент \"Ідентифікаційний номер відправника\" (Реєстраційний номер в Переліку ПФУ) є обов'язковим.",
                        "-1", ValidationSeverity.Error)
                    );
                }

                // As in CreateReportXML, the checks may rewrite identifiers in importedModel, and
                // the rewritten model is what gets converted and stored.
                List<ValidationError> errors = CheckControlsReport(importedModel);
                if (errors.Any(e => e.Severity == ValidationSeverity.Error))
                {
                    return Result.Invalid(errors.Where(e => e.Severity == ValidationSeverity.Error).AsList());
                }

                FillRequiredSections(importedModel);

                var reportDataModel = await ConvertImportedReportToDataModel(importedModel, orgPFUCode, mainOrgId.Value, edrpou);
                reportDataModel.Editor = "API";

                var addResult = await _docService.AddReportDataAsync(reportDataModel);
                if (!addResult.IsSuccess)
                {
                    return Result.CriticalError(string.Join(';', addResult.Errors));
                }
                await _docService.CreateDocumentAction(new DocumentActionModel() { ReportId = reportDataModel.Id, TimeStamp = DateTime.Now, Action = DocumentActionTypes.Import, UserName = "API" });
                return Result.Success(new ApiSuccessResponse(reportDataModel.Id, errors.Select(e => new KeyValuePair<string, string>(e.Identifier, e.ErrorMessage)).AsList()));
            }
            catch (Exception ex)
            {
                return Result.CriticalError(ex.Message);
            }
        }

        /// <summary>
        /// JSON counterpart of UpdateReportXML. It applies the same request, ownership and status
        /// gates, then converts JSON to XML for schema validation. After that come the message-type
        /// rule, the content checks, conversion against the stored report and
        /// UpdateReportByImportAsync.
        /// </summary>
        [HttpPost("report/updatejson")]
        [AuthorizeFilter]
        [TranslateResultToActionResult]
        public async Task<Result<ApiSuccessResponse>> UpdateReportJSON(ApiUpdateReportRequest data)
        {
            if (data == null)
            {
                return Result.Invalid(new ValidationError("data", "Запит не містить даних.", "-1", ValidationSeverity.Error));
            }
            if (data.Body == null || data.Body.Length < 1)
            {
                return Result.Invalid(new ValidationError("Body", "Параметр Body має бути заповненим.", "-1", ValidationSeverity.Error));
            }
            if (data.DocId == null || data.DocId == 0)
            {
                return Result.Invalid(new ValidationError("DocId", "Параметр DocId має бути заповненим.", "-1", ValidationSeverity.Error));
            }

            var tokenResult = await _orgStore.GetMainOrgIdByTokenAsync(AuthorizeFilter.GetToken());
            if (!tokenResult.IsSuccess)
            {
                return Result.Invalid(new ValidationError("ApiKey", string.Join(';', tokenResult.Errors), "-1", ValidationSeverity.Error));
            }
            string edrpou = string.Empty;
            (long? mainOrgId, edrpou) = tokenResult.Value;
            var accessResult = await CheckIfUserHasLicence(edrpou);
            if (!accessResult.IsSuccess) return Result.Error(string.Join(';', accessResult.Errors));
            if (!accessResult.Value) return Result.Error(withLicenceOnlyMessage);

            var report = await _docService.GetReportDataAsync(data.DocId.Value, false);
            if (!report.IsSuccess)
                return Result.Invalid(new ValidationError("DocId", string.Join(';', report.Errors), "-1", ValidationSeverity.Error));
            var oldDoc = report.Value;

            // Ownership is checked against the main organisation's edrpou, as on the XML update
            // path.
            if (!oldDoc.EdrpouSender.Equals(edrpou))
            {
                return Result.Invalid(new ValidationError("DocId", "Звіт не належить головній організації, під якою авторизовано дію.", "-1", ValidationSeverity.Error));
            }
            if (forbiddenToChangeStatuses.Contains((ReportStatus)oldDoc.Status))
            {
                return Result.Invalid(new ValidationError("Status", "Звіт знаходиться в статусі '" + ((ReportStatus)oldDoc.Status).GetDescription() + "' і не може бути змінений.", "-1", ValidationSeverity.Error));
            }

            try
            {
                CRS_OECD importedModel;
                using (MemoryStream stream = new MemoryStream(data.Body))
                {
                    using (StreamReader reder = new StreamReader(stream))
                    {
                        string json = reder.ReadToEnd();
                        importedModel = Newtonsoft.Json.JsonConvert.DeserializeObject<CRS_OECD>(json);
                    }
                }

                byte[] bodyXml;
                var serializerModel = new XmlSerializer(typeof(CRS_OECD));
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Encoding = Encoding.GetEncoding("utf-8");
                    using (XmlWriter xmlWriter = XmlWriter.Create(ms, settings))
                    {
                        serializerModel.Serialize(xmlWriter, importedModel);
                        xmlWriter.Flush();
                        bodyXml = ms.ToArray();
                    }
                }

                List<KeyValuePair<string, string>> errXsd = _service.ValidateXmlByXSD(bodyXml, out bool gggg);
                if (errXsd.Any()) return Result.Invalid(errXsd.Select(e => new ValidationError(e.Key, e.Value, "-1", ValidationSeverity.Error)).AsList());

                // перевірка та розрахунок параметрів основної частини звіту для імпорту
                long orgPFUCode = 0;
                if (!string.IsNullOrEmpty(importedModel.MessageSpec.SendingCompanyIN))
                {
                    if (string.Equals(edrpou, importedModel.MessageSpec.SendingCompanyIN))
                    {
                        // ЄДРПОУ - головної, ідентифікатор - головної
                        orgPFUCode = mainOrgId.Value;
                    }
                    else
                    {
                        var orgsResult = await _orgStore.GetSubOrgsByParentIdAsync(mainOrgId.Value);
                        if (!orgsResult.IsSuccess) return Result.Error(string.Join(';', orgsResult.Errors));
                        var existingOrg = orgsResult.Value.Where(o => o.Dept.Equals(importedModel.MessageSpec.SendingCompanyIN)).FirstOrDefault();
                        orgPFUCode = existingOrg != null ? existingOrg.Code : 0;
                    }
                    if (orgPFUCode == 0)
                    {
                        return Result.Invalid(new ValidationError("CRS_OECD/MessageSpec/SendingCompanyIN/",
                            $"В системі відсутня організація з вказаним реєстраційним номером в Переліку ПФУ ({importedModel.MessageSpec.SendingCompanyIN}) або користувач не має доступу до неї.",
                            "-1", ValidationSeverity.Error)
                        );
                    }
                }
                else
                {
                    return Result.Invalid(new ValidationError("CRS_OECD/MessageSpec/SendingCompanyIN/",
                        "Елемент \"Ідентифікаційний номер відправника\" (Реєстраційний номер в Переліку ПФУ) є обов'язковим.",
                        "-1", ValidationSeverity.Error)
                    );
                }

                // Collects the message-type error and the content-check results into one list, so
                // a single Invalid answer reports them together.
                List<ValidationError> errors = new List<ValidationError>();
                if (oldDoc.MessageTypeIndic != importedModel.MessageSpec.MessageTypeIndic)
                {
                    errors.Add(new ValidationError("MessageTypeIndic",
                        $"Не можна змінити тип існуючого звіту {oldDoc.MessageTypeIndic.GetDescription()} на {importedModel.MessageSpec.MessageTypeIndic.GetDescription()}.",
                        "-1", ValidationSeverity.Error)
                    );
                }
                var errorsContr = CheckControlsReport(importedModel);
                errors.AddRange(errorsContr);
                if (errors.Any(e => e.Severity == ValidationSeverity.Error))
                {
                    return Result.Invalid(errors.Where(e => e.Severity == ValidationSeverity.Error).AsList());
                }

                FillRequiredSections(importedModel);

                var reportDataModel = await ConvertImportedReportToDataModel(importedModel, orgPFUCode, mainOrgId.Value, edrpou, oldDoc);

                var addResult = await _docService.UpdateReportByImportAsync(reportDataModel);
                if (!addResult.IsSuccess)
                {
                    return Result.CriticalError(string.Join(';', addResult.Errors));
                }
                // The action and the editor update are called separately here, without a shared
                // timestamp argument, unlike UpdateReportXML.
                await _docService.CreateDocumentAction(new DocumentActionModel() { ReportId = reportDataModel.Id, TimeStamp = DateTime.Now, Action = DocumentActionTypes.Redacted, UserName = "API" });
                await _docService.UpdateTimestampEditorAsync(reportDataModel.Id, "API", null);
                return Result.Success(new ApiSuccessResponse(reportDataModel.Id, errors.Select(e => new KeyValuePair<string, string>(e.Identifier, e.ErrorMessage)).AsList()));
            }
            catch (Exception ex)
            {
                return Result.CriticalError(ex.Message);
            }
        }

        /// <summary>
        /// Add accounts from XML to an existing report if the data is correct and return DocId
        /// </summary>
        /// <returns>ApiSuccessResponse</returns>
        [HttpPost("bill/createxml")]
        [AuthorizeFilter]
        [TranslateResultToActionResult]
        public async Task<Result<ApiSuccessResponse>> CreateReportAccountsXML(ApiUpdateReportRequest data)
        {
            // Appends the account reports of a ReportingGroup XML body to stored report DocId. The
            // request, token, licence, ownership and status gates match the update endpoints. The
            // body is then validated against the ReportingGroup schema, deserialized, checked
            // against the stored accounts, filled, mapped to storage models linked to the report's
            // ReportingFI id, and added.
            if (data == null)
            {
                return Result.Invalid(new ValidationError("data", "Запит не містить даних.", "-1", ValidationSeverity.Error));
            }
            if (data.Body == null || data.Body.Length < 1)
            {
                return Result.Invalid(new ValidationError("Body", "Параметр Body має бути заповненим.", "-1", ValidationSeverity.Error));
            }
            if (data.DocId == null || data.DocId == 0)
            {
                return Result.Invalid(new ValidationError("DocId", "Параметр DocId має бути заповненим.", "-1", ValidationSeverity.Error));
            }

            var tokenResult = await _orgStore.GetMainOrgIdByTokenAsync(AuthorizeFilter.GetToken());
            if (!tokenResult.IsSuccess)
            {
                return Result.Invalid(new ValidationError("ApiKey", string.Join(';', tokenResult.Errors), "-1", ValidationSeverity.Error));
            }
            string edrpou = string.Empty;
            (long? mainOrgId, edrpou) = tokenResult.Value;
            var accessResult = await CheckIfUserHasLicence(edrpou);
            if (!accessResult.IsSuccess) return Result.Error(string.Join(';', accessResult.Errors));
            if (!accessResult.Value) return Result.Error(withLicenceOnlyMessage);

            // This passes true, unlike the report update endpoints.
            // oldDoc.ReportInfos[0].AccountReports is read below for the uniqueness checks.
            var report = await _docService.GetReportDataAsync(data.DocId.Value, true);
            if (!report.IsSuccess)
                return Result.Invalid(new ValidationError("DocId", string.Join(';', report.Errors), "-1", ValidationSeverity.Error));
            var oldDoc = report.Value;

            if (!oldDoc.EdrpouSender.Equals(edrpou))
            {
                return Result.Invalid(new ValidationError("DocId", "Звіт не належить головній організації, під якою авторизовано дію.", "-1", ValidationSeverity.Error));
            }
            if (forbiddenToChangeStatuses.Contains((ReportStatus)oldDoc.Status))
            {
                return Result.Invalid(new ValidationError("Status", "Звіт знаходиться в статусі '" + ((ReportStatus)oldDoc.Status).GetDescription() + "' і не може бути змінений.", "-1", ValidationSeverity.Error));
            }

            try
            {
                // ValidateXmlReportingGroupByXSD has no namespace flag, so only the list of
                // violations decides.
                List<KeyValuePair<string, string>> errXsd = _service.ValidateXmlReportingGroupByXSD(data.Body);
                if (errXsd.Any()) return Result.Invalid(errXsd.Select(e => new ValidationError(e.Key, e.Value, "-1", ValidationSeverity.Error)).AsList());

                var serializerModel = new XmlSerializer(typeof(ReportingGroup));
                ReportingGroup importedRepGroup;
                using (var stream = new MemoryStream(data.Body))
                {
                    importedRepGroup = (ReportingGroup)serializerModel.Deserialize(stream);
                }

                List<ValidationError> errors = new List<ValidationError>();
                // The checks use the stored report's SendingCompanyIN, so any DocRefId generated
                // for a new account carries the stored sender. They also compare against the
                // accounts of the first stored ReportInfo, so a DocRefId or CorrDocRefId already
                // used in the report is caught.
                var errorsContr = CheckControlsReportAccounts(importedRepGroup.AccountReport, oldDoc.SendingCompanyIN, oldDoc.ReportInfos[0].AccountReports);
                errors.AddRange(errorsContr);
                if (errors.Any(e => e.Severity == ValidationSeverity.Error))
                {
                    return Result.Invalid(errors.Where(e => e.Severity == ValidationSeverity.Error).AsList());
                }

                // Every account of the body is filled, because the body itself is a single
                // ReportingGroup; no group-count condition applies here.
                FillRequiredSectionsInAccounts(importedRepGroup.AccountReport);

                // The ReportingFI id of the stored report links each new account to it. It is
                // fetched by report id rather than taken from oldDoc.
                var reportingFiId = await _docService.GetReportingFiIdByReportIdAsync(data.DocId.Value);
                List<CrsAccountReportDataModel> accs = new List<CrsAccountReportDataModel>();
                // Each imported account is mapped the same way ConvertImportedReportToDataModel
                // maps report accounts. Holder fields are null when AccountHolder is absent, and
                // IsJur is true only when the holder carries an Organisation. Example: a holder
                // with Individual set and Organisation null gives IsJur false.
                foreach (var acc in importedRepGroup.AccountReport)
                {
                    accs.Add(new CrsAccountReportDataModel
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
                        ReportingFiId = reportingFiId
                    });
                }

                // All new accounts go to AddAccountsAsync in one call. A failure is returned as
                // CriticalError, and no action is logged.
                var addResult = await _docService.AddAccountsAsync(accs, reportingFiId);
                if (!addResult.IsSuccess)
                {
                    return Result.CriticalError(string.Join(';', addResult.Errors));
                }
                // Adding accounts is logged as a Redacted action on the stored report, not as
                // Import.
                await _docService.CreateDocumentAction(new DocumentActionModel() { ReportId = data.DocId.Value, TimeStamp = DateTime.Now, Action = DocumentActionTypes.Redacted, UserName = "API" });
                await _docService.UpdateTimestampEditorAsync(data.DocId.Value, "API", null);
                // The response carries the stored report's id, which equals DocId, plus any
                // warnings such as regenerated DocRefIds.
                return Result.Success(new ApiSuccessResponse(oldDoc.Id, errors.Select(e => new KeyValuePair<string, string>(e.Identifier, e.ErrorMessage)).AsList()));
            }
            catch (Exception ex)
            {
                return Result.CriticalError(ex.Message);
            }
        }

        /// <summary>
        /// JSON counterpart of CreateReportAccountsXML. The body is deserialized into
        /// ReportingGroup, serialized back to UTF-8 XML for ValidateXmlReportingGroupByXSD, then
        /// checked, filled, mapped and added as on the XML path.
        /// </summary>
        [HttpPost("bill/createjson")]
        [AuthorizeFilter]
        [TranslateResultToActionResult]
        public async Task<Result<ApiSuccessResponse>> CreateReportAccountsJSON(ApiUpdateReportRequest data)
        {
            if (data == null)
            {
                return Result.Invalid(new ValidationError("data", "Запит не містить даних.", "-1", ValidationSeverity.Error));
            }
            if (data.Body == null || data.Body.Length < 1)
            {
                return Result.Invalid(new ValidationError("Body", "Параметр Body має бути заповненим.", "-1", ValidationSeverity.Error));
            }
            if (data.DocId == null || data.DocId == 0)
            {
                return Result.Invalid(new ValidationError("DocId", "Параметр DocId має бути заповненим.", "-1", ValidationSeverity.Error));
            }

            var tokenResult = await _orgStore.GetMainOrgIdByTokenAsync(AuthorizeFilter.GetToken());
            if (!tokenResult.IsSuccess)
            {
                return Result.Invalid(new ValidationError("ApiKey", string.Join(';', tokenResult.Errors), "-1", ValidationSeverity.Error));
            }
            string edrpou = string.Empty;
            (long? mainOrgId, edrpou) = tokenResult.Value;
            var accessResult = await CheckIfUserHasLicence(edrpou);
            if (!accessResult.IsSuccess) return Result.Error(string.Join(';', accessResult.Errors));
            if (!accessResult.Value) return Result.Error(withLicenceOnlyMessage);

            var report = await _docService.GetReportDataAsync(data.DocId.Value, true);
            if (!report.IsSuccess)
                return Result.Invalid(new ValidationError("DocId", string.Join(';', report.Errors), "-1", ValidationSeverity.Error));
            var oldDoc = report.Value;

            if (!oldDoc.EdrpouSender.Equals(edrpou))
            {
                return Result.Invalid(new ValidationError("DocId", "Звіт не належить головній організації, під якою авторизовано дію.", "-1", ValidationSeverity.Error));
            }
            if (forbiddenToChangeStatuses.Contains((ReportStatus)oldDoc.Status))
            {
                return Result.Invalid(new ValidationError("Status", "Звіт знаходиться в статусі '" + ((ReportStatus)oldDoc.Status).GetDescription() + "' і не може бути змінений.", "-1", ValidationSeverity.Error));
            }

            try
            {
                ReportingGroup importedRepGroup;
                using (MemoryStream stream = new MemoryStream(data.Body))
                {
                    using (StreamReader reder = new StreamReader(stream))
                    {
                        string json = reder.ReadToEnd();
                        // JSON that cannot be read as a ReportingGroup throws, and the exception
                        // ends in the catch block as CriticalError.
                        importedRepGroup = Newtonsoft.Json.JsonConvert.DeserializeObject<ReportingGroup>(json);
                    }
                }

                byte[] bodyXml;
                var serializerModel = new XmlSerializer(typeof(ReportingGroup));
                using (MemoryStream ms = new MemoryStream())
                {
                    XmlWriterSettings settings = new XmlWriterSettings();
                    settings.Encoding = Encoding.GetEncoding("utf-8");
                    using (XmlWriter xmlWriter = XmlWriter.Create(ms, settings))
                    {
                        serializerModel.Serialize(xmlWriter, importedRepGroup);
                        xmlWriter.Flush();
                        bodyXml = ms.ToArray();
                    }
                }

                List<KeyValuePair<string, string>> errXsd = _service.ValidateXmlReportingGroupByXSD(bodyXml);
                if (errXsd.Any()) return Result.Invalid(errXsd.Select(e => new ValidationError(e.Key, e.Value, "-1", ValidationSeverity.Error)).AsList());

                List<ValidationError> errors = new List<ValidationError>();
                // The same comparison against the stored report's sender and accounts as on the
                // XML bill path.
                var errorsContr = CheckControlsReportAccounts(importedRepGroup.AccountReport, oldDoc.SendingCompanyIN, oldDoc.ReportInfos[0].AccountReports);
                errors.AddRange(errorsContr);
                if (errors.Any(e => e.Severity == ValidationSeverity.Error))
                {
                    return Result.Invalid(errors.Where(e => e.Severity == ValidationSeverity.Error).AsList());
                }

                FillRequiredSectionsInAccounts(importedRepGroup.AccountReport);

                var reportingFiId = await _docService.GetReportingFiIdByReportIdAsync(data.DocId.Value);
                List<CrsAccountReportDataModel> accs = new List<CrsAccountReportDataModel>();
                foreach (var acc in importedRepGroup.AccountReport)
                {
                    accs.Add(new CrsAccountReportDataModel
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
                        ReportingFiId = reportingFiId
                    });
                }

                var addResult = await _docService.AddAccountsAsync(accs, reportingFiId);
                if (!addResult.IsSuccess)
                {
                    return Result.CriticalError(string.Join(';', addResult.Errors));
                }
                // Like the XML bill path, the addition is logged as Redacted and the editor is
                // then set to API.
                await _docService.CreateDocumentAction(new DocumentActionModel() { ReportId = data.DocId.Value, TimeStamp = DateTime.Now, Action = DocumentActionTypes.Redacted, UserName = "API" });
                await _docService.UpdateTimestampEditorAsync(data.DocId.Value, "API", null);
                return Result.Success(new ApiSuccessResponse(oldDoc.Id, errors.Select(e => new KeyValuePair<string, string>(e.Identifier, e.ErrorMessage)).AsList()));
            }
            catch (Exception ex)
            {
                return Result.CriticalError(ex.Message);
            }
        }

        /// <summary>
        /// Convert xml report to json report
        /// </summary>
        [HttpPost("report/converttojson")]
        [AuthorizeFilter]
        [Produces("Application/json")]
        private async Task<IActionResult> ConvertReportXMLtoJSON(ApiConvertReportRequest data)
        {
            // Validates an XML body and returns it as JSON without storing anything. Failures come
            // back as BadRequest with plain values rather than a Result, so the error shape
            // differs from the import endpoints.
            if (data == null)
            {
                return BadRequest(new KeyValuePair<string, string>("data", "Запит не містить даних."));
            }
            if (data.Body == null || data.Body.Length < 1)
            {
                return BadRequest(new KeyValuePair<string, string>("Body", "Параметр Body має бути заповненим."));
            }
            var token = AuthorizeFilter.GetToken();

            var tokenResult = await _orgStore.GetMainOrgIdByTokenAsync(token);
            if (!tokenResult.IsSuccess) return BadRequest(tokenResult.Errors.ToArray());
            string edrpou = string.Empty;
            (long? mainOrgId, edrpou) = tokenResult.Value;
            var accessResult = await CheckIfUserHasLicence(edrpou);
            if (!accessResult.IsSuccess) return BadRequest(accessResult.Errors.ToArray());
            if (!accessResult.Value) return BadRequest(withLicenceOnlyMessage);
            try
            {
                // ConvertType equal to report, ignoring case, selects the CRS_OECD schema and
                // type. Any other value, including null, selects ReportingGroup.
                if (string.Equals(data.ConvertType, "report", StringComparison.OrdinalIgnoreCase))
                {
                    List<KeyValuePair<string, string>> errXsd = _service.ValidateXmlByXSD(data.Body, out bool gggg);
                    // When the gggg flag is set, the plain message text is the whole BadRequest
                    // body.
                    if (gggg) return BadRequest("Завантаження XML з namespaces поки знаходиться в стадії розробки.");
                    if (errXsd.Any()) return BadRequest(errXsd);

                    var serializerModel = new XmlSerializer(typeof(CRS_OECD));
                    CRS_OECD importedModel;
                    using (var stream = new MemoryStream(data.Body))
                    {
                        importedModel = (CRS_OECD)serializerModel.Deserialize(stream);
                    }
                    // With IsBase64, Newtonsoft serializes the model, the JSON is encoded as
                    // UTF-8, and the result is returned as a base64 string. Otherwise the model
                    // object itself is returned for the framework's output formatter to serialize.
                    if (data.IsBase64)
                    {
                        var base64Json = Newtonsoft.Json.JsonConvert.SerializeObject(importedModel);
                        return Ok(Convert.ToBase64String(Encoding.UTF8.GetBytes(base64Json)));
                    }
                    return Ok(importedModel);
                }
                else
                {
                    List<KeyValuePair<string, string>> errXsd = _service.ValidateXmlReportingGroupByXSD(data.Body);
                    if (errXsd.Any()) return BadRequest(errXsd);

                    var serializerModel = new XmlSerializer(typeof(ReportingGroup));
                    ReportingGroup importedRepGroup;
                    using (var stream = new MemoryStream(data.Body))
                    {
                        importedRepGroup = (ReportingGroup)serializerModel.Deserialize(stream);
                    }
                    if (data.IsBase64)
                    {
                        var base64Json = Newtonsoft.Json.JsonConvert.SerializeObject(importedRepGroup);
                        return Ok(Convert.ToBase64String(Encoding.UTF8.GetBytes(base64Json)));
                    }
                    return Ok(importedRepGroup);
                }
            }
            catch (Exception ex)
            {
                // Any exception in either branch, including a failed deserialization, comes back
                // as a pair keyed deserialization with the exception message.
                return BadRequest(new KeyValuePair<string, string>("deserialization", ex.Message));
            }
        }

        [HttpPost("authorize")]
        private async Task<Result<string>> Authorize(string token)
        {
            bool isAdded = await _orgStore.ValidateTokenAsync(0, token);
            if (!isAdded)
                return Result.Success("Токен авторизовано");
            return Result.Error("Даний токен не існує");
        }

        /// <summary>
        /// Adds placeholder identification entries to the accounts of the report's only reporting
        /// group. A null model or body, a missing group list, a count other than one, or a null
        /// account list leaves the model unchanged.
        /// </summary>
        private void FillRequiredSections(CRS_OECD model)
        {
            if (model == null || model.CrsBody == null) return;

            // відповідно до перевірки бібліотеки АРМ 2.0, якщо в рамках одного повідомлення в явному вигляді надсилаються
            // відомості по "пустих" рахунках, то ця інформація повинна доповнюватись контролюючою системою з метою формування в ОДКОПК файлу даних з коректним параметром oecd301(0).
            if (model.CrsBody.ReportingGroup != null && model.CrsBody.ReportingGroup.Count == 1 && model.CrsBody.ReportingGroup[0].AccountReport != null)
            {
                FillRequiredSectionsInAccounts(model.CrsBody.ReportingGroup[0].AccountReport);
            }
        }

        /// <summary>
        /// Replaces a null or empty identifier list with a list holding one default-constructed
        /// entry. This covers Tin for an individual holder and for each individual controlling
        /// person, and In for an organisation holder. Lists that already hold entries are left
        /// alone. Example: a controlling person whose Individual has Tin null ends up with exactly
        /// one new Tin().
        /// </summary>
        private void FillRequiredSectionsInAccounts(IEnumerable<AccountReport> accounts)
        {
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
                    if (acc.AccountHolder.ItemsJSON.Organisation.In == null || acc.AccountHolder.ItemsJSON.Organisation.In.Count == 0)
                    {
                        acc.AccountHolder.ItemsJSON.Organisation.In = new List<InType>() { new InType() };
                    }
                }
                if (acc.ControllingPerson != null && acc.ControllingPerson.Count > 0)
                {
                    foreach (var contrPerson in acc.ControllingPerson)
                    {
                        if (contrPerson.Individual != null)
                        {
                            if (contrPerson.Individual.Tin == null || contrPerson.Individual.Tin.Count == 0)
                            {
                                contrPerson.Individual.Tin = new List<Tin>() { new Tin() };
                            }
                        }
                    }
                }
            }
        }

        #region CHECKS

        /// <summary>
        /// Runs the report-level rules and then the account rules, returning both warnings and
        /// errors. It also rewrites the model: a non-UA TransmittingCountry becomes UA, and missing
        /// or malformed MessageRefId and DocRefId values are replaced with generated ones. Each
        /// change is recorded as a Warning. Callers treat only Error entries as blocking.
        /// </summary>
        private List<ValidationError> CheckControlsReport(CRS_OECD model)
        {
            List<ValidationError> errors = new List<ValidationError>();
            // A missing body, a missing ReportingFI or an empty group list returns at once with
            // that single error. None of the later rules, which read these parts, run in that
            // case.
            if (model.CrsBody == null || model.CrsBody.ReportingFI == null || model.CrsBody.ReportingGroup == null || model.CrsBody.ReportingGroup.Count == 0)
            {
                errors.Add(new ValidationError("CRS_OECD/CrsBody/", "Не заповнено основну частину Звіту.", "80015_1", ValidationSeverity.Error));
                return errors;
            }
            // More than one reporting group also returns at once. The later rules and the
            // conversion read only the first group.
            if (model.CrsBody.ReportingGroup.Count != 1)
            {
                errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/", "Група звітних даних не може повторюватись.", "60007", ValidationSeverity.Error));
                return errors;
            }

            // A country other than UA is corrected to UA with a warning; a null country is left
            // null.
            if (model.MessageSpec.TransmittingCountry != null && model.MessageSpec.TransmittingCountry != CrsCountryCode.UA)
            {
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/TransmittingCountry/", "Код країни - відправника має бути UA. Системою автоматично виправлено на UA.", "-1", ValidationSeverity.Warning));
                model.MessageSpec.TransmittingCountry = CrsCountryCode.UA;
            }

            // A missing MessageRefId is built from the country, the reporting year, the
            // upper-cased SendingCompanyIN and an upper-cased new GUID. Example: UA, year 2024 and
            // sender 12345 give UA2024-12345- followed by a GUID in 8-4-4-4-12 hex form.
            if (string.IsNullOrEmpty(model.MessageSpec.MessageRefId))
            {
                model.MessageSpec.MessageRefId = $"{model.MessageSpec.TransmittingCountry.ToString()}{model.MessageSpec.ReportingPeriod.Value.Year}-{model.MessageSpec.SendingCompanyIN.ToUpper()}-{System.Guid.NewGuid().ToString().ToUpper()}";
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/MessageRefId/", $"Унікальний ідентифікатор повідомлення не заданий. Системою автоматично сформовано унікальний ідентифікатор повідомлення {model.MessageSpec.MessageRefId}.", "50008_1", ValidationSeverity.Warning));
            }
            // The expected form is UA, the reporting year, a hyphen, SendingCompanyIN inserted as
            // it stands, a hyphen, and a hyphenated GUID in either letter case. A value that does
            // not match is replaced by a newly generated one, and the warning names the old value.
            var messageRefIdReg = $@"^(UA{model.MessageSpec.ReportingPeriod.Value.Year}\-{model.MessageSpec.SendingCompanyIN}\-[\da-fA-F]{{8}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{12}})$";
            if (!System.Text.RegularExpressions.Regex.Match(model.MessageSpec.MessageRefId, messageRefIdReg).Success)
            {
                var oldMsgRefId = model.MessageSpec.MessageRefId;
                model.MessageSpec.MessageRefId = $"{model.MessageSpec.TransmittingCountry.ToString()}{model.MessageSpec.ReportingPeriod.Value.Year}-{model.MessageSpec.SendingCompanyIN.ToUpper()}-{System.Guid.NewGuid().ToString().ToUpper()}";
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/MessageRefId/", $"Унікальний ідентифікатор повідомлення {oldMsgRefId} не відповідає встановленому формату. Системою автоматично сформовано унікальний ідентифікатор повідомлення {model.MessageSpec.MessageRefId}.", "50008_1", ValidationSeverity.Warning));
            }

            // Example: a reporting period in 2022 or earlier is an Error; 2023 and later pass this
            // rule.
            if (model.MessageSpec.ReportingPeriod.Value.Year <= 2022)
            {
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/ReportingPeriod/", $"Звіт не може надаватись за роки до 2023 року.", "98002", ValidationSeverity.Error));
            }

            // Only years are compared. A period of 2025-12-31 with a timestamp in 2025 passes,
            // while a period in 2026 with a timestamp in 2025 fails.
            if (model.MessageSpec.ReportingPeriod.Value.Year > model.MessageSpec.Timestamp.Value.Year)
            {
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/ReportingPeriod/", $"Звіт не може надаватись за наступний рік.", "98002", ValidationSeverity.Error));
            }

            // The timestamp is compared with the server's local time from DateTime.Now, so any
            // value later than that moment is an Error.
            if (model.MessageSpec.Timestamp > DateTime.Now)
            {
                errors.Add(new ValidationError("CRS_OECD/MessageSpec/Timestamp/", $"Неправильна дата і час формування звіта.", "98003", ValidationSeverity.Error));
            }

            // A missing ReportingFI DocRefId is built as UA-, the upper-cased SendingCompanyIN, a
            // hyphen and an upper-cased GUID. Example: sender 12345 gives UA-12345- followed by a
            // GUID.
            if (string.IsNullOrEmpty(model.CrsBody.ReportingFI.DocSpec.DocRefId))
            {
                model.CrsBody.ReportingFI.DocSpec.DocRefId = $"UA-{model.MessageSpec.SendingCompanyIN.ToUpper()}-{System.Guid.NewGuid().ToString().ToUpper()}";
                errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingFI/DocSpec/DocRefId/", $"Не вказано унікальний ідентифікатор блоку даних у ПФУ. Системою автоматично сформовано унікальний ідентифікатор блоку даних {model.CrsBody.ReportingFI.DocSpec.DocRefId}.", "80001_1", ValidationSeverity.Warning));
            }

            // The pattern is UA-, the sender as given, a hyphen and a hyphenated GUID in either
            // case. A mismatch is replaced with a generated id and reported as a warning that
            // names the old value.
            var docRefIdReg = $@"^(UA\-{model.MessageSpec.SendingCompanyIN}\-[\da-fA-F]{{8}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{12}})$";
            if (model.CrsBody.ReportingFI.DocSpec != null && !System.Text.RegularExpressions.Regex.Match(model.CrsBody.ReportingFI.DocSpec.DocRefId, docRefIdReg).Success)
            {
                var olddocRefId = model.CrsBody.ReportingFI.DocSpec.DocRefId;
                model.CrsBody.ReportingFI.DocSpec.DocRefId = $"UA-{model.MessageSpec.SendingCompanyIN.ToUpper()}-{System.Guid.NewGuid().ToString().ToUpper()}";
                errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingFI/DocSpec/DocRefId/", $"Унікальний ідентифікатор блоку даних {olddocRefId} у Звіті не відповідає встановленому формату. Системою автоматично сформовано унікальний ідентифікатор блоку даних {model.CrsBody.ReportingFI.DocSpec.DocRefId}.", "80001_1", ValidationSeverity.Warning));
            }

            // Residence countries must be present and every entry must be UA. A single null or
            // other code among them is enough for the error.
            if (model.CrsBody.ReportingFI.ResCountryCode == null || model.CrsBody.ReportingFI.ResCountryCode.Count == 0 || model.CrsBody.ReportingFI.ResCountryCode.Any(a => a == null || a != CrsCountryCode.UA))
            {
                errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingFI/ResCountryCode/", $"Код країни резидентства української підзвітної фінансової установи не відповідає \"UA\".", "60013_1", ValidationSeverity.Error));
            }

            // An absent or empty list of identification numbers is an Error on its own.
            if (model.CrsBody.ReportingFI.In == null || model.CrsBody.ReportingFI.In.Count == 0)
            {
                errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingFI/IN/", $"Необхідно вказати хоч один ідентифікаційний номер підзвітної фінансової установи.", "-1", ValidationSeverity.Error));
            }
            if (model.CrsBody.ReportingFI.In != null)
            {
                // Each ReportingFI identification number is checked separately. An empty Value and
                // an IssuedBy other than UA, including null, each add one Error, so a single entry
                // can produce two.
                foreach (var inn in model.CrsBody.ReportingFI.In)
                {
                    if (string.IsNullOrEmpty(inn.Value))
                    {
                        errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingFI/IN/Value/", $"Ідентифікаційний номер підзвітної фінансової установи має бути вказано.", "-1", ValidationSeverity.Error));
                    }
                    if (inn.IssuedBy != null && inn.IssuedBy == CrsCountryCode.UA)
                    {
                        // передбачає, що ідентифікаційний номер зазначений в різних переліках установ, наданих державними закордонними податковими органами, видадений Державною службою фінансового моніторингу України, повинен містити код країни «UA».
                        continue;
                    }
                    else
                    {
                        errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingFI/IN/issuedBy/", $"Код країни, яка видала ідентифікаційний номер {inn.Value} підзвітній фінансовій установі, має бути \"UA\".", "98116", ValidationSeverity.Error));
                    }
                }
            }

            // The account rules run with the report's own SendingCompanyIN and no stored accounts,
            // so uniqueness is checked only within this body.
            var errorsAccounts = CheckControlsReportAccounts(model.CrsBody.ReportingGroup[0].AccountReport, model.MessageSpec.SendingCompanyIN);
            errors.AddRange(errorsAccounts);

            return errors;
        }

        /// <summary>
        /// Applies the account rules to each account in order and returns warnings and errors.
        /// Missing, malformed or duplicated DocRefIds are replaced in place with UA-, the
        /// upper-cased sender and an upper-cased GUID. Shared CorrDocRefIds, the OECD0 type and
        /// controlling persons on an individual holder are Errors. When existingAccs is given, its
        /// accounts join both uniqueness checks.
        /// </summary>
        private List<ValidationError> CheckControlsReportAccounts(IEnumerable<AccountReport> accounts, string sendingCompanyIN, IEnumerable<CrsAccountReportDataModel> existingAccs = null)
        {
            List<ValidationError> errors = new List<ValidationError>();

            // The sender is inserted into the pattern as it stands, while generated ids use its
            // upper-cased form.
            var docRefIdReg = $@"^(UA\-{sendingCompanyIN}\-[\da-fA-F]{{8}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{4}}\-[\da-fA-F]{{12}})$";

            foreach (var account in accounts)
            {
                if (string.IsNullOrEmpty(account.DocSpec.DocRefId))
                {
                    account.DocSpec.DocRefId = $"UA-{sendingCompanyIN.ToUpper()}-{System.Guid.NewGuid().ToString().ToUpper()}";
                    errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/AccountReport/DocSpec/DocRefId/", $"Рахунок {account.AccountNumber.Value}. Не вказано унікальний ідентифікатор блоку даних. Системою автоматично сформовано унікальний ідентифікатор блоку даних {account.DocSpec.DocRefId}.", "80001_1", ValidationSeverity.Warning));
                }
                if (account.DocSpec.DocRefId != null && !System.Text.RegularExpressions.Regex.Match(account.DocSpec.DocRefId, docRefIdReg).Success)
                {
                    var olddocRefId = account.DocSpec.DocRefId;
                    account.DocSpec.DocRefId = $"UA-{sendingCompanyIN.ToUpper()}-{System.Guid.NewGuid().ToString().ToUpper()}";
                    errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/AccountReport/DocSpec/DocRefId/", $"Рахунок {account.AccountNumber.Value}. Унікальний ідентифікатор блоку даних {olddocRefId} не відповідає встановленому формату. Системою автоматично сформовано унікальний ідентифікатор блоку даних {account.DocSpec.DocRefId}.", "80001_1", ValidationSeverity.Warning));
                }

                // An account's DocRefId is replaced as soon as a clash is found, so only the
                // earlier of two equal ids changes. Example: accounts A and B both carry a
                // well-formed id X. A finds B, gets a new GUID id and a warning; B then finds no
                // match and keeps X. A clash with a stored account always replaces the new
                // account's id.
                if (accounts.Any(a => a != account && string.Equals(a.DocSpec.DocRefId, account.DocSpec.DocRefId)) || (existingAccs != null && existingAccs.Any(a => string.Equals(a.DocSpec.DocRefId, account.DocSpec.DocRefId))))
                {
                    var olddocRefId = account.DocSpec.DocRefId;
                    account.DocSpec.DocRefId = $"UA-{sendingCompanyIN.ToUpper()}-{System.Guid.NewGuid().ToString().ToUpper()}";
                    errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/AccountReport/DocSpec/DocRefId/", $"Рахунок {account.AccountNumber.Value}. Неунікальні ідентифікатори блоків даних звітів про рахунок {olddocRefId} в рамках одного Звіту. Системою автоматично сформовано унікальний ідентифікатор блоку даних {account.DocSpec.DocRefId}.", "80000_1", ValidationSeverity.Warning));
                }
                // CorrDocRefId clashes are not repaired. Each account that shares one with another
                // account in the body or in existingAccs gets its own Error, so two clashing
                // accounts yield two errors.
                if (!string.IsNullOrEmpty(account.DocSpec.CorrDocRefId))
                {
                    if (accounts.Any(a => a != account && string.Equals(a.DocSpec.CorrDocRefId, account.DocSpec.CorrDocRefId)) || (existingAccs != null && existingAccs.Any(a => string.Equals(a.DocSpec.CorrDocRefId, account.DocSpec.CorrDocRefId))))
                    {
                        errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/AccountReport/DocSpec/CorrDocRefId/", $"Рахунок {account.AccountNumber.Value}. Унікальний ідентифікатор попереднього блоку даних {account.DocSpec.CorrDocRefId} у скоригованих або видалених даних звіту про рахунок повторюється в Звіті.", "80011", ValidationSeverity.Error));
                    }
                }
                // The OECD0 document type is refused for account data, with one Error for each
                // such account.
                if (account.DocSpec.DocTypeIndic == CrsDocTypeIndic.OECD0)
                {
                    errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/AccountReport/DocSpec/DocTypeIndic/", $"Рахунок {account.AccountNumber.Value}. Тип даних інформації про рахунок не може вказувати на повторне надсилання даних {account.DocSpec.DocTypeIndic.ToString()}.", "80008", ValidationSeverity.Error));
                }
                // An individual holder must not have controlling persons. The message reads the
                // last and first name from the holder's first Name entry.
                if (account.AccountHolder.ItemsJSON.Individual != null && account.ControllingPerson != null && account.ControllingPerson.Count > 0)
                {
                    errors.Add(new ValidationError("CRS_OECD/CrsBody/ReportingGroup/AccountReport/ControllingPerson/", $"Рахунок {account.AccountNumber.Value}. Для власника рахунку - фізичної особи {account.AccountHolder.ItemsJSON.Individual.Name[0].LastName.Value} {account.AccountHolder.ItemsJSON.Individual.Name[0].FirstName.Value} не повинні вказуватись дані контролюючої особи.", "60016", ValidationSeverity.Error));
                }
            }

            return errors;
        }
        #endregion


        /// <summary>
        /// Builds the storage model from a checked CRS_OECD model. With oldDoc it becomes an
        /// update: the stored report Id, ReportingFI Id and DocStan carry over, and the XmlName is
        /// kept within the same reporting year. Without oldDoc the model gets Id 0, DocStan HZU for
        /// CRS702 messages and HZ otherwise, and a newly generated file name. Status is 1 and
        /// Timestamp is the current local time in both cases.
        /// </summary>
        private async Task<CrsReportDataModel> ConvertImportedReportToDataModel(CRS_OECD importedModel, long orgPFUCode, long orgMainCode, string edrpouSender, CrsReportDataModel oldDoc = null)
        {
            // додати EDRPOU, орг код пфу, ідент. корзиночки, id
            if (oldDoc != null)
            {
                // The stored ReportingFI Id is copied into the imported model before the accounts
                // are built, because each account's ReportingFiId is read from it. Building the
                // accounts first would link them to the imported Id instead.
                importedModel.CrsBody.ReportingFI.Id = oldDoc.ReportInfos[0].ReportingFI.Id;
            }
            // зробити список для заповнення таблиці ReportInfo
            var reportInfos = new List<CrsReportInfoDataModel>();
            // зробити список для заповнення таблиці AccountReport
            List<CrsAccountReportDataModel> accounts = new List<CrsAccountReportDataModel>();
            // Only the first reporting group is read. CheckControlsReport refuses bodies with more
            // than one group before the import endpoints reach this step.
            foreach (var acc in importedModel.CrsBody.ReportingGroup.First().AccountReport)
            {
                accounts.Add(new CrsAccountReportDataModel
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
                    ReportingFiId = importedModel.CrsBody.ReportingFI.Id
                });
            }
            // A single ReportInfo holds the ReportingFI and all accounts. Missing Address, In or
            // Name lists are replaced by a list with one blank entry, while ResCountryCode is
            // copied as it is.
            var info = new CrsReportInfoDataModel()
            {
                ReportingFI = new OrganisationExtension
                {
                    DocSpec = importedModel.CrsBody.ReportingFI.DocSpec,
                    Address = importedModel.CrsBody.ReportingFI.Address ?? new List<CrsRepAddress>() { new CrsRepAddress() },
                    In = importedModel.CrsBody.ReportingFI.In ?? new List<InType>() { new InType() },
                    Name = importedModel.CrsBody.ReportingFI.Name ?? new List<OrganisationName>() { new OrganisationName() },
                    ResCountryCode = importedModel.CrsBody.ReportingFI.ResCountryCode,
                    Id = importedModel.CrsBody.ReportingFI.Id
                },
                AccountReports = accounts
            };
            reportInfos.Add(info);

            // заповнити модельку для БД
            CrsReportDataModel model = new CrsReportDataModel()
            {
                Id = oldDoc != null ? oldDoc.Id : 0,
                OrgPFUCode = orgPFUCode,
                OrgMainCode = orgMainCode,
                EdrpouSender = edrpouSender,
                MessageTypeIndic = importedModel.MessageSpec.MessageTypeIndic,
                ReportingPeriod = importedModel.MessageSpec.ReportingPeriod.Value,
                TransmittingCountry = importedModel.MessageSpec.TransmittingCountry.Value,
                ReceivingCountry = importedModel.MessageSpec.ReceivingCountry.Value,
                MessageType = importedModel.MessageSpec.MessageType,
                MessageRefId = importedModel.MessageSpec.MessageRefId,
                SendingCompanyIN = importedModel.MessageSpec.SendingCompanyIN,
                Warning = importedModel.MessageSpec.Warning,
                Contact = importedModel.MessageSpec.Contact,
                Timestamp = System.DateTime.Now,
                FormId = await _docService.GetFormIdByCharCodeAsync("CRS00101"),
                ReportInfos = reportInfos,
                Status = 1,
                DocStan = (oldDoc != null) ? (DocStan)oldDoc.DocStan : (importedModel.MessageSpec.MessageTypeIndic == CrsMessageTypeIndic.CRS702) ? DocStan.HZU : DocStan.HZ
            };
            // The form id is looked up by the CRS00101 char code on each call. ReportingPeriod,
            // TransmittingCountry and ReceivingCountry are read with .Value, so a null in any of
            // them throws while the model is built.
            CrsReportDataModel modelFinal = model;
            // A new file name is requested when there is no stored report or the reporting year
            // changed. Example: a stored 2023 report updated with a 2024 period gets a fresh name
            // from GetXmlFileName plus .XML, while another 2023 body keeps the stored XmlName.
            if (oldDoc == null || oldDoc.ReportingPeriod.Value.Year != modelFinal.ReportingPeriod.Value.Year)
            {
                modelFinal.XmlName = (await _docService.GetXmlFileName(modelFinal)) + ".XML";
            }
            else
            {
                modelFinal.XmlName = oldDoc.XmlName;
            }

            return modelFinal;
        }

        /// <summary>
        /// Decides whether the edrpou may use the API. Licences are fetched only when
        /// AppConfig.IsCloud is false, and access is granted when any of them is for the Pro
        /// module. When IsCloud is true nothing is fetched and the result is Success(false), which
        /// every endpoint turns into the withLicenceOnly message.
        /// </summary>
        private async Task<Result<bool>> CheckIfUserHasLicence(string edrpou)
        {
            bool access = false;
            if (!_appConfig.Value.IsCloud)
            {// якщо треба перевіряти на наявність ліцензії онпрем
                var resultLics = await _licenceManager.GetOrgLicences(edrpou, null);
                // A failed licence lookup passes on only its first error message.
                if (!resultLics.IsSuccess) return Result.Error(resultLics.Errors.FirstOrDefault());
                var orgLics = resultLics.Value;
                if (orgLics.Any(l => l.Module == PriceListModule.Pro)) access = true;
            }
            return Result.Success(access);
        }
    }
}
