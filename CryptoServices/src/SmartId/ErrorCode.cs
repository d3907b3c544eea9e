namespace CryptoServices.SmartId
{
	/// <summary>
	/// Values are implicit, from Ok = 0 to InvalidPasswordAttemptsExceeded = 11, so reordering
	/// members changes their numbers.
	/// </summary>
	public enum ErrorCode
	{
		/// <summary>
		/// Запрос корректен, ошибки сервиса отсутствуют
		/// </summary>
        Ok,

		/// <summary>
		/// Действие выполняется, ошибки сервиса отсутствуют
		/// </summary>
        RequestProcessing,

		/// <summary>
		/// Выполнение действия возможно только после подтверждения действия пользователем с помощью Смарт-ID,
		/// ошибки сервиса отсутствуют
		/// </summary>
        WaitingForUserConfirmation,

		/// <summary>
		/// Выполнение действия невозможно по каким-то причинам и должно быть повторено,
		/// ошибки сервиса отсутствуют
		/// </summary>
        CryptographyError,

		/// <summary>
		/// Запрос не найден (возможно истёк срок действия)
		/// </summary>
        RequestNotFound,

		/// <summary>
		/// Переданы некорректные данные
		/// </summary>
        DataValidationError,

        InvalidQueryParameter,

		/// <summary>
		/// Закрытый ключ не принадлежит пользователю
		/// </summary>
        AccessNotGranted,

		/// <summary>
		/// Указанный сертификат не найден
		/// </summary>
        CertificateNotFound,

		/// <summary>
		/// Закрытый ключ не найден
		/// </summary>
        PrivateKeyNotFound,

		/// <summary>
		/// Неверный пароль ключа
		/// </summary>
        InvalidPrivateKeyPassword,

        InvalidPasswordAttemptsExceeded
	}
}
