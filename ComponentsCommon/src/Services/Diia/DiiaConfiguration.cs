using ComponentsCommon.Services.Diia.Models;
using System;
using System.Collections.Generic;

namespace ComponentsCommon.Services.Diia
{
    /// <summary>
    /// Налаштування обміну з Дія (sharing / Дія.Підпис).
    /// Сертифікати та ключі задаються або base64-рядком, або шляхом до файлу.
    /// </summary>
    public class DiiaConfiguration
    {
        /// <summary>Хост API, напр. api2.diia.gov.ua</summary>
        public string Host { get; set; }
        public string AcquirerToken { get; set; }
        /// <summary>Значення заголовка Authorization: Basic (якщо вимагається)</summary>
        public string AuthAcquirerToken { get; set; }
        /// <summary>Таймаут запитів, мс</summary>
        public int Timeout { get; set; } = 30000;
        /// <summary>Записувати в журнал запити та відповіді</summary>
        public bool Trace { get; set; }

        public string Cert { get; set; }
        public string CertFile { get; set; }
        public string Key { get; set; }
        public string KeyFile { get; set; }
        public string Password { get; set; }
        public string PublicSignCert { get; set; }
        public string PublicSignCertFile { get; set; }
        public string PublicCryptCert { get; set; }
        public string PublicCryptCertFile { get; set; }

        /// <summary>Попередні ключі сервера (для розшифрування документів, надісланих до їх заміни)</summary>
        public List<DiiaServerKey> PreviousServerKeys { get; set; }

        public DiiaBranch DefaultBranch { get; set; }
        public DiiaOffer DefaultOffer { get; set; }
        public DiiaOffer DefaultAuthOffer { get; set; }
        public DiiaOffer DefaultSignOffer { get; set; }

        public int DeeplinkTimeout { get; set; } = 10;
        public int MaxSleepTimeout { get; set; } = 7000;
        public int MinSleepTimeout { get; set; } = 2000;
        /// <summary>Скільки днів зберігаються запити</summary>
        public int RetainedDayCountLimit { get; set; } = 30;

        /// <summary>
        /// Формат посилання для перенаправлення користувача; {0} — закодований deeplink.
        /// Якщо не задано, посиланням є сам deeplink.
        /// </summary>
        public string ProxylinkFormat { get; set; }

        public string BuildProxylink(string deeplink)
            => string.IsNullOrEmpty(ProxylinkFormat) || deeplink == null
                ? deeplink
                : string.Format(ProxylinkFormat, Uri.EscapeDataString(deeplink));
    }

    public class DiiaServerKey
    {
        public string Cert { get; set; }
        public string CertFile { get; set; }
        public string Key { get; set; }
        public string KeyFile { get; set; }
        public string Password { get; set; }
    }
}
