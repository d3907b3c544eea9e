namespace CryptoServices
{
    /// <summary>
    /// Codes are not contiguous: 17 to 20, 28 to 49, 59 and 61 to 105 are unassigned. Codes 21 to
    /// 27 cover timestamp service failures.
    /// </summary>
    public enum CPReturnCodes
    {
        USC_OK = 0,
        OK = USC_OK,
        NONE = USC_OK,
        USCRV_E_OK = USC_OK,
        USC_BUFFER_EMPTY = 1,
        USC_DLL_NOT_LOADED = 2,
        USC_BAD_CERT = 3,
        USC_CERT_NOT_ALLOWED = 4,
        USC_PWD_CANCELLED = 5,
        USC_SK_NOT_MATCH = 6,
        USC_SK_CORRUPT = 7,
        USC_BAD_PASSWORD = 8,
        USC_BAD_BUFFER = 9,
        USC_BUFFER_CORRUPT = 10,
        USC_BAD_SIGN = 11,
        BAD_SIGNATURE = USC_BAD_SIGN,
        USC_INTERNAL_ERR = 12,
        USC_BAD_CRC = 13,
        USC_SGN_BLK_DIF = 14,
        USC_CHK_ROOT_CERT = 15,
        PRIVKEY_CERT_CHAIN_VALIDATION_FAILED = USC_CHK_ROOT_CERT,
        USC_TOK_BAD_PASSWORD = 16,
        USC_TS_ALG_HASH = 21,     // заблокированный длоступ к ТСП-серверу при отсутствии алгоритма хеширования вне зависимости от алгоритма запроса
        USC_TS_ENC_REQ = 22,     // неверное кодирование запроса ТСП-службы
        USC_TS_ENC_SHELL = 23,     // неверный формат ответа ТСП-службы
        USC_TS_NO_HASH = 24,     // отсутствие хэш-свертки для заблокированного ТСП-сервера
        USC_TS_SOCK = 25,     // сетевая ошибка при отправке или получении отметки времени от ТСП-службы
        USC_TS_ANSWER = 26,     // невыполнение статус ТСП-службы при выдаче ответа с ошибкой
        USC_TS_DIFHASH = 27,     // неправильный ответ службы TSP-сервера (хэши запроса и ответа не совпали)
        USC_USER_REJECT = 50,
        USC_USER_BUSY = 51,
        USC_NO_FILE_CERT = 52,
        USC_NO_FILE_SK = 53,
        NO_KEY = USC_NO_FILE_SK,
        USC_CA_UNDEFINED = 54,
        USC_INVALIDXML = 55,
        USC_INVALIDPRM = 56,
        INVALID_ARGUMENT = USC_INVALIDPRM,
        INVALID_PARAMETERS = USC_INVALIDPRM,
        USC_NOSIGNBEFCRYPT = 57,
        USC_NO_FILE_REQ = 58,
        INTERNET_ABSENT = 60,
        USC_ERROR_TOKEN = 106,
        /// <summary>
        /// Equals CPTokenMask.Mask (0x10000), which is above every other code here and every
        /// CPTokenReturnCodes value.
        /// </summary>
        CSP_RES_ERROR_PKCS11 = 65536
    }
}
