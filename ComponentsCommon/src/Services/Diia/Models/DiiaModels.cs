using ComponentsCommon.Validation.Attributes;
using CryptoServices;
using CSPLibNET;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.ComponentModel;

namespace ComponentsCommon.Services.Diia.Models
{
    /// <summary>
    /// Request id paired with a signature string, both optional.
    /// </summary>
    public class DiiaAuth
    {
        public string? RequestId { get; set; }
        public string? Signature { get; set; }
    }

    public class DiiaBranchScopes
    {
        public List<string> Sharing { get; set; }
        public List<string> Identification { get; set; }
        public List<string> DocumentIdentification { get; set; }
        public List<string> DiiaId { get; set; }
    }

    /// <summary>
    /// A branch as exchanged with the service. Id maps to the JSON key "_id". The validation
    /// attributes bound the length of user-entered fields. Only Name and Email are required.
    /// </summary>
    public class DiiaBranch
    {
        [JsonProperty("_id")]
        public string Id { get; set; }

        [DisplayName("Назва відділення")]
        [RequiredLocalized]
        [StringLengthLocalized(32, MinimumLength = 1)]
        public string Name { get; set; }

        [DisplayName("Електронна адреса(пошта)")]
        [RequiredLocalized]
        [StringLengthLocalized(100, MinimumLength = 6)]
        public string Email { get; set; }

        [DisplayName("Область")]
        [StringLengthLocalized(100, MinimumLength = 4)]
        public string Region { get; set; }

        [DisplayName("Район")]
        [StringLengthLocalized(100, MinimumLength = 4)]

        public string District { get; set; }

        [DisplayName("Місто")]
        [StringLengthLocalized(100, MinimumLength = 2)]

        public string Location { get; set; }

        [DisplayName("Вулиця")]
        [StringLengthLocalized(100, MinimumLength = 4)]
        public string Street { get; set; }

        [DisplayName("Номер будинку")]
        [StringLengthLocalized(20, MinimumLength = 1)]
        public string House { get; set; }

        [DisplayName("Повна назва запитувача")]
        [StringLengthLocalized(100, MinimumLength = 1)]
        public string CustomFullName { get; set; }

        [DisplayName("Повна адреса відділення у вашому власному форматі")]
        [StringLengthLocalized(200, MinimumLength = 1)]
        public string CustomFullAddress { get; set; }

        public List<string> DeliveryTypes { get; set; }

        public string OfferRequestType { get; set; }

        public DiiaBranchScopes Scopes { get; set; }
    }

    public class DiiaBranches
    {
        public int Total { get; set; }
        public List<DiiaBranch> Branches { get; set; }
    }

    /// <summary>
    /// Extends the secret key with the public encryption and signing certificates, plus parsed
    /// details of the signing certificate.
    /// </summary>
    public class DiiaCryptKey : CryptoSecretKey
    {
        public byte[] PublicCryptCert { get; set; }

        public byte[] PublicSignCert { get; set; }

        public UACertificateInfo PublicSignCertInfo { get; set; }
    }

    /// <summary>
    /// Property names must match the DiiaDoc columns, because Dapper binds inserts and reads select
    /// results by these names.
    /// </summary>
    public class DiiaDocument
    {
        public string Type { get; set; }

        public string FileName { get; set; }

        public byte[] FileData { get; set; }

        public string Metadata { get; set; }
    }

    /// <summary>
    /// Ініціалізація запиту для пошуку даних
    /// </summary>
    public class DiiaDocRequest
    {
        /// <summary>
        /// Database key of the request row. DiiaDoc.DocRequestId refers to it, not to RequestId.
        /// </summary>
        public long Id { get; set; }

        [StringLengthLocalized(255, MinimumLength = 10)]
        public string RequestId { get; set; }

        public DateTime CreateDate { get; set; }

        public long? UserId { get; set; }

        public string? SessionId { get; set; }
    }

    /// <summary>
    /// Запит документа
    /// </summary>
    public class DiiaDocumentRequest
    {
        /// <summary>
        /// Ідентифікатор відділення
        /// Ідентифікатор відділення зі списку відділень
        /// </summary>
        /// <example>d15f880c-674e-451b-b57c-5c4c71ce7506</example>
        public string BranchId { get; set; }

        /// <summary>
        /// Відповідь отримана з Diia від штрихкоду
        /// </summary>
        /// <example>SRVER4522100212020160</example>
        public string? Barcode { get; set; }

