/*
 * Data shapes for a mail protocol: an organisation name with a list of receipts. Each receipt
 * holds title and body texts, error texts, EDRPOU, file name, signature, document type and
 * optional ids.
 */
using System.Text.Json.Serialization;

namespace CrsWeb.Models.Mail
{
    public class ProtocolViewModel
    {
        public string? OrgName { get; set; }
        public List<ReceiptViewModel>? Receipts { get; set; }
    }

    public class ReceiptViewModel
    {
        public string? Title { get; set; }

        public string? Text1 { get; set; }

        public string? Text2 { get; set; }
        public string? Errors { get; set; }

        public string? Edrpou { get; set; }

        public string? FileName { get; set; }

        public string? Sign { get; set; }

        /// <summary>
        /// All four ids are nullable and independent, so a receipt may point to any, several or
        /// none of the report, statement, attachment and decision.
        /// </summary>
        public long? ReportId { get; set; }

        public long? StatementId { get; set; }
        public long? AttachmentId { get; set; }

        public long? DecisionId { get; set; }

        public string? ErrorText { get; set; }

        public string? DocType { get; set; }
    }
}
