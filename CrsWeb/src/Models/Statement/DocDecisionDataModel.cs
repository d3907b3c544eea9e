/*
 * Holds one decision record and turns it into Dapper parameters for a database command, each named
 * in upper case after its column.
 */
using ComponentsCommon.Extensions;
using CrsWeb.Models.Docs;
using Dapper;
using System;

namespace CrsWeb.Models.Statement
{
    public class DocDecisionDataModel
    {
        //DOC_STMT_DECISIONS_DATA
        public long? DocStmtId { get; set; }
        public long DecisionId { get; set; }
        public DateTime? CreateDate { get; set; }
        public string? NamePfu { get; set; }
        public string? NumPfu { get; set; }
        public int PeriodMonth { get; set; }
        public int PeriodYear { get; set; }
        public int FormId { get; set; }
        public string? FileName { get; set; }
        public long OrgMainCode { get; set; }
        public string? Editor { get; set; }
        public string? HtmlDocument { get; set; }
        public bool Deleted { get; set; }

        /// <summary>
        /// PeriodMonth must be 1 to 12, since new DateTime throws ArgumentOutOfRangeException
        /// otherwise, as for the default 0; the month name follows the current culture.
        /// </summary>
        public string PeriodMonthName => new DateTime(1, PeriodMonth, 1).ToString("MMMM");

        public int Status { get; set; }
        /// <summary>
        /// Casts Status to ReportStatus without a range check and reads that value's description
        /// through GetDescription.
        /// </summary>
        public string? StatusName => ((ReportStatus)Status).GetDescription();

        /// <summary>
        /// Passes eleven values; DecisionId, HtmlDocument and Deleted are not added.
        /// </summary>
        public DynamicParameters GetParams()
        {
            var p = new DynamicParameters();
            p.Add("DOC_STMT_ID", DocStmtId);
            p.Add("CREATE_DATE", CreateDate);
            p.Add("NAME_PFU", NamePfu);
            p.Add("NUM_PFU", NumPfu);
            p.Add("PERIOD_MONTH", PeriodMonth);
            p.Add("PERIOD_YEAR", PeriodYear);
            p.Add("FORM_ID", FormId);
            p.Add("FILE_NAME", FileName);
            p.Add("ORG_MAIN_CODE", OrgMainCode);
            p.Add("EDITOR", Editor);
            p.Add("STATUS", Status);
            return p;
        }
    }
}
