// Stand-in for the SMS provider's HTTP API that ComponentsCommon's SmsService calls for the TurboSMS provider
// (HBSMSPROVIDERS.APIURL points here): POST with "Authorization: Basic <token>" and the body
// {"recipients":["380..."],"sms":{"sender":"...","text":"..."}}. It checks the token and the
// message, keeps the accepted messages, and answers with response_code / response_status /
// response_result as SmsService reads them. GET /messages lists what was received, newest last.
// Settings: Token (the account token, = Sms:Login of the app), urls as for any ASP.NET Core app.
using System.Collections.Concurrent;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var token = app.Configuration["Token"];
var messages = new ConcurrentQueue<object>();

app.MapGet("/messages", () => Results.Json(messages.ToArray()));

app.MapPost("/{**path}", async (HttpRequest request) =>
{
    var auth = request.Headers.Authorization.ToString();
    if (!auth.StartsWith("Basic ") || auth.Length == "Basic ".Length)
        return Answer(103, "REQUIRED_TOKEN");
    if (string.IsNullOrEmpty(token) || auth["Basic ".Length..] != token)
        return Answer(105, "REQUIRED_AUTH");

    JsonNode body;
    try
    {
        body = JsonNode.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    }
    catch (System.Text.Json.JsonException)
    {
        return Answer(999, "REQUIRED_CORRECT_JSON");
    }
    var sender = body?["sms"]?["sender"]?.GetValue<string>();
    var text = body?["sms"]?["text"]?.GetValue<string>();
    var recipients = body?["recipients"]?.AsArray().Select(r => r?.GetValue<string>()).ToList();
    if (string.IsNullOrEmpty(sender))
        return Answer(302, "INVALID_SENDER");
    if (string.IsNullOrEmpty(text))
        return Answer(503, "REQUIRED_TEXT");
    if (recipients == null || recipients.Count == 0 || recipients.Any(r => r == null || !System.Text.RegularExpressions.Regex.IsMatch(r, @"^380\d{9}$")))
        return Answer(404, "INVALID_PHONE");

    var ids = new List<object>();
    foreach (var phone in recipients)
    {
        var id = Guid.NewGuid().ToString();
        messages.Enqueue(new { id, phone, sender, text, date = DateTime.Now });
        ids.Add(new { phone, message_id = id });
    }
    return Answer(801, "SUCCESS_MESSAGE_SENT", ids);
});

app.Run();

static IResult Answer(int code, string status, object result = null) =>
    Results.Text($"{{\"response_code\":{code},\"response_status\":\"{status}\",\"response_result\":{System.Text.Json.JsonSerializer.Serialize(result)}}}", "application/json");
