using System.Net;
using System.Text.RegularExpressions;

namespace WebTests;

/// <summary>Organisations and users through the Admin and Org screens of the started program.</summary>
[Collection("web")]
public class OrgAdminTests(WebApp app)
{
    private static string NewEdrpou() => Random.Shared.Next(10_000_000, 99_999_999).ToString();

    private static Dictionary<string, string> Org(string edrpou, string name, long code = 0) => new()
    {
        ["Code"] = code.ToString(), ["Edrpou"] = edrpou, ["Dept"] = "D" + edrpou, ["Residency"] = "UA",
        ["Names[0].Name"] = name, ["Names[0].Type"] = "OECD202", ["Addresses[0].Type"] = "0"
    };

    private async Task<string> Text(HttpResponseMessage res) => WebUtility.HtmlDecode(await res.Content.ReadAsStringAsync());

    /// <summary>Posts the organisation form; answers the page shown after saving and the code it holds (0: not saved).</summary>
    private async Task<(string Html, long Code)> Save(string page, string action, Dictionary<string, string> fields, HttpClient client = null)
    {
        var html = await Text(await app.PostForm(page, action, fields, client));
        return (html, long.Parse(Regex.Match(html, @"name=""Code"" id=""Code"" value=""(\d+)""").Groups[1].Value));
    }

    private async Task<long> NewOrg(string edrpou, string name) => (await Save("/admin/orgmain/0", "/admin/orgmain/0", Org(edrpou, name))).Code;

    private async Task<long> NewUnit(long parent, string name, string identNum)
    {
        var unit = new Dictionary<string, string>
        {
            ["Code"] = "0", ["ParentId"] = parent.ToString(), ["Dept"] = "P-" + identNum, ["Residency"] = "UA",
            ["Names[0].Name"] = name, ["Names[0].Type"] = "OECD202", ["IdentNums[0].Num"] = identNum, ["Addresses[0].Type"] = "0"
        };
        return (await Save($"/admin/orgpfu/0?parentId={parent}", "/admin/orgpfu", unit)).Code;
    }

    [Fact]
    public async Task AdminCreatesOrganisationWithTwoNamesAndAddressThenEditsIt()
    {
        var edrpou = NewEdrpou();
        var org = Org(edrpou, "ТОВ Перша " + edrpou);
        org["Names[1].Name"] = "Перша скорочено";
        org["Names[1].Type"] = "OECD203";
        org["Addresses[0].Type"] = "OECD301";
        org["Addresses[0].City"] = "Київ";
        var (_, code) = await Save("/admin/orgmain/0", "/admin/orgmain/0", org);
        Assert.NotEqual(0, code);
        var page = await Text(await app.Client.GetAsync($"/admin/orgmain/{code}"));
        Assert.Contains("Перша скорочено", page);
        Assert.Contains("value=\"Київ\"", page);

        var (saved, _) = await Save($"/admin/orgmain/{code}", $"/admin/orgmain/{code}", Org(edrpou, "ТОВ Змінена " + edrpou, code));
        Assert.Contains("Дані збережено", saved);
        page = await Text(await app.Client.GetAsync($"/admin/orgmain/{code}"));
        Assert.Contains("ТОВ Змінена " + edrpou, page);
        Assert.DoesNotContain("Перша скорочено", page);
    }

    [Fact]
    public async Task AdminAddsSubOrganisation()
    {
        var parent = await NewOrg(NewEdrpou(), "ТОВ Головна");
        Assert.NotEqual(0, await NewUnit(parent, "Відділення Подільське", "IN" + parent));
        Assert.Contains("Відділення Подільське", await Text(await app.Client.GetAsync($"/admin/orgs?parentId={parent}")));
    }

