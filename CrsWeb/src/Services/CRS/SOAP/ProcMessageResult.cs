/*
 * Plain result record for a processed message: numeric receipt and decision ids, decision text
 * fields, free text and a MailHeader.
 */
namespace CrsWeb.Services.CRS.SOAP
{
    public class ProcMessageResult
    {
        public long ReceiptId { get; set; }
        public long DecisionId { get; set; }
        public string DecisionTitle { get; set; }
        public string DecisionNumPfu { get; set; }
        public string DecisionReason { get; set; }
        public string Text { get; set; }
        public MailHeader MailHeader { get; set; }
    }
}