        /// <summary>
        /// Відповідь отримана з Diia від qr-коду
        /// </summary>
        /// <example>006yz2mw4ywxvnerolymr293449cc295c37f3e60656314b2a8c018bdc82a0341f7be7d1a5acddb4e37c518b8d3a13e6a2a9df6357b856</example>
        public string? Qrcode { get; set; }

        /// <summary>
        /// Must be 10 to 255 characters when validated, the same limit used on the other RequestId
        /// fields.
        /// </summary>
        [StringLengthLocalized(255, MinimumLength = 10)]
        public string RequestId { get; set; }

        /// <summary>
        /// Включати до складу запиту ІПН особи (true/false)
        /// false, якщо запит повинен проводитись без Diia.ID (curl для OpenAPI в Swagger. Для початку роботи, задати useDiiaId=true)
        /// </summary>
        /// <example>true</example>
        public bool? UseDiiaId { get; set; }
    }

    /// <summary>
    /// Single document of each type. The JSON keys are hyphenated type names, so renaming a
    /// property does not change the wire format.
    /// </summary>
    public class DiiaMetadataData
    {
        [JsonProperty("internal-passport")]
        public InternalPassportMetadata InternalPassport { get; set; }
        [JsonProperty("foreign-passport")]
        public ForeignPassportMetadata ForeignPassport { get; set; }
        [JsonProperty("taxpayer-card")]
        public TaxPayerCardMetadata TaxPayerCard { get; set; }
        [JsonProperty("residence-permit-permanent")]
        public ResidencePermitPermanentMetadata ResidencePermitPermanent { get; set; }
        [JsonProperty("residence-permit-temporary")]
        public ResidencePermitTemporaryMetadata ResidencePermitTemporary { get; set; }
    }

    /// <summary>
    /// Дані документа з метаданими відповідно до схеми метаданих
    /// </summary>
    public class DiiaMetadata
    {
        public string Barcode { get; set; }
        public List<string> DocumentTypes { get; set; }
        public DiiaMetadataData Data { get; set; }
    }

    public class DiiaMultiSharingMetadata
    {
        public string OfferRequestId { get; set; }
    }

    public class DiiaOfferScopes
    {
        public List<string> Sharing { get; set; }
        public List<string> DiiaId { get; set; }
    }

    public class DiiaOffer
    {
        [JsonProperty("_id")]
        public string Id { get; set; }
        public string Name { get; set; }
        public string ReturnLink { get; set; }
        public DiiaOfferScopes Scopes { get; set; }
    }

    public class DiiaOffers
    {
        public int Total { get; set; }
        public List<DiiaOffer> Offers { get; set; }
    }

    /// <summary>
    /// Same keys as DiiaMetadataData, but each type holds a list, so several documents of one type
    /// can be returned.
    /// </summary>
    public class DiiaOfferMetadataData
    {
        [JsonProperty("internal-passport")]
        public List<InternalPassportMetadata> InternalPassport { get; set; }
        [JsonProperty("foreign-passport")]
        public List<ForeignPassportMetadata>? ForeignPassport { get; set; }
        [JsonProperty("taxpayer-card")]
        public List<TaxPayerCardMetadata>? TaxPayerCard { get; set; }
        [JsonProperty("residence-permit-permanent")]
        public List<ResidencePermitPermanentMetadata>? ResidencePermitPermanent { get; set; }
        [JsonProperty("residence-permit-temporary")]
        public List<ResidencePermitTemporaryMetadata>? ResidencePermitTemporary { get; set; }

        /// <summary>
        /// Takes the name from the first document of the first non-empty type, in this order:
        /// internal passport, taxpayer card, foreign passport, temporary permit, permanent permit.
        /// Residence permits yield only the last and first name. Returns null when every list is
        /// null or empty. A null name part appears as an empty gap between spaces.
        /// </summary>
        public string GetFullName()
        {
            if (InternalPassport?.Count > 0)
            {
                var doc = InternalPassport.First();
                return $"{doc.LastNameUA} {doc.FirstNameUA} {doc.MiddleNameUA}";
            } else if (TaxPayerCard?.Count > 0)
            {
                var doc = TaxPayerCard.First();
                return $"{doc.LastNameUA} {doc.FirstNameUA} {doc.MiddleNameUA}";
            } else if (ForeignPassport?.Count > 0)
            {
                var doc = ForeignPassport.First();
                return $"{doc.LastNameUA} {doc.FirstNameUA} {doc.MiddleNameUA}";
            } else if (ResidencePermitTemporary?.Count > 0)
            {
                var doc = ResidencePermitTemporary.First();
                return doc.LastNameUA + " " + doc.FirstNameUA;
            }
            else if (ResidencePermitPermanent?.Count > 0)
            {
                var doc = ResidencePermitPermanent.First();
                return doc.LastNameUA + " " + doc.FirstNameUA;
            }
            return null;
        }
    }

