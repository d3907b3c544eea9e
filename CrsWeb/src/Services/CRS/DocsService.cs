/*
 * Manages lists of CRS reports: it copies one report into a new draft for another year, marks
 * reports deleted, loads organization codes for access checks, lists a user's organizations and
 * queries report rows by a filter. Copying loads a full report through IDocService, resets its
 * status, receipts and identifiers, and saves it back through the same service as a new record.
 * Deletion and the report queries go straight to the database through IDb with Dapper.
 * Organization lists come from IOrgStore, and they also limit which reports GetDocsAsync returns.
 */
using System.Data;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;
using Ardalis.Result;
using Dapper;
using ComponentsCommon.Interfaces;
using CrsWeb.Extensions;
using CrsWeb.Models.Doc;
using System.Data.Common;
using NpgsqlTypes;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Takes its database, organization store, single-report service and logger through the primary
    /// constructor and keeps them in readonly fields; it holds no other state between calls.
    /// </summary>
    public class DocsService(
        IDb db,
        IOrgStore orgStore,
        IDocService docService,
        ILogger<DocsService> logger) : IDocsService
    {
        private readonly IDb _db = db;
        private readonly IOrgStore _orgStore = orgStore;
        private readonly IDocService _docService = docService;
        private readonly ILogger<DocsService> _logger = logger;

        /// <summary>
        /// Creates a copy of report id for the given year and returns the new record's id; the copy
        /// is attributed to the given editor and is saved again through the service rather than
        /// cloned in the database.
        /// </summary>
        public async Task<Ardalis.Result.Result<long>> CopyAsync(long id, string editorName, string editorIpn, int year)
        {
            // With the second argument true, the full report data is loaded to copy. A missing
            // report or a failed load ends the copy with a not-found or error result.
            var reportResult = await _docService.GetReportDataAsync(id, true);
            // A successful load with a null value is treated the same as NotFound, so a copy is
            // never made from nothing.
            if (reportResult.Status == Ardalis.Result.ResultStatus.NotFound || (reportResult.IsSuccess && reportResult.Value == null))
                return Ardalis.Result.Result<long>.NotFound();
            if (!reportResult.IsSuccess)
                return Ardalis.Result.Result<long>.Error("Помилка при завантаженні даних звіту.");
            var model = reportResult.Value;

            // The copy becomes a fresh draft that is not deleted, with status 0 and no receipts or
            // gate id, so it carries none of the source's send history.
            model.Timestamp = DateTime.Now;
            model.Status = 0;
            model.Editor = editorName;
            model.EditorIpn = editorIpn;
            model.Deleted = false;
            // For year 2023 the period becomes 31 Dec 2023, and MessageRefId becomes UA2023-, then
            // the sending company number, a dash and an upper-case GUID.
            model.ReportingPeriod = new DateTime(year, 12, 31);
            model.ReceiptFirstDate = null;
            model.ReceiptFirstAccepted = false;
            model.ReceiptSecondDate = null;
            model.ReceiptSecondAccepted = false;
            // The XML name is requested only after the period, editor and status fields are reset,
            // so the service sees the copy's values rather than the source's.
            model.XmlName = await _docService.GetXmlFileName(model) + ".XML";
            model.GateId = null;
            model.MessageRefId = $"UA{model.ReportingPeriod.Value.Year}-{model.SendingCompanyIN}-{Guid.NewGuid().ToString().ToUpper()}";

            foreach (var reportInfo in model.ReportInfos)
            {
                // For CRS701 and CRS702 messages the reporting FI keeps its DocRefId when its
                // DocTypeIndic is OECD0; for any other message type it always gets a new one.
                if (model.MessageTypeIndic == CrsMessageTypeIndic.CRS701 ||
                    model.MessageTypeIndic == CrsMessageTypeIndic.CRS702)
                {
                    if (reportInfo.ReportingFI.DocSpec.DocTypeIndic != CrsDocTypeIndic.OECD0)
                        reportInfo.ReportingFI.DocSpec.DocRefId = $"UA-{model.SendingCompanyIN}-{Guid.NewGuid().ToString().ToUpper()}";
                }
                else
                {
                    reportInfo.ReportingFI.DocSpec.DocRefId = $"UA-{model.SendingCompanyIN}-{Guid.NewGuid().ToString().ToUpper()}";
                }

                // Every account report gets a new DocRefId whatever the message type, with the
                // same UA-company-GUID shape.
                foreach (var accountReport in reportInfo.AccountReports)
                    accountReport.DocSpec.DocRefId = $"UA-{model.SendingCompanyIN}-{Guid.NewGuid().ToString().ToUpper()}";
            }

            // A failed save is passed back unchanged; on success the id is read from the model
            // after AddReportDataAsync, so it is whatever that call leaves in model.Id.
            var result = await _docService.AddReportDataAsync(model);
            if (!result.IsSuccess)
                return result;

            return Ardalis.Result.Result<long>.Success(model.Id);
        }

        /// <summary>
        /// Логічне видалення документу
        /// </summary>
        /// <param name="ids">Ідентифікатори документів</param>
        /// <returns></returns>
        public async Task<Ardalis.Result.Result> DeleteAsync(List<long> ids)
        {
            // The connection and the transaction are disposed when the method returns, whichever
            // branch it takes.
            using var connect = await _db.ConnectAsync();
            using var trn = connect.BeginTransaction();
            {
                try
                {
                    var deletedRecordsEffect = await connect.ExecuteAsync(
                        $"UPDATE CRS_REPORTS SET deleted = 1 WHERE ID {_db.InParam("ids")}",
                        new { ids = ids },
                        trn);

                    // The update must touch exactly as many rows as ids were passed; if any id
                    // matches no row, everything is rolled back and NotFound lists all the
                    // requested ids.
                    if (deletedRecordsEffect != ids.Count)
                    {
                        trn.Rollback();
                        return Ardalis.Result.Result.NotFound($"Помилка оновлення даних про звіти (ids = {string.Join(',', ids)}). Не вдалося знайти всі документи.");
                    }

                    trn.Commit();
                    return Ardalis.Result.Result.Success();
                }
                catch (Exception ex)
                {
                    // Any database exception rolls back, is logged with the joined ids and becomes
                    // a generic Error result.
                    trn.Rollback();
                    _logger.LogError(ex, "Помилка оновлення даних про звіти в БД (ids = {ids})", string.Join(',', ids));
                    return Ardalis.Result.Result.Error("Помилка оновлення даних про звіти в БД");
                }
            }
        }

        /// <summary>
        /// Loads only the id and the two organization codes of each requested report, for callers
        /// that decide access; an id with no row is simply absent from the list.
        /// </summary>
        public async Task<Ardalis.Result.Result<List<DocInfoForAccessCheck>>> GetReportsDataForAccessCheckAsync(IEnumerable<long> ids)
        {
            try
            {
                using var connect = await _db.ConnectAsync();
                string sql = """
                    SELECT
                    t.ID AS Id,
                    t.ORG_MAIN_CODE AS OrgMainCode,
                    t.ORG_PFU_CODE AS OrgPFUCode
                    FROM CRS_REPORTS t
                    WHERE t.ID
                    """ + $" {_db.InParam("ids")}";

                var result = await connect.QueryAsync<DocInfoForAccessCheck>(sql, new { ids = ids });
                return Ardalis.Result.Result<List<DocInfoForAccessCheck>>.Success(result.AsList());
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Помилка при завантаженні інформації про звіти з ідентифікаторами {ids}.", string.Join(',', ids));
                return Ardalis.Result.Result<List<DocInfoForAccessCheck>>.Error("Помилка при завантаженні інформації про звіти з ЦБД.");
            }
        }

        /// <summary>
        /// Returns the main organization first, then the organizations IOrgStore lists under it for
        /// this user as of now; if the main organization is not found, the list is empty and the
        /// second lookup is skipped.
        /// </summary>
        public async Task<List<OrgViewModel>> GetUserOrgsAsync(long userId, long mainOrgCode)
        {
            //Інформаці про організацію головного розпорядника
            var mainOrgInfo = await _orgStore.GetOrgAsync(mainOrgCode, userId);
            List<OrgViewModel> orgInfoExists = new();

            if (mainOrgInfo != null)
            {
                orgInfoExists.Add(new OrgViewModel()
                {
                    Code = mainOrgInfo.Code,
                    Name = mainOrgInfo.Name,
                    Dept = mainOrgInfo.Dept
                });

                var orgsInfoExists = await _orgStore.GetOrgsInfoListAsync(userId, mainOrgCode, DateTime.Now);
                orgInfoExists.AddRange(orgsInfoExists);
            }

            return orgInfoExists;
        }

        public async Task<List<OrgViewModel>> GetUserMainOrgsAsync(long userId)
        {
            // Passing null as the parent code asks for the user's top-level organizations; the
            // result is copied into a new list.
            var orgInfoExists = await _orgStore.GetOrgsInfoListAsync(userId, null, DateTime.Now);
            var mainOrgList = new List<OrgViewModel>();

            mainOrgList.AddRange(orgInfoExists);

            return mainOrgList;
        }

        /// <summary>
        /// Builds the report list query step by step, appending a clause and its named parameter
        /// for each filter field that is set; it also changes filter.StatusList and filter.TypeList
        /// on the caller's object.
        /// </summary>
        public async Task<List<DocsViewModel>> GetDocsAsync(DocsFilter filter, long mainOrgCode, long userId)
        {

            using var connect = await _db.ConnectAsync();

            //Фільтр по організаціям
            DynamicParameters param = new DynamicParameters();
            param.Add("mainOrgCode", mainOrgCode);
            // Only reports whose PFU organization code is among the organizations IOrgStore
            // returns for this user and main organization are visible.
            var orgList = await _orgStore.GetOrgsAndPfuInfoListAsync(userId, mainOrgCode);
            var pfuCodes = orgList.Select(s => s.Code).ToList();
            param.Add("pfuCodes", pfuCodes);

            // The left join to CRS_REPORTING_FI yields one row per reporting FI of a report, and a
            // report with no such row still appears, with a null NamePFU.
            string sql = """
                            SELECT
                                r.Id,
                                f.CHARCODE AS Code,
                                f.NAME,
                                rfi.NAME AS NamePFU,
                                r.MESSAGE_TYPE_INDIC AS Type,
                                r.TIME_STAMP AS ChangeDate,
                                r.EDITOR,
                                r.STATUS,
                                r.EDRPOU_SENDER AS EdrpouSender,
                                r.ORG_MAIN_CODE AS OrgMainCode,
                                r.DELETED AS IsDeleted,
                                r.SENDING_COMPANY_IN AS SendingCompanyIn
                            FROM CRS_REPORTS r
                            LEFT JOIN HBFORM f ON r.FORM_ID = f.CODE
                            LEFT JOIN  CRS_REPORTING_FI rfi ON r.ID  = rfi.REPORT_ID
                            WHERE r.ORG_PFU_CODE
                            """ + $" {_db.InParam("pfuCodes")}";


            if (filter.From != null)
            {
                sql = sql + " AND r.REPORTING_PERIOD >= " + _db.Param("pFrom");
                param.Add("pFrom", filter.From.Value);
            }

            if (filter.To != null)
            {
                sql = sql + " AND r.REPORTING_PERIOD <= " + _db.Param("pTo");
                param.Add("pTo", filter.To.Value);
            }

            // The Deleted group shows only deleted reports; every other group hides them and
            // counts a null flag as not deleted.
            if (filter.Group == DocsGroup.Deleted)
            {
                sql = sql + " AND r.DELETED = 1";
            }
            else
            {
                sql = sql + " AND (r.deleted IS NULL OR r.deleted <> 1)";
            }

            //якщо вибрано статус "пусто"
            if (filter.StatusList.Count == 1 && filter.StatusList[0] == null)
            {
                // A single null status stands for the empty choice, so the list is emptied and the
                // group's default set below applies.
                filter.StatusList.Clear();
            }

            //якщо вибрано тип CRS "пусто"
            if (filter.TypeList.Count == 1 && string.IsNullOrEmpty(filter.TypeList[0]))
            {
                // Likewise, a single empty type means no type filter at all.
                filter.TypeList.Clear();
            }

            //визначаємо набір статусів для кожної групи
            if (filter.StatusList.Count == 0)
            {
                // Defaults per group: New is 0 to 5, Enroute is 6 to 8, Accepted is 10 and
                // Canceled is 9; the Deleted group has no case, so it gets no status filter.
                switch (filter.Group)
                {
                    case DocsGroup.New:
                        filter.StatusList = new List<int?> { 0, 1, 2, 3, 4, 5 };
                        break;
                    case DocsGroup.Enroute:
                        filter.StatusList = new List<int?> { 6, 7, 8 };
                        break;
                    case DocsGroup.Accepted:
                        filter.StatusList = new List<int?> { 10 };
                        break;
                    case DocsGroup.Canceled:
                        filter.StatusList = new List<int?> { 9 };
                        break;
                }
            }

            if (filter.StatusList.Count > 0)
            {
                sql += " AND r.STATUS IN(";
                // Each value gets its own parameter STATUS_i, followed by a comma for all but the
                // last; for Enroute this gives three placeholders, STATUS_0, STATUS_1 and
                // STATUS_2, inside IN(...).
                for (int i = 0; i < filter.StatusList.Count; i++)
                {
                    sql = $"{sql}{_db.Param("STATUS_" + i.ToString())}" + (i < (filter.StatusList.Count - 1) ? "," : string.Empty);
                    param.Add("STATUS_" + i.ToString(), filter.StatusList[i]);
                }
                sql += ")";
            }

            if (!string.IsNullOrEmpty(filter.PFUName))
            {
                // Substring match ignoring case: the value is wrapped in % on both sides, and both
                // sides are upper-cased.
                sql = $"{sql} AND UPPER(rfi.NAME) LIKE UPPER(CONCAT(CONCAT('%', {_db.Param("PFUName")}),'%'))";
                param.Add("PFUName", filter.PFUName);
            }

            if (!string.IsNullOrEmpty(filter.SendingCompanyIn))
            {
                sql = $"{sql} AND UPPER(r.SENDING_COMPANY_IN) LIKE UPPER(CONCAT(CONCAT('%', {_db.Param("SendingCompanyIn")}),'%'))";
                param.Add("SendingCompanyIn", filter.SendingCompanyIn);
            }

            if (filter.TypeList.Count > 0)
            {
                sql += " AND r.MESSAGE_TYPE_INDIC IN(";
                for (int i = 0; i < filter.TypeList.Count; i++)
                {
                    // Uses the same indexed-parameter pattern as the statuses, with names
                    // MESSAGE_TYPE_INDIC_i.
                    sql = $"{sql}{_db.Param("MESSAGE_TYPE_INDIC_" + i.ToString())}" + (i < (filter.TypeList.Count - 1) ? "," : string.Empty);
                    param.Add("MESSAGE_TYPE_INDIC_" + i.ToString(), filter.TypeList[i]);
                }
                sql += ")";
            }

            if (!string.IsNullOrEmpty(filter.Editor))
            {
                sql = sql + " AND UPPER(r.EDITOR) LIKE UPPER(CONCAT(CONCAT('%'," + _db.Param("Editor") + "),'%'))";
                param.Add("Editor", filter.Editor);
            }

            param.Add("Editor", filter.Editor);

            // Rows are mapped to DocsViewModel by column alias, so the AS names in the SELECT must
            // match its property names.
            var docs = await connect.QueryAsync<DocsViewModel>(sql, param);
            return docs.AsList();
        }
    }
}
