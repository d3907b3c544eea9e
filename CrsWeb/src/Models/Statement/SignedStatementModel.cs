/*
 * Pairs an attachment ID with a raw byte payload; it holds no logic.
 */
namespace CrsWeb.Models.Statement
{
    public class SignedStatementModel
    {
        public long AttachmentId { get; set; }
        public byte[] Data { get; set; }
    }
}