    public class DiiaOfferMetadata
    {
        public string RequestId { get; set; }
        public List<string> DocumentTypes { get; set; }
        public DiiaOfferMetadataData Data { get; set; }
    }

    public class DiiaOfferRequestBase
    {
        /// <summary>
        /// Алгоритм підпису для всіх документів. Якщо не вказати для одного, то буде проставлено значення з TYPE+DIGEST по замовчуванню
        /// </summary>
        /// <example>NONE</example>
        public DiiaSignAlgo? SignAlgo { get; set; }

        /// <summary>
        /// Єдиний тип підпису для всіх документів. Якщо не вказати для одного, то буде проставлено SIGN_TYPE = Шаровий підпис + меркле по замовчуванню.
        /// Передбачає підпис згенерований одночасно декількома підписантами (особою, за якою ведеться пошук документів, і підписантом від імені відділення).
        /// </summary>
        /// <example>24</example>
        public int? SignType { get; set; }

        /// <summary>
        /// Не записувати час підпису.
        /// Якщо потрібно, щоб заявка була однаковою для всіх відділень
        /// </summary>
        /// <example>true</example>
        public bool? NoSigningTime { get; set; }

        /// <summary>
        /// Не записувати дати в ContentTimestamp.
        /// Якщо потрібно, щоб заявка була однаковою для всіх відділень
        /// </summary>
        /// <example>true</example>
        public bool? NoContentTimestamp { get; set; }

        public DiiaOfferRequestData Data { get; set; }
    }

    public class DiiaOfferRequest : DiiaOfferRequestBase
    {
        public string OfferId { get; set; }
        [StringLengthLocalized(255, MinimumLength = 10)]
        public string RequestId { get; set; }

        /// <summary>
        /// Включати до складу запиту ІПН особи (true/false)
        /// false, якщо запит повинен проводитись без Diia.ID (curl для OpenAPI в Swagger. Для початку роботи, задати useDiiaId=true)
        /// </summary>
        /// <example>true</example>
        public bool? UseDiiaId { get; set; }
        public string ReturnLink { get; set; }

        /// <summary>
        /// Parameterless constructor kept for deserialization.
        /// </summary>
        public DiiaOfferRequest()
        {
        }

        /// <summary>
        /// Copies only the signing options from the base. OfferId, RequestId, UseDiiaId and
        /// ReturnLink stay unset. Data is copied only when at least one hashed file exists, so an
        /// empty or missing file list leaves Data null.
        /// </summary>
        public DiiaOfferRequest(DiiaOfferRequestBase sign)
        {
            SignAlgo = sign.SignAlgo;
            SignType = sign.SignType;
            NoSigningTime = sign.NoSigningTime;
            NoContentTimestamp = sign.NoContentTimestamp;
            // Any missing level in the chain yields null, which is why the check compares with
            // true.
            bool? checkData = sign.Data?.HashedFilesSigning?.HashedFiles?.Any();
            if (checkData == true)
            {
                // The same Data instance is shared with the source, so the file names filled in
                // below also change the source's files.
                Data = sign.Data;
                foreach (var hashedFile in Data.HashedFilesSigning.HashedFiles)
                {
                    // При редагуванні документів необходимо вказати filename, це перешкодить переходу до другого етапу 
                    // перевірки штриходу отриманого в процесі редагування, оскільки ключем є назва файлу.
                    if (string.IsNullOrEmpty(hashedFile.FileName))
                    {
                        // Each unnamed file gets this fixed name. Several unnamed files therefore
                        // end up with the same name.
                        hashedFile.FileName = "Документ";
                    }
                }
            }
        }
    }

    public class DiiaHashedFile
    {
        public string FileName { get; set; }
        public string FileHash { get; set; }
    }

