using static CryptoServices.CryptoCspErrors;
using CSPLibNET;

namespace CryptoServices
{
	public static class CryptoCspErrors
	{
		public static class CryptoLibErrors
		{
			/// <summary>
			/// Ошибка проверки ДКЕ ключа ГОСТ 28147
			/// </summary>
			public const int GOST28147_ERR_DKE_BAD = 101;

			/// <summary>
			/// Ошибка загрузки IV ГОСТ 34311 - bad params IV
			/// </summary>
			public const int GOST34311_ERR_IV_BAD = 102;
			/// <summary>
			/// Ошибка, связанная с невозможностью добавить шифрование режима MAC.
			/// </summary>
			public const int GOST28147_ERR_MODE = 103;

			/// <summary>
			/// Не задан модуль p<br />
			/// Генерация ключевой пары для ДСТУ 4145<br />
			/// Формирование подписи для ДСТУ 4145<br />
			/// Формирование совместного секрета для ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_P_NOT = 1001;

			/// <summary>
			/// Некорректный модуль р<br />
			/// Симметричный шифратор для ДСТУ 4145 - bad params DKE<br />
			/// Проверка подписи для ДСТУ 4145<br />
			/// Генерация ключевой пары для ДСТУ 4145<br />
			/// Формирование подписи для ДСТУ 4145<br />
			/// Формирование совместного секрета для ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_P_BAD = 1002;

			/// <summary>
			/// Не задан порядок n<br />
			/// Генерация ключевой пары для ДСТУ 4145<br />
			/// Формирование подписи для ДСТУ 4145<br />
			/// Формирование совместного секрета для ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_N_NOT = 1003;

			/// <summary>
			/// Размер n не соответствует m/4 &lt; k &lt; m/2<br />
			/// Генерация ключевой пары для ДСТУ 4145<br />
			/// Формирование подписи для ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_N_SIZE = 1004;

			/// <summary>
			/// Неопределенная алгебраическая структура для ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_EC = 1005;

			public const int DSTU4145_ERR_MOV = 1006;

			/// <summary>
			/// Неверний парамметр m для GF(2^m) в ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_M_BAD = 1007;

			/// <summary>
			/// Некорректная длина объекта ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_LEN = 1008;

			/// <summary>
			/// Свойство a не удовлетворяет условию a = 0 в ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_A_BAD = 1009;

			/// <summary>
			/// Свойство b не удовлетворяет b % p > 0 в ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_B_BAD = 1010;

			/// <summary>
			/// Количество циклов генерации превысило допустимые пределы для ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_LOOP = 1011;

			/// <summary>
			/// Несоответствие длины хэш-кода для ДСТУ 4145
			/// </summary>
			public const int DSTU4145_ERR_HASH = 1012;

			/// <summary>
			/// Неверный идентификатор набора эллиптических параметров
			/// </summary>
			public const int DSTU4145_ERR_PARAM_ID = 1013;

			public const int ECDH_ERR_UKM_BAD = 1014;
			/// <summary>
			/// Неверний тип хранилища для открытия ключа<br />
			/// Неверный тип ключевого контейнера для работы с ключами
			/// </summary>
			public const int BAD_KEYSTORAGE = 1015;

			/// <summary>
			/// Неверний пароль<br />
			/// Задан неверний пароль
			/// </summary>
			public const int BAD_PASSWORD = 1016;

			public const int CYPHER_ERROR_MODE = 1020;

			public const int ECDH_ERR_NO_PARAMS = 1021;

			/// <summary>
			/// Внутренняя ошибка
			/// </summary>
			public const int ERROR_INTERNAL = 2000;

			/// <summary>
			/// Ошибка присутствия подписи при проверке подписи<br />
			/// Отсутствует подпись у данного сообщения (передан не тот обьект)
			/// </summary>
			public const int NO_SIGNATURE = 2001;

