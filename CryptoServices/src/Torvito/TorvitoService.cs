/*
 * Obtains an access token for a cloud signing service through an OpenID Connect password grant.
 * GetAuthData calls AuthRequest, which only logs a warning unless CryptoConfig.Torvito has all
 * four settings. When it does, AuthRequest posts the credentials as a form, deserializes a
 * successful JSON reply into TorvitoAuthResponce, and GetAuthData wraps that with the configured
 * Url in TorvitoAuthData. Every failure path, whether missing configuration, a non-success status
 * or an exception, is logged and turned into a null result rather than thrown.
 */
using CryptoServices.SmartId;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Net.Http;
using System.Text.Json.Serialization;
using System.Threading.Tasks;

#pragma warning disable CS8618 // Поле, не допускающее значения NULL, должно содержать значение, отличное от NULL, когда выполнение конструктора завершается. Рекомендуется объявить поле как допускающее значения NULL.
namespace CryptoServices.Torvito
{
    /// <summary>
    /// The data handed to callers: the service Url from configuration plus three token fields.
    /// RefreshToken and the other response fields are dropped.
    /// </summary>
    public class TorvitoAuthData
    {
        public string Url { get; set; }
        public string AccessToken { get; set; }

        /// <summary>
        /// Seconds of validity as sent by the server, not an absolute time, so expiry must be
        /// counted from when the token arrived.
        /// </summary>
        public int ExpiresIn { get; set; }

        public string TokenType { get; set; }

        public TorvitoAuthData() { }
        public TorvitoAuthData(TorvitoConfig config, TorvitoAuthResponce auth)
        {
            Url = config.Url;
            AccessToken = auth.AccessToken;
            ExpiresIn = auth.ExpiresIn;
            TokenType = auth.TokenType;
        }
    }

    public class TorvitoAuthResponce
    {
        [JsonPropertyName("access_token")]
        [Required]
        public string AccessToken { get; set; }

        /// <summary>
        /// Time in seconds to expire for access_token
        /// </summary>
        [JsonPropertyName("expires_in")]
        [Required]
        public int ExpiresIn { get; set; }

        /// <summary>
        /// Token to refresh access_token
        /// </summary>
        [JsonPropertyName("refresh_token")]
        [Required]
        public string RefreshToken { get; set; }

        /// <summary>
        /// in seconds
        /// </summary>
        [JsonPropertyName("refresh_expires_in")]
        [Required]
        public int RefreshExpiresIn { get; set; }

        /// <summary>
        /// CHANGED IN KEYCLOAK 2.2.1.Final+ !!!
        /// the time stamp used for invalidating refresh tokens and old offline tokens
        /// </summary>
        [JsonPropertyName("not-before-policy")]
        public int? NotBeforePolicy { get; set; }

        /// <summary>
        /// CHANGED IN KEYCLOAK 2.2.1.Final+ !!!
        /// header with keycloak session id
        /// </summary>
        [JsonPropertyName("session_state")]
        public string SessionState { get; set; }

        /// <summary>
        /// CHANGED IN KEYCLOAK 2.2.1.Final+ !!!
        /// scope concept of Oauth2 (backwards compatility)
        /// </summary>
        [JsonPropertyName("scope")]
        public string Scope { get; set; }
        
        /// <summary>
        /// Keeps "bearer" when the reply has no token_type, because deserialization leaves the
        /// initializer's value for absent properties.
        /// </summary>
        [JsonPropertyName("token_type")]
        public string TokenType { get; set; } = "bearer";
    }

    public class TorvitoConfig
    {
        public string Url { get; set; }
        public string AuthUrl { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        /// <summary>
        /// Seconds; it is applied to the HttpClient on each authorization call.
        /// </summary>
        public int Timeout { get; set; } = 10;

        /// <summary>
        /// True only when all four strings are non-empty; Timeout plays no part.
        /// </summary>
        public bool Configured => !string.IsNullOrEmpty(Url) && !string.IsNullOrEmpty(AuthUrl) && !string.IsNullOrEmpty(UserName) && !string.IsNullOrEmpty(Password);
    }

    public class TorvitoService : ITorvitoService
    {
        private readonly ILogger<TorvitoService> _logger;

        private readonly CryptoConfig _config;

        private readonly IHttpClientFactory _clientFactory;

        public TorvitoService(ILogger<TorvitoService> logger,
            IOptions<CryptoConfig> config,
            IHttpClientFactory clientFactory)
        {
            _logger = logger;
            _config = config.Value;
            _clientFactory = clientFactory;
        }

        async Task<TorvitoAuthResponce> AuthRequest()
        {
            // The == true comparison also covers a null Torvito section, which falls through to
            // the warning branch.
            if (_config.Torvito?.Configured == true)
            {
                // The fixed realm path is appended as-is, so a trailing slash in AuthUrl produces
                // a doubled separator in the request path.
                string url = _config.Torvito.AuthUrl + "/auth/realms/torvito_ext/protocol/openid-connect/token";
                try
                {
                    // This uses the named client registered for ITorvitoService, so handlers and
                    // the proxy come from that registration.
                    var client = _clientFactory.CreateClient(nameof(ITorvitoService));
                    // Set on the freshly created client before any request is sent. With the
                    // default of 10, the call is limited to ten seconds, after which SendAsync
                    // throws and the catch below logs it.
                    client.Timeout = TimeSpan.FromSeconds(_config.Torvito.Timeout);

                    // Password grant: the configured user name and password go in a form-encoded
                    // body.
                    var request = new HttpRequestMessage(HttpMethod.Post, url)
                    {
                        Content = new FormUrlEncodedContent(new Dictionary<string, string>()
                        {
                            {"client_id", "YOUR_CLIENT_ID"},
                            {"grant_type", "password"},
                            {"username", _config.Torvito.UserName},
                            {"password", _config.Torvito.Password}
                        })
                    };

                    var response = await client.SendAsync(request);

                    if (response.IsSuccessStatusCode)
                    {
                        var json = await response.Content.ReadAsStringAsync();
                        // Property names are matched through the JsonPropertyName attributes. A
                        // body that is the JSON literal null yields null, and a malformed body
                        // throws, which the catch below logs.
                        return System.Text.Json.JsonSerializer.Deserialize<TorvitoAuthResponce>(json);
                    }
                    else
                    {
                        // The body is read on failure only so that the server's reply ends up in
                        // the log.
                        var json = await response.Content.ReadAsStringAsync();
                        _logger.LogError("Помилка {StatusCode} при авторизації в сервісі «Хмарний» КЕП Зоря-Банку, {Url}. Відповідь {Json}",
                            response.StatusCode, url, json);
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Помилка при авторизації в сервісі «Хмарний» КЕП Зоря-Банку, {Url}",
                        url);
                }
            }
            else
            {
                _logger.LogWarning("Відсутні налаштування для виконання авторизації в сервісі «Хмарний» КЕП Зоря-Банку");
            }

            // Reached on every failure path, so callers see null rather than an exception.
            return null;
        }

        /// <summary>
        /// Sends a new token request on every call, with nothing cached. Null means authorization
        /// did not succeed.
        /// </summary>
        public async Task<TorvitoAuthData> GetAuthData()
        {
            var auth = await AuthRequest();
            if (auth != null)
                return new TorvitoAuthData(_config.Torvito, auth);
            return null;

        }
    }
}
