/*
 * Hands out short-lived tokens that stand for a user context, and looks up a dealer's phone number
 * over HTTP. CreateToken stores the context as JSON in the distributed cache under a new GUID key,
 * and GetUserByToken reads it back by that key, so a token works only while its cache entry lives.
 * GetDealerPhone does not use the tokens and calls the configured API address.
 */
using ComponentsCommon.Extensions;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CrsWeb.Models.Identity;

/// <summary>
/// Сервіс токенів аутентификації для користувачів системи
/// </summary>
public class AppUserApiTokens : IAppUserApiTokens
{
    private readonly ILogger<AppUserApiTokens> _logger;
    private readonly UserManager<AppUser> _userManager;
    private readonly AppConfig _config;
    private readonly IDistributedCache _cache;
    private readonly IHttpClientFactory _clientFactory;

    public AppUserApiTokens(
        ILogger<AppUserApiTokens> logger,
        UserManager<AppUser> userManager,
        IOptions<AppConfig> config,
        IDistributedCache cache,
        IHttpClientFactory clientFactory)
    {
        _logger = logger;
        _userManager = userManager;
        _config = config.Value;
        _cache = cache;
        _clientFactory = clientFactory;
    }

    public async Task<string> CreateToken(BratavexContext ctx)
    {
        string token = Guid.NewGuid().ToString();
        // The expiry is absolute, so a token resolves for at most 15 seconds after creation,
        // however often it is read.
        var cache = new DistributedCacheEntryOptions().SetAbsoluteExpiration(TimeSpan.FromSeconds(15));
        await _cache.SetStringAsync(token, JsonConvert.SerializeObject(ctx), cache);
        return token;
    }

    public async Task<BratavexContext?> GetUserByToken(string token)
    {
        string result;
        // Reading leaves the entry in place; a missing or expired key gives null here, and the
        // method then returns null.
        var json = await _cache.GetStringAsync(token);
        result = json ?? string.Empty;
        if (!string.IsNullOrEmpty(result))
        {
            return JsonConvert.DeserializeObject<BratavexContext>(result);
        }
        return null;
    }

    public async Task<string?> GetDealerPhone(string edrpou, int quantity = 0)
    {
        string? phone = string.Empty;
        string address = _config.MivenoApiUrl;
        // Declared outside the try so the catch can log whatever body was read.
        string? json = null;
        try
        {
            HttpClient client = _clientFactory.CreateClient("base");
            client.Timeout = TimeSpan.FromSeconds(10);
            // With edrpou 123 and quantity 0, the request goes to the configured address plus
            // ?edrpou=123&quantity=0&bratavex.
            var response = await client.GetAsync(string.Concat(address, $"?edrpou={edrpou}&quantity={quantity}&bratavex"));
            if (response.IsSuccessStatusCode)
            {
                json = await response.Content.ReadAsStringAsync();
                if (!string.IsNullOrEmpty(json))
                {
                    var jo = JObject.Parse(json);
                    // Takes the phone from the first element of list; a missing key or an empty
                    // list throws, which the catch logs, and phone stays empty.
                    jo["list"]!.First!["contacts"]!["phone"]!.ToString().TryFormatPhoneNumber(out phone);
                }
                return phone;
            }
            // Non-success statuses fall through to return the empty string set above.
            _logger.LogError("Помилка отримання інформації про дилера по адресу {address}, статус {statusCode}", address, response.StatusCode);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Помилка отримання інформації про дилера по адресу {address}, відповідь {json}", address, json);
        }
        return phone;
    }
}
