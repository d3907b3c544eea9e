using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace CryptoServices.Models
{
    /// <summary>
    /// Settings for one certification authority, read from JSON under the camel-case names given in
    /// the attributes.
    /// </summary>
    public class CaInfo
    {
        /// <summary>
        /// Ключове слово для визначення сертифікатів КНЕДП для сортування.
        /// </summary>
        [JsonPropertyName("issuerCNs")]
        public List<string> IssuerCNs { get; set; }

        /// <summary>
        /// Інтернет-адреса репозитарію КНЕДП.
        /// </summary>
        [JsonPropertyName("address")]
        public string? Address { get; set; }

        /// <summary>
        /// Інтернет-адреса сервісу OCSP.
        /// </summary>
        [JsonPropertyName("ocspAccessPointAddress")]
        public string OcspAccessPointAddress { get; set; }

        /// <summary>
        /// Порт на якому працює сервіс OCSP.
        /// </summary>
        [JsonPropertyName("ocspAccessPointPort")]
        public string? OcspAccessPointPort { get; set; }

        /// <summary>
        /// Інтернет-адреса сервісу CMP. (при повідомленні про компрометацію)
        /// </summary>
        [JsonPropertyName("cmpAddress")]
        public string? CmpAddress { get; set; }

        /// <summary>
        /// Інтернет-адреса сервісу TSP. (для формування та опрацювання для штемпелів часу)
        /// </summary>
        [JsonPropertyName("tspAddress")]
        public string? TspAddress { get; set; }

        /// <summary>
        /// Порт на якому працює сервіс TSP.
        /// </summary>
        [JsonPropertyName("tspAddressPort")]
        public string? TspAddressPort { get; set; }

        /// <summary>
        /// Додаткова інформація для вибору сертифіката КНЕДП.
        /// true - сертифіката КНЕДП повинен знаходится в списку у файлі самопідписаного сертифіката.
        /// false - сертифіката КНЕДП в списку у файлі самопідписаного сертифіката не вказується.
        /// </summary>
        [JsonPropertyName("directAccess")]
        public bool? DirectAccess { get; set; }

        /// <summary>
        /// Сервіс перевірки статусу сертифіката зберігається у додаткових полях
        /// SubjectDirectoryAttributes сертифіката.
        /// </summary>
        [JsonPropertyName("qscdSNInCert")]
        public bool? QscdSNInCert { get; set; }

        /// <summary>
        /// Сертифікати зберігаються у файлі з ключем користувача.
        /// </summary>
        [JsonPropertyName("certsInKey")]
        public bool? CertsInKey { get; set; }

        /// <summary>
        /// Ідентифікатор сумісності реалізації порталу КНЕДП за
        /// стандартом CMP
        /// </summary>
        [JsonPropertyName("cmpCompatibility")]
        public int? CmpCompatibility { get; set; }

        /// <summary>
        /// Код ЄДРПОУ КНЕДП.
        /// </summary>
        [JsonPropertyName("codeEDRPOU")]
        public string CodeEDRPOU { get; set; }
    }
}
