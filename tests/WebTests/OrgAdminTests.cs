/*
 * Drives organisations, their sub-units and users through the admin and organisation screens, and
 * checks the uniqueness rules for EDRPOU, ident numbers and API keys as well as a refused licence
 * activation. Save posts a form and reads the organisation code back from the page shown
 * afterwards, and NewOrg and NewUnit build on it. Each test makes its own random EDRPOU so that
 * tests sharing one database do not meet. The last test creates an organisation database directly,
 * switches a copy of the application to cloud mode and drops that database in a finally block.
 */
using System.Net;
using System.Text.RegularExpressions;
using ComponentsCommon.Utility;
using CrsWeb;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace WebTests;

/// <summary>Organisations and users through the Admin and Org screens of the started program.</summary>
[Collection("web")]
public class OrgAdminTests(WebApp app)
{
    /// <summary>
    /// Random.Next excludes its upper bound, so values run from 10000000 to 99999998, always eight
    /// digits.
    /// </summary>
    private static string NewEdrpou() => Random.Shared.Next(10_000_000, 99_999_999).ToString();

    /// <summary>
    /// A minimal form with one name and one address entry. Code 0 saves a new organisation, and a
    /// non-zero code updates that one.
    /// </summary>
    private static Dictionary<string, string> Org(string edrpou, string name, long code = 0) => new()
    {
        ["Code"] = code.ToString(), ["Edrpou"] = edrpou, ["Dept"] = "D" + edrpou, ["Residency"] = "UA",
        ["Names[0].Name"] = name, ["Names[0].Type"] = "OECD202", ["Addresses[0].Type"] = "0"
    };

    private async Task<string> Text(HttpResponseMessage res) => WebUtility.HtmlDecode(await res.Content.ReadAsStringAsync());

    /// <summary>Posts the organisation form; answers the page shown after saving and the code it holds (0: not saved).</summary>
    private async Task<(string Html, long Code)> Save(string page, string action, Dictionary<string, string> fields, HttpClient client = null)
    {
        // page is where the form comes from and action is where it is posted; the shown result is
        // decoded before matching.
        var html = await Text(await app.PostForm(page, action, fields, client));
        // If the page has no Code input, the group is empty and long.Parse throws, so the test
        // fails here and not later.
        return (html, long.Parse(Regex.Match(html, @"name=""Code"" id=""Code"" value=""(\d+)""").Groups[1].Value));
    }

    private async Task<long> NewOrg(string edrpou, string name) => (await Save("/admin/orgmain/0", "/admin/orgmain/0", Org(edrpou, name))).Code;

    /// <summary>
    /// A unit is posted with its ParentId and one ident number. The form page gets the parent in
    /// its query, and the post goes to /admin/orgpfu.
    /// </summary>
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
        // A non-zero code means the save was accepted and gives the id for the following requests.
        Assert.NotEqual(0, code);
        var page = await Text(await app.Client.GetAsync($"/admin/orgmain/{code}"));
        Assert.Contains("Перша скорочено", page);
        Assert.Contains("value=\"Київ\"", page);

