using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using CrsWeb;
using CrsWeb.Models.Org;
using CrsWeb.Services.CRS;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace WebTests;

/// <summary>Statements (J1308701) with attachments (J1360102) and decisions (J1408701), used by an ordinary user of an organisation.</summary>
[Collection("web")]
public class StatementTests(WebApp app)
{
    private HttpClient _client;
    private string _edrpou, _token;

    /// <summary>A new user (UserManager) with a new organisation (OrgStore), signed in through /account/login.</summary>
    private async Task SignInAsync()
    {
        var user = new AppUser { Name = "Користувач", UserName = $"user{Guid.NewGuid():N}@crs.test" };
        user.Email = user.UserName;
        _edrpou = Random.Shared.Next(10000000, 99999999).ToString();
        using (var scope = app.Factory.Services.CreateScope())
        {
            Assert.True((await scope.ServiceProvider.GetRequiredService<UserManager<AppUser>>().CreateAsync(user, WebApp.AdminPassword)).Succeeded);
            await scope.ServiceProvider.GetRequiredService<IOrgStore>().CreateOrgAsync(new OrgModel
            {
                Edrpou = _edrpou, Dept = _edrpou, Residency = "UA", Contacts = "Контакт", IdentNums = [],
                Names = [new OrgName { Name = "Банк " + _edrpou, Type = "OECD207" }],
                Addresses = [new Address { Type = "OECD304", Country = "UA", City = "Київ", Street = "Хрещатик", Building = "1" }]
            }, user.Id);
        }
        _client = app.NewClient();
        Assert.Equal("/", (await app.PostForm("/account/login", "/account/login", new() { ["Email"] = user.Email, ["Password"] = WebApp.AdminPassword }, _client)).Headers.Location?.ToString());
        var index = await Text(_client.GetAsync("/statements"));
        Assert.Contains("Реєстр заяв", index);
        _token = Regex.Match(index, @"name=""__RequestVerificationToken"" type=""hidden"" value=""([^""]+)""").Groups[1].Value;
    }

    private Task<HttpResponseMessage> Post(string url, Dictionary<string, string> form)
    {
        form["__RequestVerificationToken"] = _token;
        return _client.PostAsync(url, new FormUrlEncodedContent(form));
    }

    private static async Task<string> Text(Task<HttpResponseMessage> response)
    {
        var r = await response;
        var body = await r.Content.ReadAsStringAsync();
        Assert.True(r.StatusCode == HttpStatusCode.OK, $"{r.StatusCode} {r.Headers.Location} {body}");
        return WebUtility.HtmlDecode(body);
    }

    /// <summary>Creates a statement for a month as the _Create form does; its id comes from the redirect.</summary>
    private async Task<long> CreateStatementAsync()
    {
        var created = await _client.GetAsync($"/statement/statement?id=0&month=3&year={DateTime.Now.Year - 1}");
        Assert.Equal(HttpStatusCode.Redirect, created.StatusCode);
        return long.Parse(created.Headers.Location!.ToString().Split('/').Last());
    }

    private async Task<long> CreateAttachmentAsync(long statementId)
    {
        var json = Newtonsoft.Json.Linq.JObject.Parse(await Text(Post("/statement/createattachment", new() { ["statementId"] = statementId.ToString() })));
        Assert.Equal(0, (int)json["code"]!);
        Assert.Contains("data-attachment-id", (string)json["data"]!["viewHtml"]!);
        return (long)json["data"]!["Id"]!;
    }

