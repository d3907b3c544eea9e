/*
 * Reads statement and decision records for one main organisation from the database through Dapper,
 * using connections and parameter placeholders supplied by IDb. GetDocsAsync builds two SELECTs
 * with the same column list and appends the same filter conditions to each, sharing one
 * DynamicParameters set. It joins the decision SELECT with UNION ALL only when no type filter is
 * given. GetStatementsForAttachmentImport runs a single statement query for one year, optionally
 * one month, and a fixed set of statuses.
 */
using ComponentsCommon;
using ComponentsCommon.Interfaces;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Statements;
using Dapper;

namespace CrsWeb.Services.CRS
{
    /// <summary>
    /// Each method opens its own connection and disposes it when the query finishes, so no
    /// connection state is kept between calls.
    /// </summary>
    public class StatementsService : IStatementsService
    {
        private readonly IDb _db;
        private readonly ILogger<StatementsService> _logger;
        public StatementsService(IDb db, ILogger<StatementsService> logger)
        {
            _db = db;
            _logger = logger;
        }

        /// <summary>
        /// Assembles the SQL text step by step, so the order of the steps matters. Every condition
        /// must be appended before the decision part is joined at the end. The filter's StatusList
        /// and TypeList must not be null, and this method may clear or replace them, so the caller
        /// sees the changed lists.
        /// </summary>
        public async Task<List<StatementsViewModel>> GetDocsAsync(DocsFilter filter, long mainOrgCode, long userId)
        {
            using (var connect = await _db.ConnectAsync())
            {
                DynamicParameters param = new DynamicParameters();
                param.Add("mainOrgCode", mainOrgCode);
                // Type is derived from the H11, H12 and H13 flags, checked in that order. A row
                // with H11=0 and H12=1 gets Type 20, and its SendingCompanyIn and NamePFU come
                // from R021G3S and R022G3S. For an H13 row, NamePFU is filled only when the ORG
                // join found a row.
                string queryStatements = $@"SELECT
                                m.Id AS StatementId,
								NULL AS DecisionId,
								f.CHARCODE AS Code,
								f.NAME,
								CASE
									WHEN m.H11 = 1 OR m.H12 = 1 THEN m.R021G3S
									WHEN m.H13 = 1 THEN m.R051G1S
									ELSE NULL
								END AS SendingCompanyIn,
								CASE
									WHEN m.H11 = 1 OR m.H12 = 1 THEN m.R022G3S
									WHEN m.H13 = 1 AND o2.CODE IS NOT NULL THEN o2.NAME
									ELSE NULL
								END AS NamePFU,
								CASE
									WHEN m.H11 = 1 THEN 10
									WHEN m.H12 = 1 THEN 20
									WHEN m.H13 = 1 THEN 30
									ELSE NULL
								END AS Type,
								m.TIME_STAMP AS ChangeDate,
								m.EDITOR,
								m.STATUS,
								m.DELETED AS IsDeleted,
								(SELECT COUNT(*) FROM J13087_ATTACHMENTS WHERE PARENT_CODE = m.Id) AS AttachmentsCount,
								m.EDRPOU_SENDER AS EdrpouSender
							FROM J13087_MAIN m
							LEFT JOIN HBFORM f ON m.FORM_ID = f.CODE
							--LEFT JOIN ORG o ON m.ORG_MAIN_CODE = o.CODE
							LEFT JOIN ORG o2 ON m.R051G1S = o2.DEPT
							WHERE m.ORG_MAIN_CODE = {_db.Param("mainOrgCode")}";
                // Starts with UNION ALL so it can be appended to the statement query, and its
                // columns must stay in the same order as the first SELECT. Type is NULL here and
                // AttachmentsCount is 0. Both parts reuse the single mainOrgCode value.
                string queryDecisions = $@" UNION ALL
							SELECT
								NULL AS StatementId,
                                d.DECISION_ID AS DecisionId,
								f.CHARCODE AS Code,
								f.NAME,
								d.NUM_PFU AS SendingCompanyIn,
								d.NAME_PFU AS NamePFU,
								NULL AS Type,
								d.CREATE_DATE AS ChangeDate,
								d.EDITOR,
								d.STATUS AS Status,
								d.DELETED AS IsDeleted,
								0 AS AttachmentsCount,
								NULL AS EdrpouSender
							FROM J13087_DECISION d
							LEFT JOIN HBFORM f ON d.FORM_ID = f.CODE
							WHERE d.ORG_MAIN_CODE = {_db.Param("mainOrgCode")}";
                // The period filter applies only when both From and To are set, and only From's
                // year is used. If From and To fall in March of different years, rows are limited
                // to March of From's year.
                if (filter.From is not null)
                {
                    if (filter.To is not null)
                    {
                        if (filter.From.Value.Month == filter.To.Value.Month)
                        {
                            queryStatements += $" AND m.PERIOD_MONTH = {_db.Param("pMonth")}";
                            queryDecisions += $" AND d.PERIOD_MONTH = {_db.Param("pMonth")}";
                            param.Add("pMonth", filter.From.Value.Month);
                        }
                        queryStatements += $" AND m.PERIOD_YEAR = {_db.Param("pYear")}";
                        queryDecisions += $" AND d.PERIOD_YEAR = {_db.Param("pYear")}";
                        param.Add("pYear", filter.From.Value.Year);
                    }
                }
                // Outside the Deleted group, rows whose deleted value is NULL are still shown;
                // only the value 1 is excluded.
                if (filter.Group == DocsGroup.Deleted)
                {
                    queryStatements += " AND m.DELETED = 1";
                    queryDecisions += " AND d.DELETED = 1";
                }
                else
                {
                    queryStatements += " AND (m.deleted IS NULL OR m.deleted <> 1)";
                    queryDecisions += " AND (d.deleted IS NULL OR d.deleted <> 1)";
                }
                // A list holding only a null status counts as no status choice. It is emptied so
                // that the group defaults below can apply.
                if (filter.StatusList.Count == 1)
                {
                    if (filter.StatusList[0] is null)
                    {
                        //нужно для фильтра
                        filter.StatusList.Clear();
                    }
                }
                // A list holding only an empty type counts as no type filter. This also lets
                // decisions be included at the end.
                if (filter.TypeList.Count == 1 && string.IsNullOrEmpty(filter.TypeList[0]))
                {
                    //нужно для фильтра
                    filter.TypeList.Clear();
                }
                // The defaults apply only when no status was chosen. For example, the Enroute
                // group becomes statuses 6, 7 and 8. The Deleted group and any other group keep an
                // empty list, which adds no status condition.
                if (filter.StatusList.Count == 0)
                {
                    switch (filter.Group)
                    {
                        case DocsGroup.New:
                            filter.StatusList = new List<int?> { 0, 1, 2, 3, 4, 5 };
                            break;
                        case DocsGroup.Enroute:
                            filter.StatusList = new List<int?> { 6, 7, 8 };
                            break;
                        case DocsGroup.Canceled:
                            filter.StatusList = new List<int?> { 9 };
                            break;
                        case DocsGroup.Accepted:
                            filter.StatusList = new List<int?> { 10 };
                            break;
                        default:
                            break;
                    }
                }
                // Emits one placeholder per status, STATUS_0 upward, with commas between them, and
                // both queries share those parameter names. The count check avoids writing an
                // empty IN().
                if (filter.StatusList.Count > 0)
                {
                    queryStatements += " AND m.STATUS IN(";
                    queryDecisions += " AND d.STATUS IN(";
                    for (int i = 0; i < filter.StatusList.Count; i++)
                    {
                        queryStatements += _db.Param("STATUS_" + i.ToString()) + (i < filter.StatusList.Count - 1 ? "," : string.Empty);
                        queryDecisions += _db.Param("STATUS_" + i.ToString()) + (i < filter.StatusList.Count - 1 ? "," : string.Empty);
                        param.Add("STATUS_" + i.ToString(), filter.StatusList[i]);
                    }
                    queryStatements += ")";
                    queryDecisions += ")";
                }
                // This is a case-insensitive substring match against the same expression that
                // fills NamePFU. Rows where that expression is NULL never match.
                if (!string.IsNullOrEmpty(filter.PFUName))
                {
                    queryStatements += $@" AND CASE
									WHEN m.H11 = 1 OR m.H12 = 1 THEN UPPER(m.R022G3S)
									WHEN m.H13 = 1 AND o2.CODE IS NOT NULL THEN UPPER(o2.NAME)
									--WHEN m.H13 = 1 THEN o.NAME
									ELSE NULL
								END LIKE UPPER(CONCAT(CONCAT('%', {_db.Param("PFUName")}),'%'))";
                    queryDecisions += $" AND UPPER(d.NAME_PFU) LIKE UPPER(CONCAT(CONCAT('%', {_db.Param("PFUName")}),'%'))";
                    param.Add("PFUName", filter.PFUName);
                }
                // The pattern is matched against the same expression that fills SendingCompanyIn
                // for statements, and against NUM_PFU for decisions.
                if (!string.IsNullOrEmpty(filter.SendingCompanyIn))
                {
                    queryStatements += $@" AND CASE
									WHEN m.H11 = 1 OR m.H12 = 1 THEN m.R021G3S
									WHEN m.H13 = 1 THEN m.R051G1S
									ELSE NULL
								END LIKE UPPER(CONCAT(CONCAT('%', {_db.Param("SendingCompanyIn")}),'%'))";
                    queryDecisions += $" AND d.NUM_PFU LIKE UPPER(CONCAT(CONCAT('%', {_db.Param("SendingCompanyIn")}),'%'))";
                    param.Add("SendingCompanyIn", filter.SendingCompanyIn);
                }
                // The type filter is applied to statements only. Each entry goes through
                // Convert.ToInt32, which throws on text that is not a whole number.
                if (filter.TypeList.Count > 0)
                {
                    queryStatements += @" AND CASE
									WHEN m.H11 = 1 THEN 10
									WHEN m.H12 = 1 THEN 20
									WHEN m.H13 = 1 THEN 30
									ELSE NULL
								END IN(";
                    for (int i = 0; i < filter.TypeList.Count; i++)
                    {
                        queryStatements += _db.Param("TYPE_" + i.ToString()) + (i < filter.TypeList.Count - 1 ? "," : string.Empty);
                        param.Add("TYPE_" + i.ToString(), Convert.ToInt32(filter.TypeList[i]));
                    }
                    queryStatements += ")";
                }
                if (!string.IsNullOrEmpty(filter.Editor))
                {
                    queryStatements += $" AND UPPER(m.EDITOR) LIKE UPPER(CONCAT(CONCAT('%'," + _db.Param("Editor") + "),'%'))";
                    queryDecisions += $" AND UPPER(d.EDITOR) LIKE UPPER(CONCAT(CONCAT('%'," + _db.Param("Editor") + "),'%'))";
                    param.Add("Editor", filter.Editor);
                }
                // Decisions always have a NULL Type, so they could never match a type filter. They
                // are therefore left out whenever TypeList still has entries.
                if (filter.TypeList.Count == 0)
                {
                    queryStatements += queryDecisions;
                }
                // Dapper maps the columns to StatementsViewModel by name. The query has no ORDER
                // BY, so row order is not fixed.
                var statements = await connect.QueryAsync<StatementsViewModel>(queryStatements, param);
                return statements.AsList();
            }
        }
        /// <summary>
        /// Returns statements with status 0 through 3 for the organisation and year. Here a row
        /// counts as not deleted only when DELETED is NULL or 0, which is stricter than the check
        /// in GetDocsAsync.
        /// </summary>
        public async Task<List<AttachmentXmlImportStatements>> GetStatementsForAttachmentImport(int year, int month, long orgMainCode)
        {
            using (var connect = await _db.ConnectAsync())
            {
                List<int> statuses = new() { 0, 1, 2, 3 };  //Новый, На договоре, Передан, Принят контроллером 
                // The anonymous object supplies year, orgMainCode and statuses. The month
                // parameter is added later, and only when it is needed.
                var param = new DynamicParameters(new { year, orgMainCode, statuses });
                string query = $@"SELECT
									m.ID,
									m.TIME_STAMP AS Timestamp,
									f.CHARCODE,
									f.NAME,
									CASE
										WHEN m.H11 = 1 OR m.H12 = 1 THEN m.R021G3S
										WHEN m.H13 = 1 THEN m.R051G1S
										ELSE NULL
									END AS PfuNum,
									CASE
										WHEN m.H11 = 1 OR m.H12 = 1 THEN m.R022G3S
										WHEN m.H13 = 1 THEN o.NAME
										ELSE NULL
									END AS PfuName
								FROM J13087_MAIN m
								LEFT JOIN HBFORM f ON m.FORM_ID = f.CODE
								LEFT JOIN ORG o ON m.R051G1S = o.DEPT
								WHERE m.ORG_MAIN_CODE = {_db.Param("orgMainCode")} AND m.PERIOD_YEAR = {_db.Param("year")} AND m.STATUS {_db.InParam("statuses")} AND (m.DELETED IS NULL OR m.DELETED = 0)";
                // A month of 0 or less adds no month condition, so the whole year is returned.
                if (month > 0)
                {
                    query += $" AND m.PERIOD_MONTH = {_db.Param("month")}";
                    param.Add("month", month);
                }
                var data = await connect.QueryAsync<AttachmentXmlImportStatements>(query, param);
                return data.AsList();
            }
        }
    }
}
