/*
 * Extension methods that turn a service ErrorCode into a crypto library return code and into a
 * Ukrainian message. Result constructors such as the ones in CryptoGenerateKeysResult use them to
 * fill Code and, when no message is given, Message.
 */
namespace CryptoServices.SmartId
{
    using CSPLibNET;

    /// <summary>
    /// Допоміжні функції для коду помилки
    /// </summary>
    public static class ErrorHelper
    {
        /// <summary>
        /// Кодування стандартних кодів помилки <see cref="CPReturnCodes"/>
        /// </summary>
        public static CPReturnCodes CPReturnCode(this ErrorCode code)
        {
            // Only five codes have a direct library equivalent. Every other code, including
            // RequestProcessing and CryptographyError, maps to USC_INTERNAL_ERR.
            switch (code)
            {
                case ErrorCode.Ok:
                    return CPReturnCodes.USC_OK;
                case ErrorCode.CertificateNotFound:
                    return CPReturnCodes.USC_NO_FILE_CERT;
                case ErrorCode.PrivateKeyNotFound:
                    return CPReturnCodes.USC_NO_FILE_SK;
                case ErrorCode.InvalidPrivateKeyPassword:
                    return CPReturnCodes.USC_BAD_PASSWORD;
                // Going over the allowed number of bad password attempts maps to the token
                // bad-password code, while a single wrong password maps to USC_BAD_PASSWORD.
                case ErrorCode.InvalidPasswordAttemptsExceeded:
                    return CPReturnCodes.USC_TOK_BAD_PASSWORD;
                default:
                    return CPReturnCodes.USC_INTERNAL_ERR;
            }
        }

        /// <summary>
        /// Повідомлення на українській мові
        /// </summary>
        public static string ErrorMessage(this ErrorCode code)
        {
            // Codes missing from this switch return null. CryptoGenerateKeysResult's fallback
            // message is then null as well, unless the caller passed a message.
            switch (code)
            {
                case ErrorCode.Ok:
                    return "Ok";
                case ErrorCode.RequestProcessing:
                    return "Триває опрацювання запиту";
                case ErrorCode.WaitingForUserConfirmation:
                    return "Очікується підтвердження користувача";
                case ErrorCode.CryptographyError:
                    return "Помилка криптографічних функцій";
                case ErrorCode.RequestNotFound:
                    return "Запит не зареєстрований";
                case ErrorCode.DataValidationError:
                    return "Помилка валідації даних";
                case ErrorCode.InvalidQueryParameter:
                    return "Некоректний параметр запиту";
                case ErrorCode.AccessNotGranted:
                    return "Відсутній доступ";
                case ErrorCode.CertificateNotFound:
                    return "Сертифікат не зареєстрований";
                case ErrorCode.PrivateKeyNotFound:
                    return "Приватний ключ не зареєстрований";
                case ErrorCode.InvalidPrivateKeyPassword:
                    return "Некоректний пароль приватного ключа";
                case ErrorCode.InvalidPasswordAttemptsExceeded:
                    return "Перевищено дозволену кількість некоректних спроб введення пароля";
                default:
                    return null;
            }
        }
    }
}
