/*
 * Form input for creating a correction report. ReportId is nullable, so an omitted value binds as
 * null and is caught by RequiredLocalized instead of becoming 0.
 */
using CrsWeb.Models.Doc;
using ComponentsCommon.Validation.Attributes;

namespace CrsWeb.Models.Docs
{
    /// <summary>
    /// Модель для створення кореч звіту
    /// </summary>
    public class CorrDocModel
    {
        public CrsDocTypeIndic Type { get; set; }

        public string AccountsReportIds { get; set; }

        [RequiredLocalized]
        public long? ReportId { get; set; }
    }
}
