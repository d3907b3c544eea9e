/*
 * Options for the SMS services that AddSms registers. The inherited members describe the primary
 * provider. This type adds an optional second provider, a flag that puts that provider first, a
 * message key, and a timeout in milliseconds that defaults to 10,000.
 */
namespace ComponentsCommon.Services.Sms
{
    public class SmsConfiguration : SmsProviderConfiguration
    {
        /// <summary>
        /// Резервные данные поставщика связи
        /// </summary>
        public SmsProviderConfiguration? Backup { get; set; }
        /// <summary>
        /// Основным (первым) сделать резервный сервис связи
        /// </summary>
        public bool BackupAsMaster { get; set; }
        /// <summary>
        /// Ключ для шифрования кода сообщения, придет в автонотификациях для последующего контроля.
        /// </summary>
        public string? EncryptionKey { get; set; }
        /// <summary>
        /// Таймаут провайдера (миллисекунд)
        /// </summary>
        public int Timeout { get; set; } = 10_000;
    }
}
