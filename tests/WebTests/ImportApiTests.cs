using System.Net;
using System.Text;
using CrsWeb.Models.Org;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace WebTests;

/// <summary>
/// The REST import API (api/*) with an organisation's API key in the Authorization header. The licence
/// stand-in refuses every key, so each endpoint answers "licence only"; the services behind the check
/// are called directly.
/// </summary>
[Collection("web")]
public class ImportApiTests(WebApp app)
{
    private const string LicenceOnly = "Дія доступна лише за наявності активної ліцензії";

    /// <summary>A main organisation stored through OrgStore with a key made as Org/GenerateApiToken makes it.</summary>
    private async Task<OrgModel> NewOrgAsync()
    {
        var edrpou = Random.Shared.Next(10000000, 99999999).ToString();
        var org = new OrgModel
        {
            Edrpou = edrpou, Dept = edrpou, Name = "Банк " + edrpou, Residency = "UA", Contacts = "Контакт",
            ApiKey = Microsoft.AspNetCore.WebUtilities.WebEncoders.Base64UrlEncode(Encoding.UTF8.GetBytes(Guid.NewGuid().ToString())),
            Names = [new OrgName { Name = "Банк " + edrpou, Type = "OECD207" }],
            Addresses = [new Address { Type = "OECD304", Country = "UA", City = "Київ", Street = "Хрещатик", Building = "1" }]
        };
        await using (var con = new NpgsqlConnection(app.ConnectionString))
        {
            await con.OpenAsync();
            var adminId = (long)(await new NpgsqlCommand("SELECT id FROM appusers LIMIT 1", con).ExecuteScalarAsync())!;
            using var scope = app.Factory.Services.CreateScope();
            await scope.ServiceProvider.GetRequiredService<IOrgStore>().CreateOrgAsync(org, adminId);
        }
        Assert.NotEqual(0, org.Code);
        return org;
    }

    private Task<HttpResponseMessage> PostApi(string path, string key, string json = "{}")
    {
        var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        request.Headers.TryAddWithoutValidation("Authorization", key);
        return app.NewClient().SendAsync(request);
    }

    [Fact]
    public async Task OrgListWithValidKeyPassesTheKeyAndAnswersLicenceOnly()
    {
        var org = await NewOrgAsync();

        var response = await PostApi("/api/org/list", org.ApiKey);

        var body = await response.Content.ReadAsStringAsync();
        Assert.DoesNotContain("Даний токен не існує", body);
        Assert.Contains(LicenceOnly, body);
        using var scope = app.Factory.Services.CreateScope();
        var store = scope.ServiceProvider.GetRequiredService<IOrgStore>();
        var byToken = await store.GetMainOrgIdByTokenAsync(org.ApiKey);
        Assert.Equal((org.Code, org.Edrpou), byToken.Value);
        Assert.Equal(org.Name, (await store.GetMainOrgAsync(org.Edrpou)).Value.Name);
    }

    [Fact]
    public async Task UnknownKeyIsRefused()
    {
        await NewOrgAsync();

        var response = await PostApi("/api/org/list", "unknown-key");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("Даний токен не існує", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SwaggerListsTheImportApiEndpoints()
    {
        var client = app.NewClient();
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/swagger/index.html")).StatusCode);
        var doc = await client.GetStringAsync("/swagger/v1/swagger.json");
        foreach (var path in new[] { "/api/org/list", "/api/report/createxml", "/api/report/createjson", "/api/report/updatexml",
                     "/api/report/updatejson", "/api/bill/createxml", "/api/bill/createjson" })
            Assert.Contains($"\"{path}\"", doc);
    }
}
