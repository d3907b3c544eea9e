namespace CryptoServices.SmartId
{
    /// <summary>
    /// All interval values are in milliseconds and timeouts in seconds; each HTTP call creates its
    /// client and applies the timeout per call.
    /// </summary>
    public class CryptoSmartIdConfig
    {
        /// <summary>
        /// SmartId вивід у лог трафіка для дебагу
        /// </summary>
        public bool SmartIdTrace { get; set; } = false;

        /// <summary>
        /// SmartId додавати контекст у підписи .
        /// </summary>
        public bool SmartIdContextSign { get; set; } = false;

        /// <summary>
        ///  SmartId url сервісу
        /// </summary>
        public string SmartIdUrl { get; set; } = "https://sid.example/smartid";

        /// <summary>
        ///  SmartId url сервісу що повертає список сертифікатів CloudKey по ЗКПО
        /// </summary>
        public string SmartIdCmpUrl { get; set; } = "https://certs.example/files/get_cloudkey_cert.php";

        /// <summary>
        /// SmartId timeout з'єднання з  SmartIdCmpUrlв сек.
        /// </summary>
        public int SmartIdCmpTimeout { get; set; } = 20;

        /// <summary>
        /// SmartId timeout транзакції в сек.
        /// </summary>
        public int SmartIdTimeout { get; set; } = 10;

        /// <summary>
        /// SmartId мілісекундний інтервал вичитки результату 
        /// </summary>
        public int SmartIdSleep { get; set; } = 100;

        /// <summary>
        /// SmartId мілісекундний інтервал вичитки результату  встановлення сертифіката підпису і перевірки ocsp
        /// </summary>
        public int SmartIdSetIssuerSleep { get; set; } = 200;

        /// <summary>
        /// SmartId максимальна кількість повторних запитів результату 
        /// </summary>
        public int SmartIdMaxRetry { get; set; } = 10;

        /// <summary>
        /// SmartId шифрувати обмін з сервісом
        /// </summary>
        public bool SmartIdEncrypt { get; set; } = true;
    }
}
