using CryptoServices;
using System;

namespace ComponentsCommon.Models
{
    /// <summary>
    /// Payload подписанной информации для входа по ключу
    /// </summary>
    public class KeyLoginSignedData
    {
        /// <summary>
        /// SecurityToken
        /// </summary>
        public string Token { get; set; }

        /// <summary>
        /// Дата и время подписания
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// ЕДРПОУ организации (для юр. лиц)
        /// </summary>
        public string Edrpou { get; set; }

        /// <summary>
        /// ИНН физ. лица
        /// </summary>
        public string Drfo { get; set; }
    }

    /// <summary>
    /// Ответ для входа по ключу
    /// </summary>
    public class KeyLoginResult : CryptoGetCertInfoResult
    {
        /// <summary>
        /// Сертификат подписанта, переданный клиентом
        /// </summary>
        public byte[] Cert { get; set; }

        /// <summary>
        /// Конструктор по умолчанию
        /// </summary>
        public KeyLoginResult() { }

        /// <summary>
        /// Конструктор по коду и сообщению
        /// </summary>
        /// <param name="code">Код ошибки</param>
        /// <param name="message">Текст ошибки</param>
        public KeyLoginResult(CPReturnCodes code, string message)
        {
            // Code and Message are set on the inherited CryptoGetCertInfoResult. Cert stays null
            // in this error form, so readers of a failed result must not expect a certificate.
            Code = code;
            Message = message;
        }
    }
}