    [Fact]
    public async Task UserCreatedForOrganisationSignsInAndSeesIt()
    {
        var edrpou = NewEdrpou();
        var code = await NewOrg(edrpou, "ТОВ Користувача " + edrpou);
        var email = $"user{edrpou}@crs.test";
        var created = await app.PostForm("/admin/orguser/0", "/admin/orguser", new()
        {
            ["Id"] = "0", ["Name"] = "Іван Петренко", ["Email"] = email, ["Password"] = "Us3r!pass", [$"Access[{code}]"] = "true"
        });
        Assert.Contains("\"code\":0", await created.Content.ReadAsStringAsync());

        var user = app.NewClient();
        await app.PostForm("/account/login", "/account/login", new() { ["Email"] = email, ["Password"] = "Us3r!pass" }, user);
        Assert.Contains("ТОВ Користувача " + edrpou, await (await user.PostAsync("/org/getorgs", null)).Content.ReadAsStringAsync());
        Assert.Contains("ТОВ Користувача " + edrpou, await Text(await user.GetAsync($"/org/orgmain/{code}")));
    }

    [Fact]
    public async Task DuplicateEdrpouIsRefused()
    {
        var edrpou = NewEdrpou();
        var code = await NewOrg(edrpou, "ТОВ Оригінал");
        var (html, second) = await Save("/admin/orgmain/0", "/admin/orgmain/0", Org(edrpou, "ТОВ Дублікат"));
        Assert.Equal(0, second);
        Assert.Contains("Організація з таким ЄДРПОУ вже існує", html);

        async Task<string> Check(long org) => await (await app.Client.PostAsync("/org/validateedrpou",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["Edrpou"] = edrpou, ["Code"] = org.ToString() }))).Content.ReadAsStringAsync();
        Assert.Contains("Організація з таким ЄДРПОУ вже існує", await Check(0));
        Assert.Equal("true", await Check(code));
    }

    [Fact]
    public async Task IdentNumOfAnotherUnitIsReported()
    {
        var parent = await NewOrg(NewEdrpou(), "ТОВ З підрозділами");
        await NewUnit(parent, "Підрозділ 1", "A" + parent);
        var second = await NewUnit(parent, "Підрозділ 2", "B" + parent);

        async Task<string> Check(string num) => await (await app.Client.PostAsync("/org/validateidentnum",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["IdentNums[0].Num"] = num, ["Code"] = second.ToString() }))).Content.ReadAsStringAsync();
        Assert.Contains("ПФУ з таким ідентифікаційним № вже існує", await Check("A" + parent));
        Assert.Equal("true", await Check("B" + parent));
    }

    [Fact]
    public async Task ApiKeyInUseIsRefused()
    {
        var key = (await (await app.Client.PostAsync("/org/generateapitoken", null)).Content.ReadAsStringAsync()).Trim('"');
        var first = Org(NewEdrpou(), "ТОВ З токеном");
        first["ApiKey"] = key;
        Assert.NotEqual(0, (await Save("/admin/orgmain/0", "/admin/orgmain/0", first)).Code);

        var second = Org(NewEdrpou(), "ТОВ Той самий токен");
        second["ApiKey"] = key;
        var (html, code) = await Save("/admin/orgmain/0", "/admin/orgmain/0", second);
        Assert.Equal(0, code);
        Assert.Contains("Поточний токен вже використовується", html);
    }

    [Fact]
    public async Task LicenceKeyIsRefusedAndOrganisationStaysNotActivated()
    {
        var edrpou = NewEdrpou();
        var code = await NewOrg(edrpou, "ТОВ Ліцензія");
        var res = await app.PostForm($"/admin/orgmain/{code}", "/org/activatelic", new()
        {
            ["edrpou"] = edrpou, ["key"] = Convert.ToBase64String("licence key"u8.ToArray())
        });
        var answer = await res.Content.ReadAsStringAsync();
        Assert.DoesNotContain("\"code\":0", answer);
        Assert.Contains("При активації ключа виникла помилка", answer);
        Assert.Contains("Стан: <b data-licence-status>Не активовано", await Text(await app.Client.GetAsync($"/admin/orgmain/{code}")));
    }
}