			/// <summary>
			/// Ошибка просмотра конверта данных<br />
			/// Отсутствует информация об указанном обьекте BER encoding
			/// </summary>
			public const int NO_INFO = 2002;

			public const int WRONG_PARAMETERS = 2003;

			/// <summary>
			/// Несоответствие рассчитанного и переданного кодов МАС
			/// </summary>
			public const int WRONG_MAC = 2004;

			/// <summary>
			/// Неверный индекс поля получателя для расшифровывания (OPP CMS)
			/// </summary>
			public const int WRONG_INDEX = 2005;

			/// <summary>
			/// Поврежден файл<br />
			/// Неверный формат данных в переданном файле
			/// </summary>
			public const int ERROR_FORMAT = 2006;

			/// <summary>
			/// Неверный формат полей данных СМС
			/// </summary>
			public const int ERROR_SIGNEDDATA_FORMAT = 2007;

			public const int WRONG_ENCRYPTION_SCHEME = 2008;

			/// <summary>
			/// Отсутствует сертификат подписи
			/// </summary>
			public const int NO_SIGNER_CERTIFICATE = 2010;

			/// <summary>
			/// Отсутствует информация об отправителе (при расшифровывании)
			/// </summary>
			public const int NO_ORIGINATOR = 2011;

			/// <summary>
			/// Ошибка получения СМС - некогоректный сертификат получателя
			/// </summary>
			public const int NO_RECIPIENT = 2012;

			/// <summary>
			/// Отсутствует содержимое СМС
			/// </summary>
			public const int NO_CONTENT = 2013;

			public const int WRONG_CONTENT = 2021;

			public const int WRONG_SIGNER_PARAMETERS = 2022;

			public const int WRONG_ENCRYPTION_PARAMETERS = 2023;

			/// <summary>
			/// В CMS обьекте обнаружен неподдерживаемый алгоритм(ASN1 PARSE)
			/// </summary>
			public const int WRONG_DIGEST = 2024;

			/// <summary>
			/// В CMS обьекте обнаружена неподдерживаемая криптобиблиотекой ПАК "Криптомодуль" версии 2 функция
			/// </summary>
			public const int UNKNOWN_DIGEST = 2025;

			/// <summary>
			/// В CMS обьекте обнаружен неподдерживаемый алгоритм(ASN1 PARSE)
			/// </summary>
			public const int WRONG_PUBLIC_KEY_ALGORITHM = 2026;

			/// <summary>
			/// В CMS обьекте обнаружена неподдерживаемая криптобиблиотекой ПАК "Криптомодуль" версии 2 функция(OPEN PARAM)
			/// </summary>
			public const int UNKNOWN_PUBLIC_KEY_ALGORITHM = 2027;

			/// <summary>
			/// В CMS обьекте обнаружен неподдерживаемый алгоритм(ASN1 PARSE)
			/// </summary>
			public const int WRONG_ENCRYPTION_ALGORITHM = 2028;

			/// <summary>
			/// В CMS обьекте обнаружена неподдерживаемая криптобиблиотекой ПАК "Криптомодуль" версии 2 функция(OPEN PARAM)
			/// </summary>
			public const int UNKNOWN_ENCRYPTION_ALGORITHM = 2029;

			/// <summary>
			/// Отсутствует личный ключ
			/// </summary>
			public const int WRONG_PRIVATE_KEY_ALGORITHM = 2030;

			/// <summary>
			/// Ошибка НЕ контрольный пример: не совпадают рассчитанный и ожидаемый контрольный код
			/// </summary>
			public const int ERROR_EVAL_HASH = 2041;

			public const int ERROR_EVAL_SIGNATURE = 2042;

			public const int ERROR_VERIFY_SIGNATURE = 2043;

			public const int ERROR_DECRYPT = 2044;

			public const int ERROR_ENCRYPT = 2045;

			public const int ERROR_EVAL_SHAREDSECRET = 2046;

			public const int ERROR_KEY_GENERATE = 2047;