        // Saving the same code with one name only replaces the name list, so the short name must
        // be gone afterwards.
        var (saved, _) = await Save($"/admin/orgmain/{code}", $"/admin/orgmain/{code}", Org(edrpou, "ТОВ Змінена " + edrpou, code));
        Assert.Contains("Дані збережено", saved);
        page = await Text(await app.Client.GetAsync($"/admin/orgmain/{code}"));
        Assert.Contains("ТОВ Змінена " + edrpou, page);
        Assert.DoesNotContain("Перша скорочено", page);
    }

    [Fact]
    public async Task AdminAddsSubOrganisationAndDeletesIt()
    {
        var parent = await NewOrg(NewEdrpou(), "ТОВ Головна");
        var unit = await NewUnit(parent, "Відділення Подільське", "IN" + parent);
        Assert.NotEqual(0, unit);
        Assert.Contains("Відділення Подільське", await Text(await app.Client.GetAsync($"/admin/orgs?parentId={parent}")));

        // The delete is posted from the parent's page and its answer is not checked; only the list
        // afterwards shows the result.
        await app.PostForm($"/admin/orgmain/{parent}", $"/org/deleteorg?id={unit}", new());
        Assert.DoesNotContain("Відділення Подільське", await Text(await app.Client.GetAsync($"/admin/orgs?parentId={parent}")));
    }

    [Fact]
    public async Task UserCreatedForOrganisationSignsInAndSeesIt()
    {
        var edrpou = NewEdrpou();
        var code = await NewOrg(edrpou, "ТОВ Користувача " + edrpou);
        var email = $"user{edrpou}@crs.test";
        // Access[code]=true gives the new user access to the organisation with that code.
        var created = await app.PostForm("/admin/orguser/0", "/admin/orguser", new()
        {
            ["Id"] = "0", ["Name"] = "Іван Петренко", ["Email"] = email, ["Password"] = "Us3r!pass", [$"Access[{code}]"] = "true"
        });
        Assert.Contains("\"code\":0", await created.Content.ReadAsStringAsync());

        var user = app.NewClient();
        // The user signs in on a separate client, so what getorgs and the organisation page show
        // is that user's view.
        await app.PostForm("/account/login", "/account/login", new() { ["Email"] = email, ["Password"] = "Us3r!pass" }, user);
        Assert.Contains("ТОВ Користувача " + edrpou, await (await user.PostAsync("/org/getorgs", null)).Content.ReadAsStringAsync());
        Assert.Contains("ТОВ Користувача " + edrpou, await Text(await user.GetAsync($"/org/orgmain/{code}")));
    }

    [Fact]
    public async Task AdminEditsAndDeletesUser()
    {
        var email = $"edit{NewEdrpou()}@crs.test";
        await app.PostForm("/admin/orguser/0", "/admin/orguser", new() { ["Id"] = "0", ["Name"] = "Петро", ["Email"] = email, ["Password"] = "Us3r!pass" });
        // The id is read from the users list: the link to /admin/orguser/{id} named Петро, with
        // the e-mail in the next cell. The random EDRPOU in the e-mail picks out this test's row.
        var id = Regex.Match(await Text(await app.Client.GetAsync("/admin/users")), $@"/admin/orguser/(\d+)""[^>]*>Петро</a></td>\s*<td>{email}").Groups[1].Value;
        // The edit posts no Password field and must still succeed with code 0.
        var edited = await app.PostForm($"/admin/orguser/{id}", "/admin/orguser", new() { ["Id"] = id, ["Name"] = "Петро Змінений", ["Email"] = email });
        Assert.Contains("\"code\":0", await edited.Content.ReadAsStringAsync());
        Assert.Contains("Петро Змінений", await Text(await app.Client.GetAsync("/admin/users")));

        // After the delete, the users list must no longer contain the e-mail.
        await app.PostForm("/admin", $"/admin/deleteuser?id={id}", new());
        Assert.DoesNotContain(email, await Text(await app.Client.GetAsync("/admin/users")));
    }

    [Fact]
    public async Task DuplicateEdrpouIsRefused()
    {
        var edrpou = NewEdrpou();
        var code = await NewOrg(edrpou, "ТОВ Оригінал");
        // A second organisation with the same EDRPOU is not saved, so its Code stays 0 and the
        // page shows the error.
        var (html, second) = await Save("/admin/orgmain/0", "/admin/orgmain/0", Org(edrpou, "ТОВ Дублікат"));
        Assert.Equal(0, second);
        Assert.Contains("Організація з таким ЄДРПОУ вже існує", html);

        // The remote validator answers the text "true" when the number is valid and the message
        // otherwise. The given Code excludes that organisation from the check.
        async Task<string> Check(long org) => await (await app.Client.PostAsync("/org/validateedrpou",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["Edrpou"] = edrpou, ["Code"] = org.ToString() }))).Content.ReadAsStringAsync();
        Assert.Contains("Організація з таким ЄДРПОУ вже існує", await Check(0));
        // With the organisation's own code, its own EDRPOU is not a clash.
        Assert.Equal("true", await Check(code));
    }

    [Fact]
    public async Task IdentNumOfAnotherUnitIsReported()
    {
        var parent = await NewOrg(NewEdrpou(), "ТОВ З підрозділами");
        await NewUnit(parent, "Підрозділ 1", "A" + parent);
        var second = await NewUnit(parent, "Підрозділ 2", "B" + parent);

        async Task<string> Check(string num, long code) => await (await app.Client.PostAsync("/org/validateidentnum",
            new FormUrlEncodedContent(new Dictionary<string, string> { ["IdentNums[0].Num"] = num, ["Code"] = code.ToString() }))).Content.ReadAsStringAsync();
        // Unit A's number clashes when it is checked for unit B, while B's own number passes with
        // B's code.
        Assert.Contains("ПФУ з таким ідентифікаційним № вже існує", await Check("A" + parent, second));
        Assert.Equal("true", await Check("B" + parent, second));
        Assert.Contains("ПФУ з таким ідентифікаційним № вже існує", await Check("B" + parent, 0)); // a new unit's number
    }

    [Fact]
    public async Task ApiKeyInUseIsRefused()
    {
        // The generated token comes back as a JSON string, so its quotes are trimmed.
        var key = (await (await app.Client.PostAsync("/org/generateapitoken", null)).Content.ReadAsStringAsync()).Trim('"');
        var first = Org(NewEdrpou(), "ТОВ З токеном");
        first["ApiKey"] = key;
        Assert.NotEqual(0, (await Save("/admin/orgmain/0", "/admin/orgmain/0", first)).Code);

        var second = Org(NewEdrpou(), "ТОВ Той самий токен");
        second["ApiKey"] = key;
        // The second organisation with the same ApiKey is refused and keeps Code 0.
        var (html, code) = await Save("/admin/orgmain/0", "/admin/orgmain/0", second);
        Assert.Equal(0, code);
        Assert.Contains("Поточний токен вже використовується", html);
    }

    [Fact]
    public async Task LicenceKeyIsRefusedAndOrganisationStaysNotActivated()
    {
        var edrpou = NewEdrpou();
        var code = await NewOrg(edrpou, "ТОВ Ліцензія");
        // The key is arbitrary bytes in Base64, so activation must fail with the error message and
        // no code 0.
        var res = await app.PostForm($"/admin/orgmain/{code}", "/org/activatelic", new()
        {
            ["edrpou"] = edrpou, ["key"] = Convert.ToBase64String("licence key"u8.ToArray())
        });
        var answer = await res.Content.ReadAsStringAsync();
        Assert.DoesNotContain("\"code\":0", answer);
        Assert.Contains("При активації ключа виникла помилка", answer);
        // After the failure, the organisation page must still show the status as not activated.
        Assert.Contains("Стан: <b data-licence-status>Не активовано", await Text(await app.Client.GetAsync($"/admin/orgmain/{code}")));
    }

    [Fact]
    public async Task CloudOrgAdminAddsUserAndRefusesAccessRequestWithMails()
    {
        var edrpou = NewEdrpou();
        var orgDb = "org_" + edrpou;
        // The org_ database is created before the cloud app starts; /service/updatedb must answer
        // OK before rows are inserted into it.
        WebApp.Execute(app.ConnectionString, "CREATE DATABASE " + orgDb);
        try
        {
            using var cloud = app.Factory.WithWebHostBuilder(b => b.ConfigureAppConfiguration(c => c.AddInMemoryCollection(
                new Dictionary<string, string> { ["App:IsCloud"] = "true", ["App:AESEncryptionKey"] = "web-tests-key" })));
            var client = cloud.CreateClient(new WebApplicationFactoryClientOptions { BaseAddress = new Uri("https://localhost"), AllowAutoRedirect = false });
            Assert.Equal("OK", await (await client.GetAsync("/service/updatedb")).Content.ReadAsStringAsync());

            // The organisation's database holds its admin (role 1 on the organisation) and a person waiting for access.
            string hash;
            using (var scope = app.Factory.Services.CreateScope())
                hash = scope.ServiceProvider.GetRequiredService<IPasswordHasher<AppUser>>().HashPassword(new AppUser(), "Adm1n!pass");
            var orgConnection = new Npgsql.NpgsqlConnectionStringBuilder(app.ConnectionString) { Database = orgDb }.ConnectionString;
            // User 101 is the admin, linked by the rel_user_role_org row. User 102 has no password
            // and a key_ user name built from the EDRPOU and a ten-digit number, and
            // org_access_request holds its id as a waiting request.
            WebApp.Execute(orgConnection, $@"
                INSERT INTO appusers (id, username, normalizedusername, name, email, normalizedemail, emailconfirmed, passwordhash, securitystamp)
                VALUES (101, 'boss@crs.test', 'BOSS@CRS.TEST', 'Керівник', 'boss@crs.test', 'BOSS@CRS.TEST', 1, '{hash}', 'stamp'),
                       (102, 'key_{edrpou}_2222222222', 'KEY_{edrpou}_2222222222', 'Запитувач', 'asks@crs.test', 'ASKS@CRS.TEST', 1, NULL, 'stamp');
                INSERT INTO org (code, name, edrpou, dept) VALUES (1, 'ТОВ Хмарна', '{edrpou}', 'D');
                INSERT INTO rel_user_role_org VALUES (101, 1, 1);
                INSERT INTO org_access_request VALUES (102);");

            // The edrpou cookie carries the EDRPOU encrypted with the same key as
            // App:AESEncryptionKey, escaped for use in a cookie.
            client.DefaultRequestHeaders.Add("Cookie", "edrpou=" + Uri.EscapeDataString(edrpou.EncryptStringAES("web-tests-key")));
            await app.PostForm("/account/login", "/account/login", new() { ["Email"] = "boss@crs.test", ["Password"] = "Adm1n!pass" }, client);
            // The admin adds a person by RNOKPP and e-mail; the last mail to that address must
            // announce the access to the organisation.
            var added = await app.PostForm("/org/orguser", "/org/orguser", new() { ["Rnokpp"] = "1111111111", ["Email"] = "new@crs.test" }, client);
            Assert.Contains("\"code\":0", await added.Content.ReadAsStringAsync());
            Assert.Contains("Вам надано доступ до організації <b>ТОВ Хмарна</b>", app.LastMail("new@crs.test"));

            // Deleting user 102, which is waiting for access, refuses the request and mails the
            // refusal to its address.
            var refused = await app.PostForm("/org/orguser", "/org/deleteuser?id=102", new(), client);
            Assert.Contains("\"code\":0", await refused.Content.ReadAsStringAsync());
            Assert.Contains("Вам відмовлено у доступі до організації <b>ТОВ Хмарна</b>", app.LastMail("asks@crs.test"));
        }
        finally
        {
            // Clearing the pools first keeps pooled connections from holding the database open
            // during the drop.
            Npgsql.NpgsqlConnection.ClearAllPools();
            WebApp.Execute(app.ConnectionString, $"DROP DATABASE IF EXISTS {orgDb} WITH (FORCE)");
        }
    }
}
