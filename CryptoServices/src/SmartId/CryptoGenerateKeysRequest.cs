namespace CryptoServices.SmartId
{
    using System.ComponentModel.DataAnnotations;

    /// <summary>
    /// Запит на створення ключів у хмарному сховищі <see cref="ICryptoSmartId.GenerateKeys(CryptoGenerateKeysRequest)"/>
    /// </summary>
    public class CryptoGenerateKeysRequest
    {
        /// <summary>
        /// Ідентифікаційні дані заявника 
        /// </summary>
        public UaRequestInfo Request1 { get; set; }

        /// <summary>
        /// Ідентифікаційні дані заявника при створені ключів ДСТУ
        /// </summary>
        public UaRequestInfo Request2 { get; set; }

        /// <summary>
        /// Параметри створення ключів <see cref="ParamsId"/>.
        /// </summary>
        [Required]
        public TenSigningScheme ParamsId { get; set; } = TenSigningScheme.enDSTU4145_PB9;

        /// <summary>
        /// Параметри створення ключів на випадок створення ключів ДСТУ <see cref="ParamsId1"/>.
        /// </summary>
        public TenSigningScheme? ParamsId1 { get; set; }

        /// <summary>
        /// Параметри створення ключів ДСТУ <see cref="ParamsId2"/>.
        /// </summary>
        public TenSigningScheme? ParamsId2 { get; set; }

        /// <summary>
        /// Пароль захищення секретного ключа.
        /// </summary>
        public string Password { get; set; }
    }
}