			public const int ERROR_CONTEXT = 2048;
		}

		/// <summary>
		/// Maps crypto-library error numbers to result codes. Only ERROR_FORMAT and BAD_PASSWORD
		/// get their own codes; every listed code and every unknown code becomes USC_INTERNAL_ERR.
		/// The explicit cases only record which codes are known.
		/// </summary>
		public static CPReturnCodes TranslateError(int cspError)
		{
			switch (cspError)
			{
				case CryptoLibErrors.GOST28147_ERR_DKE_BAD:
				case CryptoLibErrors.GOST34311_ERR_IV_BAD:
				case CryptoLibErrors.GOST28147_ERR_MODE:

				case CryptoLibErrors.DSTU4145_ERR_P_NOT:
				case CryptoLibErrors.DSTU4145_ERR_P_BAD:
				case CryptoLibErrors.DSTU4145_ERR_N_NOT:
				case CryptoLibErrors.DSTU4145_ERR_N_SIZE:
				case CryptoLibErrors.DSTU4145_ERR_EC:
				case CryptoLibErrors.DSTU4145_ERR_MOV:
				case CryptoLibErrors.DSTU4145_ERR_M_BAD:
				case CryptoLibErrors.DSTU4145_ERR_LEN:
				case CryptoLibErrors.DSTU4145_ERR_A_BAD:
				case CryptoLibErrors.DSTU4145_ERR_B_BAD:
				case CryptoLibErrors.DSTU4145_ERR_LOOP:
				case CryptoLibErrors.DSTU4145_ERR_HASH:
				case CryptoLibErrors.DSTU4145_ERR_PARAM_ID:
				case CryptoLibErrors.ECDH_ERR_UKM_BAD:
				case CryptoLibErrors.BAD_KEYSTORAGE:
				case CryptoLibErrors.CYPHER_ERROR_MODE:
				case CryptoLibErrors.ECDH_ERR_NO_PARAMS:

				case CryptoLibErrors.ERROR_INTERNAL:
				case CryptoLibErrors.NO_SIGNATURE:
				case CryptoLibErrors.NO_INFO:
				case CryptoLibErrors.WRONG_PARAMETERS:
				case CryptoLibErrors.WRONG_MAC:
				case CryptoLibErrors.WRONG_INDEX:

				case CryptoLibErrors.ERROR_SIGNEDDATA_FORMAT:
				case CryptoLibErrors.WRONG_ENCRYPTION_SCHEME:

				case CryptoLibErrors.NO_SIGNER_CERTIFICATE:
				case CryptoLibErrors.NO_ORIGINATOR:
				case CryptoLibErrors.NO_RECIPIENT:
				case CryptoLibErrors.NO_CONTENT:

				case CryptoLibErrors.WRONG_CONTENT:
				case CryptoLibErrors.WRONG_SIGNER_PARAMETERS:
				case CryptoLibErrors.WRONG_ENCRYPTION_PARAMETERS:
				case CryptoLibErrors.WRONG_DIGEST:
				case CryptoLibErrors.UNKNOWN_DIGEST:
				case CryptoLibErrors.WRONG_PUBLIC_KEY_ALGORITHM:
				case CryptoLibErrors.UNKNOWN_PUBLIC_KEY_ALGORITHM:
				case CryptoLibErrors.WRONG_ENCRYPTION_ALGORITHM:
				case CryptoLibErrors.UNKNOWN_ENCRYPTION_ALGORITHM:
				case CryptoLibErrors.WRONG_PRIVATE_KEY_ALGORITHM:
				case CryptoLibErrors.ERROR_EVAL_HASH:
				case CryptoLibErrors.ERROR_EVAL_SIGNATURE:
				case CryptoLibErrors.ERROR_VERIFY_SIGNATURE:
				case CryptoLibErrors.ERROR_DECRYPT:
				case CryptoLibErrors.ERROR_ENCRYPT:
				case CryptoLibErrors.ERROR_EVAL_SHAREDSECRET:
				case CryptoLibErrors.ERROR_KEY_GENERATE:
				case CryptoLibErrors.ERROR_CONTEXT:
					return CPReturnCodes.USC_INTERNAL_ERR;

				case CryptoLibErrors.ERROR_FORMAT:
					return CPReturnCodes.USC_BUFFER_CORRUPT;

				case CryptoLibErrors.BAD_PASSWORD:
					return CPReturnCodes.USC_BAD_PASSWORD;

				default:
					return CPReturnCodes.USC_INTERNAL_ERR;
			}
		}