    public class DiiaHashedFilesSigning
    {
        public List<DiiaHashedFile> HashedFiles { get; set; }
    }

    public class DiiaOfferRequestData
    {
        public DiiaHashedFilesSigning HashedFilesSigning { get; set; }
    }

    /// <summary>
    /// Відповідь
    /// </summary>
    public class DiiaResponse
    {
        /// <summary>
        /// Parameterless constructor kept for deserialization. Success defaults to false.
        /// </summary>
        public DiiaResponse()
        {
        }

        public DiiaResponse(bool success)
        {
            Success = success;
        }

        /// <summary>
        /// True, якщо запис зроблено успішно
        /// </summary>
        /// <example>true</example>
        public bool Success { get; set; }

        /// <summary>
        /// Ідентифікатор запиту в системі.
        /// Рекомендовано використовувати його для перегляду запиту в розділі "Прийняті заяви"
        /// </summary>
        /// <example>8/crnr9Sp+SRW1HdW4rXbD==</example>
        [StringLengthLocalized(255, MinimumLength = 10)]
        public string RequestId { get; set; }
    }

    public class DiiaIdResponse
    {
        [JsonProperty("_id")]
        public string Id { get; set; }
    }

    /// <summary>
    /// Відповідь
    /// </summary>
    public class DiiaDeeplinkResponse
    {
        /// <summary>
        /// Посилання для відкриття в Дія для підписання документу
        /// Включено пароль доступу
        /// Дія.Підпис
        /// </summary>
        public string Deeplink { get; set; }

        /// <summary>
        /// Посилання для перенаправлення користувача
        /// </summary>
        public string Proxylink { get; set; }

        /// <summary>
        /// Ідентифікатор запиту в системі.
        /// Рекомендовано використовувати його для перегляду запиту в розділі "Прийняті заяви"
        /// </summary>
        /// <example>8/crnr9Sp+SRW1HdW4rXbD==</example>
        [StringLengthLocalized(255, MinimumLength = 10)]
        public string RequestId { get; set; }

        /// <summary>
        /// Через 20 сек. після запиту статусу - обмін завершеться невдало навіть, якщо документ записано.
        /// </summary>
        /// <example>10</example>
        public int DeeplinkTimeout { get; set; }
        /// <summary>
        /// Перерва між спробами отримати дані
        /// </summary>
        /// <example>7000</example>
        public int MaxSleepTimeout { get; set; }
        /// <summary>
        /// Час через який розпочнуться спроби отримати дані
        /// </summary>
        /// <example>2000</example>
        public int MinSleepTimeout { get; set; }
    }

    public class DiiaFileUploadResponse
    {
        /// <summary>
        /// Defaults describe a failed upload with no error text.
        /// </summary>
        public DiiaFileUploadResponse(bool success = false, string? error = null)
        {
            Success = success;
            Error = error;
        }

        /// <summary>
        /// True, якщо запис зроблено успішно
        /// </summary>
        /// <example>true</example>
        public bool Success { get; set; }
        public string? Error { get; set; }
    }

    public class DiiaPasswordResponse
    {
        public string Password { get; set; }
    }

    public class DiiaResponseError
    {
        public string Type { get; set; }
        public string Message { get; set; }
        public string Field { get; set; }
        public string Expected { get; set; }
        public string Actual { get; set; }
    }

    /// <summary>
    /// Метадані документа з інформацією про внутрішні операції Дія
    /// </summary>
    public class DiiaResponseData
    {
        public List<DiiaResponseError> Errors { get; set; }
        public string Code { get; set; }
        public string AcquirerId { get; set; }
    }

    /// <summary>
    /// Відповідь
    /// </summary>
    public class DiiaResponseBase
    {
        /// <summary>
        /// Назва помилки statusCode
        /// </summary>
        /// <example>BadRequest</example>
        public string Name { get; set; }
        /// <summary>
        /// Опис помилки statusCode
        /// </summary>
        /// <example>DIIA_VALIDATION_ERROR</example>
        public string Message { get; set; }
        /// <summary>
        /// Код помилки statusCode
        /// </summary>
        /// <example>400</example>
        public int Code { get; set; }
        /// <summary>
        /// Статус документа
        /// </summary>
        /// <example>DOCUMENT_NOT_FOUND</example>
        public string Type { get; set; }
        /// <summary>
        /// Метадані документа з інформацією про внутрішні операції Дія
        /// </summary>
        public DiiaResponseData Data { get; set; }

