/*
 * Sends SMS through the Atompark and TurboSMS gateways and reports each attempt as a
 * SendSmsResult. The organisation path strips plus signs from the phone, validates it and picks an
 * organisation account from the store, whose login and password come back decrypted. It then calls
 * the provider-level SendSmsAsync. That method looks up the gateway's API URL row and dispatches
 * to a gateway sender, which builds the body, posts it through a factory client, reads a status
 * code from the response with a regex and maps it to a message with GetStatusMesage. System
 * messages skip the organisation lookup and use the configured main and backup accounts, with one
 * fallback attempt.
 */
using System.Text;
using System.Text.RegularExpressions;
using ComponentsCommon.Resources;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace ComponentsCommon.Services.Sms
{
    /// <summary>
    /// Code 0 means sent and -1 means failed; Message holds text to show the user.
    /// </summary>
    public class SendSmsResult
    {
        public int Code { get; set; }
        public string? Message { get; set; }

        /// <summary>
        /// A result built with this constructor keeps Code at 0, which is the value that means
        /// sent.
        /// </summary>
        public SendSmsResult() { }

        public SendSmsResult(int code, string message)
        {
            Code = code;
            Message = message;
        }
    }

    public class SmsService : ISmsService
    {
        private readonly ILogger<SmsService> _logger;
        /// <summary>
        /// Supplies both the gateway rows, which carry ApiUrl, and the organisation accounts with
        /// credentials already decrypted.
        /// </summary>
        private readonly ISmsProvidersStore _smsProviders;
        private readonly IHttpClientFactory _clientFactory;
        /// <summary>
        /// Holds the system account, the optional backup account and the HTTP timeout; the value is
        /// taken once from IOptions when the service is constructed.
        /// </summary>
        private readonly SmsConfiguration _config;

        public SmsService(ILogger<SmsService> logger, ISmsProvidersStore messageProviders,
            IHttpClientFactory clientFactory, IOptions<SmsConfiguration> config)
        {
            _logger = logger;
            _smsProviders = messageProviders;
            _clientFactory = clientFactory;
            _config = config.Value;
        }

        /// <summary>
        /// Перевіряємо правильність формату номеру	
        /// </summary>
        /// <param name="phone">Номер телефону у форматі 380ддд### </param>
        public bool ValidatePhoneNumber(string? phone)
        {
            // A null phone gives false instead of an exception from Regex.
            if (phone is null)
                return false;

            // Accepts only 380 followed by exactly nine digits, for example 380501234567. Plus
            // signs must already be removed.
            string regexPhone = @"^380\d{9}$";
            // Anchored at both ends, so "0501234567" fails for lack of the 380 prefix, and
            // "38050123456" fails because it has only eight digits after 380.
            Match m = Regex.Match(phone, regexPhone);
            return m.Success;
        }

        /// <summary>
        /// Додавання дефізів для кращого розбивання цифр в повідолленнях при передачі	
        /// </summary>
        /// <param name="code">Номер - код</param>
        public string GetFormatedCode(string? code)
        {
            // Only strings made entirely of digits are split into groups; text with letters,
            // spaces or a plus sign comes back unchanged.
            if (!string.IsNullOrEmpty(code) && Regex.IsMatch(code, @"^\d+$"))
            {
                // Groups are taken greedily from the left, two digits at a time, so "123456"
                // becomes "12-34-56" and "12345" becomes "12-34-5".
                string regexText = @"\d{1,2}";

                Regex re = new(regexText);
                Match m = re.Match(code);
                StringBuilder sb = new();
                string separator = "-";
                while (m.Success)
                {
                    // The separator is written only before the second and later groups, so the
                    // result never starts or ends with a dash.
                    if (sb.Length > 0)
                        sb.Append(separator + m.Value);
                    else
                        sb.Append(m.Value);

                    m = m.NextMatch();
                }

                return sb.Length > 0 ? sb.ToString() : code;
            }

            // A null code comes back as null; the ! only silences the nullable warning.
            return code!;
        }

        /// <summary>
        /// Отримуємо список провайдерів організації
        /// </summary>
        public async Task<IEnumerable<OrgSmsProviderViewModel>> GetOrgSmsProvidersAsync(long org)
        {
            // The accounts are returned with Login and Password decrypted by the store.
            return await _smsProviders.GetOrgProvidersDataAsync(org);
        }

        public async Task<SendSmsResult> SendSmsAsync(long org, string phone, string text, int? providerId = null)
        {
            // Only plus signs are removed, so "+380501234567" passes validation, but spaces,
            // dashes or brackets remain and make it fail.
            phone = phone.Replace("+", "");

            if (!ValidatePhoneNumber(phone))
            {
                // An invalid number returns before any database or network call.
                return new SendSmsResult(-1, Resources.Sms.incorrectTel);
            }

            // An explicit providerId picks that account and ignores the default flag; without it,
            // the organisation's default account is used.
            OrgSmsProviderViewModel? orgProvider = (await _smsProviders.GetOrgProvidersDataAsync(org)).FirstOrDefault(p => (providerId.HasValue && p.Id == providerId.Value) || (!providerId.HasValue && p.IsDefault));

            // There is no match when the organisation has no accounts, when none is marked
            // default, or when providerId belongs to no account of this organisation.
            if (orgProvider is null)
            {
                return new SendSmsResult(-1, Resources.Sms.sendError);
            }

            // A TurboSMS account may have no password; the null is passed on, and the TurboSMS
            // sender never reads it.
            return await SendSmsAsync(orgProvider.Provider, orgProvider.Sender!, phone, text, orgProvider.Login!, orgProvider.Password!);
        }

        /// <summary>
        /// Unknown provider values, a missing HBSMSPROVIDERS row and exceptions all fall through to
        /// the generic -1 result.
        /// </summary>
        public async Task<SendSmsResult> SendSmsAsync(SmsProvider provider, string sender, string phone,
            string text, string login, string password)
        {
            try
            {
                // Served from the store's cached list; null when HBSMSPROVIDERS has no row for
                // this gateway.
                SmsProviderModel? providerModel = await _smsProviders.GetProviderAsync(provider);

                if (providerModel != null)
                {
                    switch (provider)
                    {
                        case SmsProvider.Atompark:
                            // A null text becomes an empty string before it reaches the Atompark
                            // body.
                            return await SendWithAtomparkAsync(providerModel, sender, phone, login!, password!, text ?? "");
                        case SmsProvider.TurboSMS:
                            // The login is passed as the TurboSMS token, and the password is not
                            // used.
                            return await SendWithTurboSMSAsync(providerModel, sender, phone, login!, text);
                    }
                }
                else
                {
                    _logger.LogError("Помилка відправки СМС через {Provider}, відсутня конфігурація в базі даних", provider);
                }
            }
            catch (Exception ex)
            {
                // This catches HttpClient timeouts, network failures and status parsing failures
                // in both senders; each is logged and turned into the generic -1 result.
                _logger.LogError(ex, "Помилка відправки СМС через {Provider}", provider);
            }

            return new SendSmsResult(-1, Resources.Sms.sendError);
        }

        /// <summary>
        /// System messages use the configured accounts, not an organisation's accounts. The backup
        /// is tried only if the first attempt returns -1, and its result replaces the first.
        /// </summary>
        public async Task<SendSmsResult> SendSystemSmsAsync(string? phone, string? text, bool sendFormatedCode = true, bool backupAsMaster = false)
        {
            if (sendFormatedCode)
            {
                // Formatting leaves ordinary message text as it is, because only all-digit text is
                // grouped; for example "4821" becomes "48-21".
                text = GetFormatedCode(text);
            }
            SendSmsResult result;

            // Either the argument or the configuration can make the backup go first; the main
            // account then becomes the fallback.
            if ((backupAsMaster || _config.BackupAsMaster) && _config.Backup != null)
            {
                // The system path does not strip plus signs or call ValidatePhoneNumber, so the
                // phone is sent exactly as given.
                result = await SendSmsAsync(_config.Backup.Provider, _config.Backup.Sender, phone!, text!, _config.Backup.Login, _config.Backup.Password);

                // Every failure in this service carries code -1, so any failed attempt triggers
                // the fallback.
                if (result.Code == -1)
                {
                    result = await SendSmsAsync(_config.Provider, _config.Sender, phone!, text!, _config.Login, _config.Password);
                }
            }
            else
            {
                result = await SendSmsAsync(_config.Provider, _config.Sender, phone!, text!, _config.Login, _config.Password);

                // Without a backup account, the result of the main attempt is returned even when
                // it failed.
                if (result.Code == -1 && _config.Backup != null)
                {
                    result = await SendSmsAsync(_config.Backup.Provider, _config.Backup.Sender, phone!, text!, _config.Backup.Login, _config.Backup.Password);
                }
            }

            // When both attempts fail, only the second attempt's message is returned.
            return result;
        }

        private async Task<SendSmsResult> SendWithAtomparkAsync(SmsProviderModel provider, string sender, string phone,
            string login, string password, string text)
        {
            // Sender is not checked here; only phone, login and password are required.
            if (string.IsNullOrEmpty(phone) || string.IsNullOrEmpty(login) || string.IsNullOrEmpty(password))
                return new SendSmsResult(-1, Resources.Sms.invalidInputParameters);

            // The body is a single form field named XML whose value is the whole document.
            string xml = GetMessageToAtomPark(sender, phone, text, login, password);

            // ASCII encoding turns any non-ASCII character into '?', so the text must already be
            // URL-encoded by GetMessageToAtomPark.
            ASCIIEncoding encoding = new();
            byte[] data = encoding.GetBytes(xml);

            // Each call creates a client from the factory under the name "ISmsService".
            HttpClient client = _clientFactory.CreateClient("ISmsService");
            // This sets the timeout on each client created from the factory; _config.Timeout is in
            // milliseconds.
            client.Timeout = TimeSpan.FromMilliseconds(_config.Timeout);

            // ApiUrl comes from the gateway's HBSMSPROVIDERS row, not from the organisation
            // account.
            HttpRequestMessage request = new(HttpMethod.Post, provider.ApiUrl);
            request.Content = new ByteArrayContent(data);

            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");

            // A timeout or connection failure throws here, and the provider-level SendSmsAsync
            // catches it.
            HttpResponseMessage response = await client.SendAsync(request);

            // A non-success HTTP status returns before the body is read, so no gateway status code
            // is mapped.
            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("Помилка відправки СМС через {Provider}, адреса {ApiUrl} відповідь {StatusCode}",
                    provider.Provider.ToString(), provider.ApiUrl!, response.StatusCode);

                return new SendSmsResult(-1, Resources.Sms.sendError);
            }

            string ret = await response.Content.ReadAsStringAsync();

            // Takes the first <status> element. A response without one throws, and SendSmsAsync
            // turns that into the generic error.
            int statusCode = int.Parse(Regex.Matches(ret, "<status>(.*)</status>")[0].Groups[1].Value);
            // Atompark reports success as a positive status; zero and negative values are errors.
            if (statusCode > 0)
            {
                return new SendSmsResult(0, Resources.Sms.isSuccessSend);
            }

            // The status is turned into user text; for example -3 gives the insufficient credits
            // message and -2 gives the general service error.
            string msg = GetStatusMesage(provider.Provider, statusCode);

            _logger.LogError("Помилка відправки СМС через {Provider}, адреса {ApiUrl} відповідь {Status} - {Message}",
                provider.Provider.ToString(), provider.ApiUrl!, statusCode, msg);

            // On gateway errors the caller receives the mapped text instead of the generic
            // sendError resource.
            return new SendSmsResult(-1, msg);
        }

        /// <summary>
        /// Builds one SEND operation for one number, always tagged with messageID "msg11".
        /// </summary>
        private string GetMessageToAtomPark(string sender, string phone, string? message, string userName,
            string password)
        {
            // The whole body is sent as form data, so only the message text is URL-encoded; login,
            // password and sender are inserted as they are.
            message = FormatURL(message);

            // The text goes inside CDATA in its URL-encoded form, while the other values are
            // placed between the tags as they are.
            string xml = "XML=" +
                         "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + "\n" +
                         "<SMS>" + "\n" +
                         "<operations>" + "\n" +
                         "<operation>SEND</operation>" + "\n" +
                         "</operations>" + "\n" +
                         "<authentification>" + "\n" +
                         "<username>" + userName + "</username>"+"\n" +
                         "<password>" + password + "</password>" + "\n" +
                         "</authentification>" + "\n" +
                         "<message>" + "\n" +
                         "<sender>" + sender + "</sender>" + "\n" +
                         "<text><![CDATA[" + message + "]]></text>" + "\n" +
                         "</message>" + "\n" +
                         "<numbers>" + "\n" +
                         "<number messageID=\"msg11\">" + phone + "</number>" + "\n" +
                         "</numbers>" + "\n" +
                         "</SMS>" + "\n";

            return xml;
        }

        private async Task<SendSmsResult> SendWithTurboSMSAsync(SmsProviderModel provider, string sender, string phone,
            string token, string text)
        {
            // The body carries no credentials; the token travels only in the Authorization header.
            string json = GetMessageToTurboSMS(sender, phone, text);

            HttpClient client = _clientFactory.CreateClient("ISmsService");
            client.Timeout = TimeSpan.FromMilliseconds(_config.Timeout);

            HttpRequestMessage request = new(HttpMethod.Post, provider.ApiUrl);
            // The login field holds the TurboSMS token and is sent in the Basic scheme as stored,
            // without extra encoding.
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", token);
            // StringContent encodes the body as UTF-8, and the content type set next replaces its
            // default text/plain header with one that carries no charset.
            request.Content = new StringContent(json);

            request.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json");

            HttpResponseMessage response = await client.SendAsync(request);

            if (!response.IsSuccessStatusCode)
            {
                _logger.LogError("Помилка відправки СМС через {Provider}, адреса {ApiUrl} відповідь {StatusCode}",
                    provider.Provider.ToString(), provider.ApiUrl!, response.StatusCode);

                return new SendSmsResult(-1, Resources.Sms.sendError);
            }

            // A success status with a body that does not match the regex below throws, and the
            // caller turns that into the generic error.
            string ret = await response.Content.ReadAsStringAsync();

            // The regex expects response_code immediately followed by response_status and then
            // response_result, in that key order.
            int statusCode = int.Parse(Regex.Matches(ret, "\"response_code\":(.*),\"response_status\".*,\"response_result\"")[0].Groups[1].Value);
            // 800 and 801 count as success; 802 and 803, which are partial deliveries, are
            // reported as failures.
            if (statusCode == 800 || statusCode == 801)
            {
                return new SendSmsResult(0, Resources.Sms.isSuccessSend);
            }

            // For example 301 gives the invalid token text, and 802 gives a partial delivery text
            // while the result is still -1.
            string msg = GetStatusMesage(provider.Provider, statusCode);

            _logger.LogError("Помилка відправки СМС через {Provider}, адреса {ApiUrl} відповідь {Status} - {Message}",
                provider.Provider.ToString(), provider.ApiUrl!, statusCode, msg);

            return new SendSmsResult(-1, msg);
        }

        /// <summary>
        /// For phone 380501234567, sender Shop and text Hi this yields
        /// {"recipients":["380501234567"],"sms":{"sender":"Shop","text":"Hi"}}.
        /// </summary>
        private string GetMessageToTurboSMS(string sender, string phone, string? text)
        {
            // Only the text is JSON-escaped; a quote or backslash in the sender changes the request
            // body.
            string xml = "{\"recipients\":" +
                         "[\"" + phone + "\"]," +
                         "\"sms\":" +
                         "{\"sender\":\"" + sender + "\"," +
                         "\"text\":\"" + System.Text.Json.JsonEncodedText.Encode(text ?? "").ToString() + "\"}}";

            return xml;
        }

        /// <summary>
        /// A null or empty text is returned unchanged; otherwise WebUtility.UrlEncode turns spaces
        /// into '+' and reserved characters into percent escapes, so "a b&amp;c" becomes "a+b%26c".
        /// </summary>
        private string? FormatURL(string? text)
        {
            if (!string.IsNullOrEmpty(text))
            {
                text = System.Net.WebUtility.UrlEncode(text);
            }

            return text;
        }

        /// <summary>
        /// Maps a gateway status code to Ukrainian text for the user; each gateway has its own
        /// table and its own fallback text for codes it does not list.
        /// </summary>
        private string GetStatusMesage(SmsProvider provider, int statusCode)
        {
            string msg = "";

            // For Atompark, any positive code reads as sent, and only -1 and -3 have specific
            // texts.
            if(provider == SmsProvider.Atompark)
            {
                if (statusCode > 0)
                    msg = "Повідомлення відправлено";
                else if (statusCode == -1)
                    msg = "Неправильний логін або пароль";
                else if (statusCode == -3)
                    msg = "Недостатньо кредитів";
                else
                    msg = "Помилка сервісу відправки повідомлень";
            }
            else if(provider == SmsProvider.TurboSMS)
            {
                if (statusCode == 801)
                    msg = "Повідомлення відправлено";
                else if (statusCode == 800)
                    msg = "Повідомлення успішно створені і додані в чергу відправки. Деякі повідомлення можуть потрапляти на попередню модерацію.";
                else if (statusCode == 802)
                    msg = "Повідомлення успішно створені і додані в чергу відправки, але деякі одержувачі не потрапили до переліку розсилки.";
                else if (statusCode == 803)
                    msg = "Повідомлення успішно відправлено, але деякі одержувачі не потрапили до переліку розсилки.";
                else if (statusCode == 999)
                    msg = "Помилка виконання запиту, зв'яжіться з відділом підтримки Turbo SMS для з'ясування деталей.";
                else if (statusCode == 503)
                    msg = "Не вдалося відправити SMS повідомлення.";
                else if (statusCode == 413)
                    msg = "Перевищена допустима довжина тексту повідомлення.";
                else if (statusCode == 412)
                    msg = "Текст містить заборонені фрагменти.";
                else if (statusCode == 404)
                    msg = "Номер отримувача знаходиться в стоплисті (для sms) або в ігнорлисте (для Viber), відправка неможлива.";
                else if (statusCode == 400)
                    msg = "Не дозволений відправник для поточного користувача.";
                else if (statusCode == 401)
                    msg = "Відправник дозволений, але не активований на даний момент (не сплачено використання в поточному місяці, не завершена реєстрація і т.п.).";
                else if (statusCode == 302)
                    msg = "Невірний відправник повідомлення.";
                else if (statusCode == 301)
                    msg = "Невірний токен аутентифікації.";
                else if (statusCode == 203)
                    msg = "Недостатньо кредитів на балансі для створення розсилки.";
                else if (statusCode == 103)
                    msg = "Відсутній токен аутентифікації.";
                else if (statusCode == 105)
                    msg = "Аутентифікація не пройдена, не вірний токен.";
                else if (statusCode == 106)
                    msg = "Користувач заблокований, робота з API неможлива до розблокування.";
                else
                    msg = "Не відома помилка.";
            }
            else
            {
                // Any provider other than the two handled gateways gets this unsupported service
                // text.
                msg = "Сервіс не підтримується";
            }

            return msg;
        }
    }
}
