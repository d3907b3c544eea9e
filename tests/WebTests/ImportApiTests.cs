/*
 * Makes main organisations straight through IOrgStore with a generated API key. It then calls the
 * api endpoints with that key as the bare Authorization header, from a client with no sign-in.
 * Because the endpoints stop at the licence answer, each test goes on to do the endpoint's work
 * through services from one DI scope. That work runs from a one-account report model, to its XML,
 * to XSD validation, to IImportService, to DocService storage, and then reads the stored report
 * back. ReportXmlAsync and StoreAsync are the shared path the report tests build on.
 */
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CrsWeb.Models;
using CrsWeb.Models.Api;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Org;
using CrsWeb.Services.CRS;
using Newtonsoft.Json;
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
    /// <summary>
    /// Matched as a substring of each endpoint's answer.
    /// </summary>
    private const string LicenceOnly = "Дія доступна лише за наявності активної ліцензії";

    /// <summary>A main organisation stored through OrgStore with a key made as Org/GenerateApiToken makes it.</summary>
    private async Task<OrgModel> NewOrgAsync()
    {
        // A random eight-digit EDRPOU in [10000000, 99999999) gives each test its own
        // organisation; Dept repeats it.
        var edrpou = Random.Shared.Next(10000000, 99999999).ToString();
        // The API key is the base64url encoding of a new GUID's text in UTF-8, so it holds no
        // characters needing escaping in a header.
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
            // The first row of appusers becomes the creator, so at least one user must exist or
            // the unboxing throws.
            var adminId = (long)(await new NpgsqlCommand("SELECT id FROM appusers LIMIT 1", con).ExecuteScalarAsync())!;
            using var scope = app.Factory.Services.CreateScope();
            await scope.ServiceProvider.GetRequiredService<IOrgStore>().CreateOrgAsync(org, adminId);
        }
        // CreateOrgAsync must have set org.Code; the tests key everything else on it.
        Assert.NotEqual(0, org.Code);
        return org;
    }

    private Task<HttpResponseMessage> PostApi(string path, string key, string json = "{}")
    {
        var request = new HttpRequestMessage(HttpMethod.Post, path) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
        // TryAddWithoutValidation lets the key go as the whole header value, with no scheme before
        // it.
        request.Headers.TryAddWithoutValidation("Authorization", key);
        // A new client per call carries no sign-in cookie, so only the key identifies the caller.
        return app.NewClient().SendAsync(request);
    }

    [Fact]
    public async Task OrgListWithValidKeyPassesTheKeyAndAnswersLicenceOnly()
    {
        var org = await NewOrgAsync();

        var response = await PostApi("/api/org/list", org.ApiKey);

        var body = await response.Content.ReadAsStringAsync();
        // The token error text is absent, so the key was recognised before the licence answer.
        Assert.DoesNotContain("Даний токен не існує", body);
        Assert.Contains(LicenceOnly, body);
        using var scope = app.Factory.Services.CreateScope();
        var store = scope.ServiceProvider.GetRequiredService<IOrgStore>();
        // The key leads back to the organisation's Code and EDRPOU, and its EDRPOU back to its
        // name.
        var byToken = await store.GetMainOrgIdByTokenAsync(org.ApiKey);
        Assert.Equal((org.Code, org.Edrpou), byToken.Value);
        Assert.Equal(org.Name, (await store.GetMainOrgAsync(org.Edrpou)).Value.Name);
    }

    [Fact]
    public async Task UnknownKeyIsRefused()
    {
        await NewOrgAsync();

        var response = await PostApi("/api/org/list", "unknown-key");

        // An unknown key gets 400 with the unknown-token text.
        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains("Даний токен не існує", await response.Content.ReadAsStringAsync());
    }

    /// <summary>An organisation and the XML the program makes of a new report of it with one account.</summary>
    private async Task<(OrgModel Org, byte[] Xml)> ReportXmlAsync(IServiceProvider sp)
    {
        var org = await NewOrgAsync();
        // The report is built with no identification numbers of the organisation.
        org.IdentNums = [];
        var docs = sp.GetRequiredService<IDocService>();
        var report = (await docs.CreateNewReportModelAsync("editor", org, org.Edrpou, DateTime.Now.Year - 1)).Value;
        report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic = CrsDocTypeIndic.OECD1;
        report.ReportInfos[0].AccountReports = [Account(org.Edrpou)];
        // The model is turned into the CRS_OECD object and then serialised to bytes, the same
        // bytes the API would receive.
        return (org, docs.SerializeCrsRep(docs.ProcessConvertReportDataModelToXml(report)));
    }

    /// <summary>
    /// One individual account with a TIN, an address and a birth date; its DocRefId joins the
    /// EDRPOU with an upper-case GUID, so each call gives a new one.
    /// </summary>
    private static CrsAccountReportDataModel Account(string edrpou) => new()
    {
        DocSpec = new DocSpec { DocTypeIndic = CrsDocTypeIndic.OECD1, DocRefId = $"UA-{edrpou}-{Guid.NewGuid().ToString().ToUpper()}" },
        AccountNumber = new AccountNumber { Value = "UA213223130000026007233566001", AcctNumberTypeValue = CrsAcctNumberType.OECD601 },
        AccountBalance = new Amount { Value = 1000m, CurrCodeValue = CrsCurrCode.UAH },
        Individual = new Person
        {
            ResCountryCode = [CrsCountryCode.UA], Tin = [new Tin { Value = "1234567890", IssuedBy = CrsCountryCode.UA }],
            Name = [new Name { NameType = CrsNameType.OECD202, FirstName = new Name_FirstName { Value = "Ivan" }, LastName = new Name_LastName { Value = "Petrenko" }, MiddleName = [] }],
            Address = [new CrsRepAddress { CountryCode = CrsCountryCode.UA, LegalAddressTypeValue = CrsLegalAddressType.OECD302, AddressFree = "Kyiv" }],
            BirthInfo = new BirthInfo { BirthDate = new DateTime(1980, 5, 1) }
        },
        ControllingPerson = [], Payment = []
    };

    /// <summary>The report model the program's XML import makes of the bytes, stored through DocService.</summary>
    private static async Task<CrsReportDataModel> StoreAsync(IServiceProvider sp, OrgModel org, byte[] xml)
    {
        // The bytes are wrapped as an uploaded form file named File, as the import service reads
        // uploads.
        var file = new Microsoft.AspNetCore.Http.FormFile(new MemoryStream(xml), 0, xml.Length, "File", "r.xml");
        // The import runs under the name "API" for the organisation's Code and EDRPOU, with no PFU
        // organisations.
        var report = await sp.GetRequiredService<IImportService>().GetCrsReportFromFile(new DocXmlImport { File = file },
            new BratavexContextOrg { Code = org.Code, Edrpou = org.Edrpou, OrgsPFU = [] }, "API");
        // Import errors are joined into the assertion message.
        Assert.True(report.IsSuccess, string.Join("; ", report.Errors));
        Assert.True((await sp.GetRequiredService<IDocService>().AddReportDataAsync(report.Value)).IsSuccess);
        return report.Value;
    }

    /// <summary>
    /// System.Text.Json writes a byte[] Body as a base64 string.
    /// </summary>
    private async Task AssertLicenceOnly(string path, string key, object body) =>
        Assert.Contains(LicenceOnly, await (await PostApi(path, key, System.Text.Json.JsonSerializer.Serialize(body))).Content.ReadAsStringAsync());

    [Fact]
    public async Task ReportCreatedFromXml()
    {
        using var scope = app.Factory.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var (org, xml) = await ReportXmlAsync(sp);
        await AssertLicenceOnly("/api/report/createxml", org.ApiKey, new { Body = xml });

        // Valid XML gives an empty error collection; the out value is not used.
        Assert.Empty(sp.GetRequiredService<IXmlService>().ValidateXmlByXSD(xml, out _));
        var id = (await StoreAsync(sp, org, xml)).Id;

        // The stored report keeps the sender's EDRPOU and the single account's last name.
        var saved = (await sp.GetRequiredService<IDocService>().GetReportDataAsync(id, true)).Value;
        Assert.Equal(org.Edrpou, saved.EdrpouSender);
        Assert.Equal("Petrenko", Assert.Single(saved.ReportInfos[0].AccountReports).Individual.Name[0].LastName.Value);
    }

    [Fact]
    public async Task ReportCreatedFromJson()
    {
        using var scope = app.Factory.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var (org, xml) = await ReportXmlAsync(sp);
        // The JSON is Newtonsoft's rendering of the deserialised CRS_OECD object.
        var json = JsonConvert.SerializeObject(new XmlSerializer(typeof(CRS_OECD)).Deserialize(new MemoryStream(xml)));
        await AssertLicenceOnly("/api/report/createjson", org.ApiKey, new { Body = Encoding.UTF8.GetBytes(json) });

        // JSON CRS_OECD to UTF-8 XML as the endpoint turns it
        var ms = new MemoryStream();
        // The JSON is read back into CRS_OECD and written as UTF-8 XML, which must pass the XSD
        // and import like the original.
        using (var writer = XmlWriter.Create(ms, new XmlWriterSettings { Encoding = Encoding.UTF8 }))
            new XmlSerializer(typeof(CRS_OECD)).Serialize(writer, JsonConvert.DeserializeObject<CRS_OECD>(json));
        Assert.Empty(sp.GetRequiredService<IXmlService>().ValidateXmlByXSD(ms.ToArray(), out _));
        var report = await StoreAsync(sp, org, ms.ToArray());
        Assert.Single(report.ReportInfos[0].AccountReports);
    }

    [Fact]
    public async Task ReportUpdatedFromXml()
    {
        using var scope = app.Factory.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var docs = sp.GetRequiredService<IDocService>();
        var (org, xml) = await ReportXmlAsync(sp);
        var old = await StoreAsync(sp, org, xml);
        // Changes the account number's last digits; the replacement applies to every occurrence in
        // the XML.
        var changed = Encoding.UTF8.GetBytes(Encoding.UTF8.GetString(xml).Replace("566001", "566002"));
        await AssertLicenceOnly("/api/report/updatexml", org.ApiKey, new { Body = changed, DocId = old.Id });

        var file = new Microsoft.AspNetCore.Http.FormFile(new MemoryStream(changed), 0, changed.Length, "File", "r.xml");
        var update = (await sp.GetRequiredService<IImportService>().GetCrsReportFromFile(new DocXmlImport { File = file },
            new BratavexContextOrg { Code = org.Code, Edrpou = org.Edrpou, OrgsPFU = [] }, "API")).Value;
        // as the endpoint does: the stored report id and its ReportingFI row are kept
        var fiId = (await docs.GetReportDataAsync(old.Id, false)).Value.ReportInfos[0].ReportingFI.Id;
        update.Id = old.Id;
        update.ReportInfos[0].ReportingFI.Id = fiId;
        // Each imported account is re-pointed at the stored FI, so the update lands on the
        // existing rows.
        update.ReportInfos[0].AccountReports.ForEach(a => a.ReportingFiId = fiId);
        var updated = await docs.UpdateReportByImportAsync(update);
        Assert.True(updated.IsSuccess, string.Join("; ", updated.Errors));

        var saved = (await docs.GetReportDataAsync(old.Id, true)).Value;
        // The stored report still holds a single account, now with the changed number.
        Assert.Equal("UA213223130000026007233566002", Assert.Single(saved.ReportInfos[0].AccountReports).AccountNumber.Value);
    }

    [Fact]
    public async Task AccountsAddedFromXml()
    {
        using var scope = app.Factory.Services.CreateScope();
        var sp = scope.ServiceProvider;
        var docs = sp.GetRequiredService<IDocService>();
        var (org, xml) = await ReportXmlAsync(sp);
        var report = await StoreAsync(sp, org, xml);
        var group = ((CRS_OECD)new XmlSerializer(typeof(CRS_OECD)).Deserialize(new MemoryStream(xml))).CrsBody.ReportingGroup[0];
        // The group comes from the original XML, and its account gets a new DocRefId so it does
        // not repeat the stored account's one.
        group.AccountReport[0].DocSpec.DocRefId = $"UA-{org.Edrpou}-{Guid.NewGuid().ToString().ToUpper()}";
        var ms = new MemoryStream();
        // Only the ReportingGroup element is serialised, the body the bill endpoints take.
        new XmlSerializer(typeof(ReportingGroup)).Serialize(ms, group);
        await AssertLicenceOnly("/api/bill/createxml", org.ApiKey, new { Body = ms.ToArray(), DocId = report.Id });

        // A group is checked against the group-level schema, not the full report schema.
        Assert.Empty(sp.GetRequiredService<IXmlService>().ValidateXmlReportingGroupByXSD(ms.ToArray()));
        var fiId = await docs.GetReportingFiIdByReportIdAsync(report.Id);
        var acc = ((ReportingGroup)new XmlSerializer(typeof(ReportingGroup)).Deserialize(new MemoryStream(ms.ToArray()))).AccountReport[0];
        // The account model copies the deserialised account's parts; the holder is taken from
        // AccountHolder.ItemsJSON.Individual.
        var account = new CrsAccountReportDataModel
        {
            AccountNumber = acc.AccountNumber, AccountBalance = acc.AccountBalance, DocSpec = acc.DocSpec, Individual = acc.AccountHolder.ItemsJSON.Individual,
            ControllingPerson = acc.ControllingPerson, Payment = acc.Payment, ReportingFiId = fiId
        };
        Assert.True((await docs.AddAccountsAsync([account], fiId)).IsSuccess);

        // Two accounts: the one from the original report plus the added one.
        Assert.Equal(2, (await docs.GetReportDataAsync(report.Id, true)).Value.ReportInfos[0].AccountReports.Count);
    }

    [Fact]
    public async Task SwaggerListsTheImportApiEndpoints()
    {
        var client = app.NewClient();
        // The Swagger UI page must be served.
        Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/swagger/index.html")).StatusCode);
        var doc = await client.GetStringAsync("/swagger/v1/swagger.json");
        // Each import path must appear as a quoted key in swagger.json, including the JSON
        // variants these tests never call.
        foreach (var path in new[] { "/api/org/list", "/api/report/createxml", "/api/report/createjson", "/api/report/updatexml",
                     "/api/report/updatejson", "/api/bill/createxml", "/api/bill/createjson" })
            Assert.Contains($"\"{path}\"", doc);
    }
}