        /// <summary>
        /// Код помилки
        /// </summary>
        /// <example>dia.technicalError</example>
        public string ErrorCode { get; set; }
        /// <summary>
        /// Опис помилки
        /// </summary>
        /// <example>Технічна помилка на стороні Дія провайдера</example>
        public string Description { get; set; }
    }

    public class DiiaSessionToken
    {
        public string Token { get; set; }

        /// <summary>
        /// ValidTo is excluded from JSON, so it is always default after deserialization and must be
        /// set in code.
        /// </summary>
        [JsonIgnore]
        public DateTime ValidTo { get; set; }
    }

    public class DiiaSignedItem
    {
        public string Name { get; set; }
        public string Signature { get; set; }
    }

    public class DiiaSignedItems
    {
        public List<DiiaSignedItem> SignedItems { get; set; }
    }

    public class ForeignPassportMetadata
    {
        public string FileName { get; set; }
        public string TaxpayerNumber { get; set; }
        public string ResidenceUA { get; set; }
        public string DocNumber { get; set; }
        public string GenderUA { get; set; }
        public string NationalityUA { get; set; }
        public string LastNameUA { get; set; }
        public string FirstNameUA { get; set; }
        public string MiddleNameUA { get; set; }
        public string Birthday { get; set; }
        public string BirthPlaceUA { get; set; }
        public string IssueDate { get; set; }
        public string ExpirationDate { get; set; }
        public string RecordNumber { get; set; }
        public string DepartmentUA { get; set; }
        public string CountryCode { get; set; }
        public string GenderEN { get; set; }
        public string LastNameEN { get; set; }
        public string FirstNameEN { get; set; }
        public string DepartmentEN { get; set; }
        public PassportRegistrationMetadata? Registration { get; set; }
    }

    public class InternalPassportMetadata
    {
        public string FileName { get; set; }
        public string TaxpayerNumber { get; set; }
        public string ResidenceUA { get; set; }
        public string DocNumber { get; set; }
        public string GenderUA { get; set; }
        public string NationalityUA { get; set; }
        public string LastNameUA { get; set; }
        public string FirstNameUA { get; set; }
        public string MiddleNameUA { get; set; }
        public string Birthday { get; set; }
        public string BirthPlaceUA { get; set; }
        public string IssueDate { get; set; }
        public string ExpirationDate { get; set; }
        public string RecordNumber { get; set; }
        public string Department { get; set; }
        public string GenderEN { get; set; }
        public string LastNameEN { get; set; }
        public string FirstNameEN { get; set; }
        public PassportRegistrationMetadata Registration { get; set; }
    }

    public class PassportRegistrationMetadata
    {
        /// <summary>
        /// Registration fields use snake_case JSON keys, so the wire names are independent of the
        /// C# property names.
        /// </summary>
        [JsonProperty("cbc_country")]
        public string Country { get; set; }
        [JsonProperty("country_id")]
        public string CountryId { get; set; }
        [JsonProperty("postbox")]
        public string Postbox { get; set; }
        [JsonProperty("address_koatuu")]
        public string AddressKoatuu { get; set; }
        [JsonProperty("address_katotth")]
        public string AddressKatotth { get; set; }
        [JsonProperty("region")]
        public string Region { get; set; }
        [JsonProperty("region_district")]
        public string RegionDistrict { get; set; }
        [JsonProperty("city_district")]
        public string CityDistrict { get; set; }
        [JsonProperty("settlement_name")]
        public string SettlementName { get; set; }
        [JsonProperty("settlement_type")]
        public string SettlementType { get; set; }
        [JsonProperty("street_name")]
        public string StreetName { get; set; }
        [JsonProperty("street_type")]
        public string StreetType { get; set; }
        [JsonProperty("building_number")]
        public string BuildingNumber { get; set; }
        [JsonProperty("building_part")]
        public string BuildingPart { get; set; }
        [JsonProperty("apartment")]
        public string Apartment { get; set; }
        [JsonProperty("registration_date")]
        public string RegistrationDate { get; set; }
        [JsonProperty("cancelregistration_date")]
        public string CancelRegistrationDate { get; set; }
        [JsonProperty("address_grom_katottg")]
        public string AddressGromKatottg { get; set; }
        [JsonProperty("settlement_district_katottg")]
        public string SettlementDistrictKatottg { get; set; }
    }
}
