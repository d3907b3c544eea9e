using System.Collections.Generic;
using CrsWeb.Models.Doc;

namespace CrsWeb.Models.Statement
{
    /// <summary>
    /// Модель помилки ТЛК
    /// </summary>
    public class StatementProtocolError
    {
        /// <summary>
        /// Вид помилки
        /// </summary>
        public ProtocolErrorType Type { get; set; }
        /// <summary>
        /// ID вкладення
        /// </summary>
        public long? AttachmentId { get; set; }
        /// <summary>
        /// Текст помилки
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// Список імен посадових осіб
        /// </summary>
        public List<string> Names { get; set; }
        /// <summary>
        /// Код помилки
        /// </summary>
        public string ErrorCode { get; set; }
    }
}
