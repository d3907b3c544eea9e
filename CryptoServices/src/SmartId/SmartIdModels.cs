using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

#pragma warning disable CS8618 // Поле, не допускающее значения NULL, должно содержать значение, отличное от NULL, когда выполнение конструктора завершается. Рекомендуется объявить поле как допускающее значения NULL.
namespace CryptoServices.SmartId
{
    /// <summary>
    /// Параметры сессионного ключа
    /// </summary>
    public class SessionKey
    {
        /// <summary>
        /// All three parts are raw bytes. ValidBefore marks when this session key should no longer
        /// be used.
        /// </summary>
        public byte[] Cert { get; set; }
        public byte[] Key { get; set; }
        public byte[] Password { get; set; }
        public DateTime ValidBefore { get; set; }
    }

    public class SmartIdCertData
    {
        public string FileId { get; set; }
        public string FileHash { get; set; }
        public byte[] Cert { get; set; }
    }

    public class SmartIdCert
    {
        public string OwnerName { get; set; }
        /// <summary>
        /// Дата начала действия сертификата
        /// </summary>
        public DateTime IssuedDate { get; set; }
        /// <summary>
        /// Дата конца действия сертификата
        /// </summary>
        public DateTime ExpirationDate { get; set; }

        public List<SmartIdCertData> Certs { get; set; }

        public SmartIdCert()
        {
            Certs = new List<SmartIdCertData>();
        }

        /// <summary>
        /// Compares only the owner name and the validity dates. The Certs lists are ignored, so two
        /// entries with different certificate files count as equal. This throws if other is null.
        /// </summary>
        public bool IsEquals(SmartIdCert other)
        {
            // Uses ordinal string comparison. Two null owner names compare as equal.
            if (string.Equals(OwnerName, other.OwnerName)
                && IssuedDate == other.IssuedDate
                && ExpirationDate == other.ExpirationDate)
            { return true; }
            else return false;
        }
    }

    /// <summary>
    /// Параметры запроса на новый ключ и сертификат
    /// </summary>
    public class UaRequestInfo
    {
        /// <summary>
        /// Информация о владельце ключа
        /// </summary>
        public UaSubjectInfo Subject { get; set; }
        /// <summary>
        /// Уникальный код (идентификатор), использующийся для однозначного 
        /// распознавания личности на финансовом рынке. <br />
        /// представляет собой 8- или 10-разрядный код, который формируется на основании кодов ЕГРПОУ и (или) РНОКПП. <br />
        /// 9-й или 10-й разряд (по желанию пользователя) - контрольный с двумя десятичными цифрами.
        /// </summary>
        /// <remarks>required, длина в допустимых диапазонах</remarks>
        public string KeyIdentifier { get; set; }
        /// <summary>
        /// Криптографічний алгоритм відкритого ключа
        /// </summary>
        /// <remarks>за замовчанням ДСТУ 4145, обмежено ДСТУ 4145 та RSA</remarks>
        public TenPublicKeyAlgorithm PkAlg { get; set; }
        /// <summary>
        /// Free text kept next to PkAlg. Nothing here checks that the two agree.
        /// </summary>
        public string PkAlgOid { get; set; }
        /// <summary>
        /// Ідентифікатор відкритого ключа
        /// </summary>
        /// <remarks>поза замовчанням</remarks>
        public string? SubjectKeyIdentifier { get; set; }
        /// <summary>
        /// Кваліфікований сертифікат
        /// </summary>
        public bool IsQualified { get; set; }
        /// <summary>
        /// Сертифікат має обмеження за сумою
        /// </summary>
        /// <remarks>дозволено для сертифікатів використання з приватним ключем з пам-ті, заборонено для кваліфікованих</remarks>
        public bool HasLimitValue { get; set; }
        /// <summary>
        /// Сума у коп.
        /// </summary>
        public int Amount { get; set; }
        /// <summary>
        /// Порядок
        /// </summary>
        public int Exponent { get; set; }
        /// <summary>
        /// Призначення (ознаки) ключа
        /// </summary>
        public TenKeyUsage KeyUsage { get; set; }
        /// <summary>
        /// Розширення ознак призначення ключа
        /// </summary>
        public TenExtKeyUsage ExtKeyUsage { get; set; }
        /// <summary>
        /// Значення логічної ознаки «Обмеження суттєвості» (Critical)
        /// </summary>
        /// <remarks>завжди true для кваліфікованих сертифікатів</remarks>
        public bool BasicConstraints { get; set; }
        /// <summary>
        /// За бажанням, ключ може бути розміщено на носії
        /// </summary>
        public bool IsKeyInDevice { get; set; }
        /// <summary>
        /// Визначення розширеного ключа за ідентифікатором
        /// http://oid-info.com/ 
        /// http://www.alvestrand.no/objectid/ 
        /// </summary>
        /// <remarks>цей параметр використовується для зазначення додаткових OID розширеного ключа (exExtKeyUsageExt = []) та операції з визначеними OID мають бути відсутні серед операцій з параметрами та результатами операцій</remarks>
        public string[]? ExtKeyUsageExt { get; set; }
        /// <summary>
        /// Цифровий код валюті заявлених обмежень за сумою
        /// </summary>
        /// <remarks>зараз однина допустимiсть для UAH</remarks>
        public string CurrencyCode { get; set; } = "UAH";
    }

    /// <summary>
    /// Параметры субъекта
    /// </summary>
    public class UaSubjectInfo
    {
        /// <summary>
        /// CN - общее имя юридического лица
        /// </summary>
        /// <remarks>длина в допустимых диапазонах</remarks>
        public string? Edrpou { get; set; }
        /// <summary>
        /// CN - общее имя физического лица
        /// </summary>
        /// <remarks>длина в допустимых диапазонах</remarks>
        public string? Drfo { get; set; }
        /// <summary>
        /// This is the only non-nullable subject field, so it is the one name that is always
        /// expected to be filled.
        /// </summary>
        public string Name { get; set; }
        public string? Email { get; set; }
        public string? Title { get; set; }
        /// <summary>
        /// L - населенный пункт
        /// </summary>
        public string? PostalCode { get; set; }
        /// <summary>
        /// S - область
        /// </summary>
        public string? Obl { get; set; }
        /// <summary>
        /// OU - район
        /// </summary>
        public string? Rayon { get; set; }
        /// <summary>
        /// O - адрес
        /// </summary>
        public string? Address { get; set; }
        /// <summary>
        /// двоеточие и предоставляемый код области ([1 255]) - фактический телефон компании
        /// </summary>
        public string? Tel { get; set; }
        /// <summary>
        /// T - наименование типа корпоративного или уникального идентификатора
        /// </summary>
        /// <remarks>exactly as „ЄДРПОУ<F2-6><FC> or „ДРФО<F2-6><FC>or value from Title</remarks>
        public string? Qualifier { get; set; }
        /// <summary>
        /// SN - фамилия
        /// </summary>
        public string? Surname { get; set; }
        /// <summary>
        /// GN - имя и отчество  через точку
        /// </summary>
        public string? GivenName { get; set; }
        /// <summary>
        /// SERIALNUMBER - РНОКПП
        /// </summary>
        public string? SerialNumber { get; set; }
        /// <summary>
        /// CN - наименование сервера
        /// </summary>
        public string? OrganizationName { get; set; }
        /// <summary>
        /// OU - наименование сервера
        /// </summary>
        public string? OrganizationalUnitName { get; set; }
        /// <summary>
        /// SN - код ЕДДРУ
        /// </summary>
        public string? Eddru { get; set; }
    }
}