    [Fact]
    public async Task StatementWithAttachmentIsEditedCheckedCopiedAndDeleted()
    {
        await SignInAsync();
        var id = await CreateStatementAsync();
        Assert.Contains("\"code\":0", await Text(Post("/statement/savestatement", new()
        {
            ["Id"] = id.ToString(), ["TYPEZ_1"] = "true", ["EDRPOU"] = _edrpou, ["NAME"] = "Банк " + _edrpou, ["MAIL"] = "bank@crs.test",
            ["RUK"] = "Петренко Петро", ["RUKINN"] = "1234567890", ["CRDATE"] = DateTime.Now.ToString("yyyy-MM-dd"),
            ["TAB1[0].TAB1_A2"] = "", ["TAB1[0].TAB1_A3"] = "", ["TAB2[0].TAB2_A2"] = ""
        })));
        var attachmentId = await CreateAttachmentAsync(id);
        Assert.Contains("\"code\":0", await Text(Post("/statement/saveattachment", new()
        {
            ["Id"] = attachmentId.ToString(), ["N1"] = "1", ["FIRM_NAME"] = "Банк " + _edrpou, ["FIRM_EDRPOU"] = _edrpou, ["N2"] = "Статут", ["N3"] = "7"
        })));
        Assert.Contains("\"code\":0", await Text(Post("/statement/updateattachmentfile", new()
        {
            ["attachmentId"] = attachmentId.ToString(), ["name"] = "statut.pdf", ["data"] = Convert.ToBase64String(Encoding.UTF8.GetBytes("%PDF статут"))
        })));
        Assert.Contains("statut.pdf", await Text(Post("/statement/getattachmentsfile", new() { ["attachmentId"] = attachmentId.ToString() })));

        Assert.Contains("\"code\":0", await Text(Post("/statement/check", new() { ["statementId"] = id.ToString() })));
        var page = await Text(_client.GetAsync($"/statement/statement/{id}"));
        Assert.Contains("Статут", page);
        Assert.Contains("Банк " + _edrpou, page);

        var copy = Newtonsoft.Json.Linq.JObject.Parse(await Text(Post("/statement/copyattachment", new() { ["id"] = attachmentId.ToString() })));
        Assert.Contains("\"code\":0", await Text(Post("/statement/deleteattachment", new() { ["id"] = (string)copy["data"]!["Id"]! })));
        var copyId = Newtonsoft.Json.Linq.JObject.Parse(await Text(Post("/statement/copystatement", new() { ["id"] = id.ToString(), ["month"] = "4", ["year"] = (DateTime.Now.Year - 1).ToString() })))["data"]!;
        Assert.Contains("\"code\":0", await Text(Post("/statement/deletestatement", new() { ["id"] = id.ToString() })));
        var list = await Text(Post("/statements/data", new() { ["Group"] = "0", ["TypeList"] = "", ["StatusList"] = "" }));
        Assert.Contains($"\"StatementId\":{copyId}", list);
        Assert.DoesNotContain($"\"StatementId\":{id},", list);
        Assert.Contains("\"code\":0", await Text(Post("/statement/restorestatement", new() { ["id"] = id.ToString() })));
        Assert.Contains("Дія доступна лише за наявності активної ліцензії", await Text(Post("/statement/export", new() { ["statementId"] = id.ToString() })));
    }

    [Fact]
    public async Task DecisionIsImportedFromFileAndOpened()
    {
        await SignInAsync();
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var xml = $"<?xml version=\"1.0\" encoding=\"windows-1251\"?><DECLAR><DECLARHEAD><TIN>{_edrpou}</TIN><C_DOC>J14</C_DOC><C_DOC_SUB>087</C_DOC_SUB><C_DOC_VER>1</C_DOC_VER>" +
            "<C_DOC_TYPE>0</C_DOC_TYPE><C_DOC_CNT>1</C_DOC_CNT><C_REG>99</C_REG><C_RAJ>0</C_RAJ><PERIOD_MONTH>3</PERIOD_MONTH><PERIOD_TYPE>1</PERIOD_TYPE>" +
            $"<PERIOD_YEAR>{DateTime.Now.Year - 1}</PERIOD_YEAR><C_STI_ORIG>9900</C_STI_ORIG><C_DOC_STAN>1</C_DOC_STAN><LINKED_DOCS xsi:nil=\"true\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" />" +
            $"<D_FILL>1503{DateTime.Now.Year - 1}</D_FILL></DECLARHEAD><DECLARBODY><HSTI>ДПС України</HSTI><HNUM>42</HNUM><H1>1</H1><R01G1S>Банк {_edrpou}</R01G1S><R02G1S>77</R02G1S></DECLARBODY></DECLAR>";
        using var form = new MultipartFormDataContent
        {
            { new StringContent(_token), "__RequestVerificationToken" }, { new StringContent("false"), "IsStatement" }, { new StringContent("true"), "IsDecision" },
            { new ByteArrayContent(Encoding.GetEncoding(1251).GetBytes(xml)), "File", $"9900{_edrpou}J1408701100000000110320259900.XML" }
        };
        var imported = await Text(_client.PostAsync("/statements/importfiles", form));
        var link = Regex.Match(imported, @"/statement/decision/(\d+)").Value;
        Assert.True(link != "", imported);

        var page = await Text(_client.GetAsync(link));
        Assert.Contains("J1408701", page);
        Assert.Contains("77", page);
    }
}