		/// <summary>
		/// Returns a Ukrainian message for a result code. cspCode is read only for USC_ERROR_TOKEN.
		/// Codes not listed, including USC_OK, give an empty string rather than null.
		/// </summary>
		public static string GetReturnCodeDesc(CPReturnCodes code, CPTokenReturnCodes cspCode = 0)
		{
			switch (code)
			{
				case CPReturnCodes.USC_BUFFER_EMPTY:
					return "Буфер порожній";
				case CPReturnCodes.USC_DLL_NOT_LOADED:
					return "DLL не ініціалізовано";
				case CPReturnCodes.USC_BAD_CERT:
					return "Помилка отримання інформаціі з сертифікату";
				case CPReturnCodes.USC_CERT_NOT_ALLOWED:
					return "Даний сертифікат не може використовуватися для виконання операції";
				case CPReturnCodes.USC_PWD_CANCELLED:
					return "Відміна введення пароля";
				case CPReturnCodes.USC_SK_NOT_MATCH:
					return "Не збігається пара сертифікат - секретний ключ";
				case CPReturnCodes.USC_SK_CORRUPT:
					return "Некоректний формат секретного ключа";
				case CPReturnCodes.USC_BAD_PASSWORD:
					return "Вказано невірний пароль";
				case CPReturnCodes.USC_BAD_BUFFER:
					return "Некоректний формат буфера, відсутня ідент. сигнатура";
				case CPReturnCodes.USC_BUFFER_CORRUPT:
					return "Некоректний формат буфера";
				case CPReturnCodes.USC_BAD_SIGN:
					return "Невірний підпис";
				case CPReturnCodes.USC_INTERNAL_ERR:
					return "Внутрішня помилка перевірки підпису";
				case CPReturnCodes.USC_BAD_CRC:
					return "Помилка перевірки цілістності: буфер пошкоджено";
				case CPReturnCodes.USC_SGN_BLK_DIF:
					return "Блоки підписів зашифрованого та незашифрованого документа не збігаються";
				case CPReturnCodes.USC_CHK_ROOT_CERT:
					return "Помилка перевірки сертифіката кореневим сертифікатом АЦСК";

				// This message ends with a full stop and the matching token PIN message below ends
				// with "!". Keep both in mind when comparing text.
				case CPReturnCodes.USC_TOK_BAD_PASSWORD:
					return "Неправильний пароль. Кількість спроб вводу пароля обмежено виробником. У разі перевищення ліміту спроб захищений носій буде заблоковано. Будьте уважними.";

				case CPReturnCodes.USC_TS_ALG_HASH:
					return "Алгоритм хешування не підтримується";
				case CPReturnCodes.USC_TS_ENC_REQ:
					return "Помилка кодування запиту";
				case CPReturnCodes.USC_TS_ENC_SHELL:
					return "Помилка кодування оболонки";
				case CPReturnCodes.USC_TS_NO_HASH:
					return "Немає хеш-коду";
				case CPReturnCodes.USC_TS_SOCK:
					return "Помилка сокета";
				case CPReturnCodes.USC_TS_ANSWER:
					return "Помилка відповіді сервера";
				case CPReturnCodes.USC_TS_DIFHASH:
					return "Позначка часу не відповідає документу";

				case CPReturnCodes.USC_USER_REJECT:
					return "Користувач відмовився від операції";
				case CPReturnCodes.USC_USER_BUSY:
					return "Користувач знаходиться в процесі обробки відповіді сервера";
				case CPReturnCodes.USC_NO_FILE_CERT:
					return "Відсутній файл сертифікату";
				case CPReturnCodes.USC_NO_FILE_SK:
					return "Відсутній файл секретного ключа";
				case CPReturnCodes.USC_CA_UNDEFINED:
					return "Неможливо визначити тип АЦСК";
				case CPReturnCodes.USC_INVALIDXML:
					return "Некоректний XML запиту";
				case CPReturnCodes.USC_INVALIDPRM:
					return "Некоректні параметри запиту";
				case CPReturnCodes.USC_NOSIGNBEFCRYPT:
					return "Відсутній підпис перед зашифрованим блоком";
				case CPReturnCodes.USC_NO_FILE_REQ:
					return "Відсутній файл заявки";

				case CPReturnCodes.INTERNET_ABSENT:
					return "Відсутній доступ до Інтернет";

				case CPReturnCodes.USC_ERROR_TOKEN:
					// Clears bit 0x10000 before matching, so a token code with that bit set maps
					// to the same message. For example, 0x100A0 is read as 0xA0.
					switch ((CPTokenReturnCodes)((int)cspCode & ~0x10000))
					{
						case CPTokenReturnCodes.CKR_DEVICE_MEMORY:
							return "На захищеному носії закінчилась пам'ять";

						case CPTokenReturnCodes.CKR_PIN_INCORRECT:
						case CPTokenReturnCodes.CKR_PIN_INVALID:
						case CPTokenReturnCodes.CKR_PIN_LEN_RANGE:
							return "Неправильний пароль. Кількість спроб вводу пароля обмежено виробником. У разі перевищення ліміту спроб захищений носій буде заблоковано. Будьте уважними!";

						case CPTokenReturnCodes.CKR_PIN_EXPIRED:
						case CPTokenReturnCodes.CKR_PIN_LOCKED:
							return "Неправильний пароль. Ваш захищений носій заблоковано";

						case CPTokenReturnCodes.CKR_TOKEN_NOT_PRESENT:
							return "Захищений носій відсутній";

						// An unknown token code gives an empty message, not a generic one.
						default:
							return "";
					}
			}

			return "";
		}

