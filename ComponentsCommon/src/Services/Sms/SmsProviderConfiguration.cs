/*
 * Connection settings for one SMS provider: which provider it is, its login and password, and the
 * registered sender name. SmsConfiguration extends this type for the primary provider and reuses
 * it for the backup provider.
 */
namespace ComponentsCommon.Services.Sms
{
    public class SmsProviderConfiguration
    {
        /// <summary>
        /// Поставщик связи
        /// </summary>
        public SmsProvider Provider { get; set; }
        /// <summary>
        /// Логин
        /// </summary>
        public string? Login { get; set; }
        /// <summary>
        /// Пароль
        /// </summary>
        public string? Password { get; set; }
        /// <summary>
        /// Альфаиммя отправителя (Должно быть зарегистрировано в выбранном сервисе в ручную)
        /// </summary>
        public string? Sender { get; set; }
    }
}
