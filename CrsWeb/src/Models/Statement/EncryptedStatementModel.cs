namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// Модель показників зашифрованного TLK статистичної заяви
    /// </summary>
    public class EncryptedStatementModel
    {
        /// <summary>
        /// The statement this encrypted payload belongs to.
        /// </summary>
        public long StatementId { get; set; }
        /// <summary>
        /// The gate the payload is prepared for.
        /// </summary>
        public int GateId { get; set; }
        /// <summary>
        /// The attachment whose content was encrypted.
        /// </summary>
        public long AttachmentId { get; set; }
        /// <summary>
        /// The encrypted bytes. No length or format is enforced by this model.
        /// </summary>
        public byte[] Data { get; set; }
    }
}