		/// <summary>
		/// Sets Code and a message derived from it, and returns the same instance so calls can be
		/// chained.
		/// </summary>
		public static T FillCryptoResult<T>(this T cr, CPReturnCodes code, CPTokenReturnCodes cspCode = 0) where T : CryptoResult
		{
			cr.Code = code;
			cr.Message = GetReturnCodeDesc(cr.Code, cspCode);

			return cr;
		}

		public static T FillCryptoResult<T>(this T cr, CPReturnCodes code, string message) where T : CryptoResult
		{
			cr.Code = code;
			cr.Message = message;

			return cr;
		}

		/// <summary>
		/// The raw library code is translated for Code, but it is also passed on as a token code.
		/// The token messages only apply if the translated Code is USC_ERROR_TOKEN, and
		/// TranslateError never returns that, so the message comes from the translated code alone.
		/// </summary>
		public static T FillCryptoResult<T>(this T cr, CryptoLibException e) where T : CryptoResult
		{
			cr.Code = TranslateError(e.getErrorCode());
			cr.Message = GetReturnCodeDesc(cr.Code, (CPTokenReturnCodes)e.getErrorCode());
			return cr;
		}

		/// <summary>
		/// Copies another result. A null message is replaced by the standard text for its code, but
		/// an empty message is kept as it stands.
		/// </summary>
		public static T FillCryptoResult<T>(this T cr, CryptoResult result) where T : CryptoResult
		{
			cr.Code = result.Code;
			cr.Message = result.Message ?? GetReturnCodeDesc(cr.Code);

			return cr;
		}
	}
}
