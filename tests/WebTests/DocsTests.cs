/*
 * Each test makes a new user with an organisation, then drives the MVC controllers the way a
 * browser does. It GETs a page, scrapes its inputs with FormFields, overrides a few and posts them
 * back. Post adds an antiforgery token from a given page when the endpoint needs one, and requires
 * a 200 answer with a JSON body carrying "code" and "data". CreateReport yields the report id from
 * the redirect and the reporting FI id from the page. Accounts are created and listed by that FI
 * id. Results are checked through list endpoints, reopened pages and, once, the database.
 */
using System.Net;
using System.Text.RegularExpressions;
using CrsWeb;
using CrsWeb.Models.Org;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;

namespace WebTests;

/// <summary>CRS reports over HTTP by an ordinary user of an organisation: create, accounts, save, list, copy, correct, delete.</summary>
[Collection("web")]
public class DocsTests(WebApp app)
{
    /// <summary>A new user with an organisation of their own (the user is its admin), signed in.</summary>
    private async Task<(HttpClient client, long org)> NewUserWithOrg()
    {
        // Only the organisation's Code is kept, since the pages take it as orgCode.
        var (client, org) = await app.UserOfNewOrgAsync();
        return (client, org.Code);
    }

    /// <summary>The fields of the first form in the page, as a browser would post them.</summary>
    private static Dictionary<string, string> FormFields(string html)
    {
        var fields = new Dictionary<string, string>();
        // Lookaheads make attribute order irrelevant: name is required, type and value are each
        // optional. For example, <input value="x" type="hidden" name="A"> gives A → x, and an
        // input without value gives A → empty.
        foreach (Match m in Regex.Matches(html, @"<input (?=[^>]*name=""([^""]+)"")(?:(?=[^>]*type=""(\w+)""))?(?:(?=[^>]*value=""([^""]*)""))?[^>]*>"))
            if (m.Groups[2].Value is not ("checkbox" or "radio") || m.Value.Contains("checked"))
                fields.TryAdd(m.Groups[1].Value, WebUtility.HtmlDecode(m.Groups[3].Value));
        return fields;
    }

    private static async Task<JObject> Post(HttpClient client, string url, Dictionary<string, string> fields, string tokenPage = null)
    {
        // tokenPage is given when the posted fields are built by hand rather than scraped from a
        // page; the token is read from that page's inputs.
        if (tokenPage != null)
            fields["__RequestVerificationToken"] = FormFields(await client.GetStringAsync(tokenPage))["__RequestVerificationToken"];
        var answer = await client.PostAsync(url, new FormUrlEncodedContent(fields));
        var text = await answer.Content.ReadAsStringAsync();
        // The body is the assertion message, so a failing call shows the server's answer; a
        // non-JSON body fails in JObject.Parse.
        Assert.True(answer.StatusCode == HttpStatusCode.OK, text);
        return JObject.Parse(text);
    }

    /// <summary>Creates a CRS701 report and returns its id and its reporting FI id.</summary>
    private static async Task<(long id, long fi)> CreateReport(HttpClient client, long org)
    {
        // id=0 asks for a new report, and the answer must be a redirect whose location ends in the
        // new id; this relies on the client not following redirects.
        var answer = await client.GetAsync($"/doc/doc?id=0&type=CRS701&orgCode={org}");
        Assert.True(answer.StatusCode == HttpStatusCode.Redirect && Regex.IsMatch(answer.Headers.Location!.ToString(), @"\d+$"), answer.Headers.Location?.ToString());
        var id = long.Parse(Regex.Match(answer.Headers.Location!.ToString(), @"(\d+)$").Value, null);
        var page = await client.GetStringAsync($"/doc/doc/{id}");
        // The reporting FI id comes from the report page's hidden field
        // ReportInfos[0].ReportingFI.Id.
        return (id, long.Parse(FormFields(page)["ReportInfos[0].ReportingFI.Id"]));
    }

    private static async Task AddAccount(HttpClient client, long fi, Dictionary<string, string> fields)
    {
        // The empty account form of the FI supplies every default field and token; the given
        // fields are laid over it, so callers pass only what differs.
        var form = FormFields(await client.GetStringAsync($"/doc/account?id=0&reportingFiId={fi}&sendingCompanyIN=D1"));
        foreach (var f in fields) form[f.Key] = f.Value;
        Assert.Equal(0, (int)(await Post(client, "/doc/account", form))["code"]);
    }

    /// <summary>
    /// Posts a DataTables-style request, with draw, start and length of 10 plus a Number column and
    /// an empty search, so only the first ten accounts come back.
    /// </summary>
    private static async Task<JArray> Accounts(HttpClient client, long fi) => (JArray)(await Post(client, $"/doc/accounts?reportingFiId={fi}",
        new() { ["draw"] = "1", ["start"] = "0", ["length"] = "10", ["columns[0][name]"] = "Number", ["columns[0][search][value]"] = "" }))["data"];

    [Fact]
    public async Task ReportIsCreatedFilledSavedAndListed()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, fi) = await CreateReport(client, org);

        // An individual holder with name, TIN, address, residence, birth date and one payment;
        // every list entry is posted with Action set to Added.
        await AddAccount(client, fi, new()
        {
            ["IsJur"] = "false", ["AccountNumber.Value"] = "UA001", ["AccountBalance.Value"] = "100.50", ["AccountBalance.CurrCodeJSON"] = "UAH",
            ["Individual.Name[0].FirstName.Value"] = "Іван", ["Individual.Name[0].LastName.Value"] = "Петренко", ["Individual.Name[0].Action"] = "Added",
            ["Individual.Tin[0].Value"] = "1234567890", ["Individual.Tin[0].IssuedBy"] = "UA", ["Individual.Tin[0].Action"] = "Added",
            ["Individual.Address[0].CountryCode"] = "UA", ["Individual.Address[0].AddressFix.City"] = "Львів", ["Individual.Address[0].Action"] = "Added",
            ["Individual.ResCountryCode[0]"] = "UA", ["Individual.BirthInfo.BirthDateValue"] = "1980-01-02",
            ["Payment[0].PaymentTypeJSON"] = "CRS502", ["Payment[0].PaymentAmnt.Value"] = "10", ["Payment[0].PaymentAmnt.CurrCodeJSON"] = "UAH", ["Payment[0].Action"] = "Added"
        });
        // An organisation holder with an EDRPOU identifier, a free-form address and one
        // controlling person who has a name and an address.
        await AddAccount(client, fi, new()
        {
            ["IsJur"] = "true", ["AccountNumber.Value"] = "UA002", ["AcctHolderType"] = "CRS101",
            ["Organisation.Name[0].Value"] = "ТОВ Ромашка", ["Organisation.Name[0].Action"] = "Added", ["Organisation.ResCountryCode[0]"] = "UA",
            ["Organisation.In[0].Value"] = "12345678", ["Organisation.In[0].INType"] = "EDRPOU", ["Organisation.In[0].IssuedBy"] = "UA", ["Organisation.In[0].Action"] = "Added",
            ["Organisation.Address[0].CountryCode"] = "UA", ["Organisation.Address[0].AddressFree"] = "Одеса", ["Organisation.Address[0].Action"] = "Added",
            ["ControllingPerson[0].Action"] = "Added", ["ControllingPerson[0].CtrlgPersonTypeValue"] = "CRS801",
            ["ControllingPerson[0].Individual.Name[0].FirstName.Value"] = "Олена", ["ControllingPerson[0].Individual.Name[0].LastName.Value"] = "Коваль",
            ["ControllingPerson[0].Individual.Name[0].Action"] = "Added", ["ControllingPerson[0].Individual.ResCountryCode[0]"] = "UA",
            ["ControllingPerson[0].Individual.Address[0].CountryCode"] = "UA", ["ControllingPerson[0].Individual.Address[0].AddressFree"] = "Київ",
            ["ControllingPerson[0].Individual.Address[0].Action"] = "Added"
        });
        var accounts = await Accounts(client, fi);
        // The numbers are sorted before comparing because the list's order is not relied on.
        Assert.Equal(["UA001", "UA002"], accounts.Select(a => (string)a["Number"]).Order());
        var individual = accounts.First(a => (string)a["Number"] == "UA001");
        // The list row reports the number of payments: the single one posted above.
        Assert.Equal(1, (int)individual["Payments"]);
        // Reopening the account shows the nested TIN and address were stored; the page is decoded
        // because Cyrillic may come as HTML entities.
        var opened = WebUtility.HtmlDecode(await client.GetStringAsync($"/doc/account?id={individual["Id"]}&reportingFiId={fi}"));
        Assert.Contains("1234567890", opened);
        Assert.Contains("Львів", opened);
        Assert.Contains("Коваль", WebUtility.HtmlDecode(await client.GetStringAsync($"/doc/account?id={accounts.First(a => (string)a["Number"] == "UA002")["Id"]}&reportingFiId={fi}")));

        // The whole report form is scraped and posted back with only Contact changed, then the
        // reopened page must show it.
        var form = FormFields(await client.GetStringAsync($"/doc/doc/{id}"));
        form["Contact"] = "Нові контакти";
        Assert.Equal(0, (int)(await Post(client, "/doc/save", form))["code"]);
        Assert.Contains("Нові контакти", WebUtility.HtmlDecode(await client.GetStringAsync($"/doc/doc/{id}")));

        var year = DateTime.Now.Year.ToString();
        // The list is filtered by the current year and editor name. The new user's reports list
        // under "Звітувач", the same name the journal test expects; any other editor name gives an
        // empty list.
        var list = (JArray)(await Post(client, "/docs/data", new() { ["StatusList"] = "", ["TypeList"] = "", ["YearSelected"] = year, ["Editor"] = "Звітувач" }))["data"];
        Assert.Contains(list, d => (long)d["Id"] == id);
        Assert.Empty((JArray)(await Post(client, "/docs/data", new() { ["StatusList"] = "", ["TypeList"] = "", ["YearSelected"] = year, ["Editor"] = "Хтось інший" }))["data"]);
    }

    [Fact]
    public async Task ReportIsCopiedToAnotherYear()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, _) = await CreateReport(client, org);
        // Copies into 2024; the token comes from the source report's page.
        var copy = await Post(client, "/docs/copy", new() { ["id"] = id.ToString(), ["year"] = "2024" }, $"/doc/doc/{id}");
        Assert.Equal(0, (int)copy["code"]);
        var page = await client.GetStringAsync($"/doc/doc/{copy["data"]}");
        // The copy's page must show 2024 in its reportPeriod element.
        Assert.Matches(@"reportPeriod"">[^<]*2024", page);
    }

    [Fact]
    public async Task CorrectiveReportIsMade()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, fi) = await CreateReport(client, org);
        await AddAccount(client, fi, new() { ["IsJur"] = "false", ["AccountNumber.Value"] = "UA003", ["Individual.Name[0].FirstName.Value"] = "Ігор",
            ["Individual.Name[0].LastName.Value"] = "Сидоренко", ["Individual.Name[0].Action"] = "Added" });
        // The only account's id is the one posted in AccountsReportIds.
        var account = (await Accounts(client, fi))[0]["Id"].ToString();
        // Step two of the correction wizard answers with its form for an OECD2 correction; this
        // post carries no token.
        Assert.Contains("corrDocStep2Form", await (await client.PostAsync("/docs/corrdocstep2", new FormUrlEncodedContent(new Dictionary<string, string> { ["ReportId"] = id.ToString(), ["Type"] = "OECD2" }))).Content.ReadAsStringAsync());
        var answer = await client.PostAsync("/docs/corrdoc", new FormUrlEncodedContent(new Dictionary<string, string>
        {
            ["ReportId"] = id.ToString(), ["Type"] = "OECD2", ["AccountsReportIds"] = account,
            ["__RequestVerificationToken"] = FormFields(await client.GetStringAsync($"/doc/doc/{id}"))["__RequestVerificationToken"]
        }));
        // corrdoc answers with the bare id of the corrective report rather than JSON, which is why
        // Post is not used for it.
        var corrId = long.Parse(await answer.Content.ReadAsStringAsync());
        // The corrective report carries CRS702, where CreateReport made a CRS701.
        Assert.Contains("CRS702", await client.GetStringAsync($"/doc/doc/{corrId}"));
    }

    [Fact]
    public async Task ReportIsDeletedAndRestored()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, _) = await CreateReport(client, org);
        // Delete is reversible: the report appears in the Deleted group, and after restore it no
        // longer does.
        Assert.Equal(0, (int)(await Post(client, "/docs/delete", new() { ["ids"] = id.ToString() }, $"/doc/doc/{id}"))["code"]);
        var year = DateTime.Now.Year.ToString();
        Assert.Contains((JArray)(await Post(client, "/docs/data", new() { ["StatusList"] = "", ["TypeList"] = "", ["YearSelected"] = year, ["Group"] = "Deleted" }))["data"], d => (long)d["Id"] == id);
        Assert.Equal(0, (int)(await Post(client, "/doc/restore", new() { ["id"] = id.ToString() }, $"/doc/doc/{id}"))["code"]);
        Assert.DoesNotContain((JArray)(await Post(client, "/docs/data", new() { ["StatusList"] = "", ["TypeList"] = "", ["YearSelected"] = year, ["Group"] = "Deleted" }))["data"], d => (long)d["Id"] == id);
    }

    [Fact]
    public async Task UserOfAnotherOrganisationCannotOpenTheReport()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, _) = await CreateReport(client, org);
        var (other, _) = await NewUserWithOrg();
        // A user of another organisation gets a JSON answer with code -2 instead of the report
        // page.
        Assert.Equal(-2, (int)JObject.Parse(await other.GetStringAsync($"/doc/doc/{id}"))["code"]);
    }

    /// <summary>
    /// The smallest individual account these tests post: a number and one name.
    /// </summary>
    private static Dictionary<string, string> Individual(string number) => new() { ["IsJur"] = "false", ["AccountNumber.Value"] = number,
        ["Individual.Name[0].FirstName.Value"] = "Ігор", ["Individual.Name[0].LastName.Value"] = "Сидоренко", ["Individual.Name[0].Action"] = "Added" };

    /// <summary>
    /// The lazy match stops at the first selected option after AcctNumberTypeValue, which gives
    /// that select's value.
    /// </summary>
    private static string SelectedNumberType(string page) => Regex.Match(page, @"AcctNumberTypeValue""[\s\S]*?<option selected=""selected"" value=""(\w+)""").Groups[1].Value;

    [Fact]
    public async Task AccountsAreCopiedGroupEditedAndDeleted()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, fi) = await CreateReport(client, org);
        await AddAccount(client, fi, Individual("UA010"));
        var first = (string)(await Accounts(client, fi))[0]["Id"];
        // The copy makes a second account in the same FI, so two ids are listed next.
        Assert.Equal(0, (int)(await Post(client, "/doc/copyaccount", new() { ["id"] = first }, $"/doc/doc/{id}"))["code"]);
        var ids = (await Accounts(client, fi)).Select(a => (string)a["Id"]).ToList();
        Assert.Equal(2, ids.Count);
        // The group editing dialog offers OECD603 among the number types.
        Assert.Contains("OECD603", await (await client.PostAsync("/doc/groupeditingaccounts", null)).Content.ReadAsStringAsync());

        // The whole report is set to OECD603 first and only then the second account to OECD602; in
        // the opposite order the report-wide edit would overwrite the selected one.
        Assert.Equal(0, (int)(await Post(client, "/doc/processgroupeditingaccounts", new() { ["reportId"] = id.ToString(), ["groupAccountNumberType"] = "OECD603" }, $"/doc/doc/{id}"))["code"]);
        Assert.Equal(0, (int)(await Post(client, "/doc/processselectedgroupeditingaccounts", new() { ["ids"] = ids[1], ["reportId"] = id.ToString(), ["groupAccountNumberType"] = "OECD602" }, $"/doc/doc/{id}"))["code"]);
        Assert.Equal("OECD603", SelectedNumberType(await client.GetStringAsync($"/doc/account?id={ids[0]}&reportingFiId={fi}")));
        Assert.Equal("OECD602", SelectedNumberType(await client.GetStringAsync($"/doc/account?id={ids[1]}&reportingFiId={fi}")));

        // Only the second account is deleted; the first must remain as the single listed id.
        Assert.Equal(0, (int)(await Post(client, "/doc/deleteaccounts", new() { ["ids"] = ids[1] }, $"/doc/doc/{id}"))["code"]);
        Assert.Equal([ids[0]], (await Accounts(client, fi)).Select(a => (string)a["Id"]));
    }

    [Fact]
    public async Task JournalRecordsTheReportsHistory()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, fi) = await CreateReport(client, org);
        await Post(client, "/docs/delete", new() { ["ids"] = id.ToString() }, $"/doc/doc/{id}");
        await Post(client, "/doc/restore", new() { ["id"] = id.ToString() }, $"/doc/doc/{id}");
        await AddAccount(client, fi, Individual("UA011"));
        var journal = (JArray)(await Post(client, $"/doc/documentactions?reportId={id}", new() { ["draw"] = "1", ["start"] = "0", ["length"] = "20" }))["data"];
        // Entries come newest first: adding the account heads the list and creation closes it,
        // with the deletion and restore between.
        Assert.Equal(["Редагування", "Відновлення", "Відкриття", "Видалення", "Відкриття", "Створення"], journal.Select(a => (string)a["ActionName"]));
        // Every entry names the same user, the one the list filter in
        // ReportIsCreatedFilledSavedAndListed uses.
        Assert.All(journal, a => Assert.Equal("Звітувач", (string)a["UserName"]));
    }

    [Fact]
    public async Task NoteIsSaved()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, _) = await CreateReport(client, org);
        // The note is sent by GET with its text escaped, apostrophe included, and must appear on
        // the report page.
        Assert.True((await client.GetAsync($"/doc/updatenote?reportId={id}&note=" + Uri.EscapeDataString("Перевірити до п'ятниці"))).IsSuccessStatusCode);
        Assert.Contains("Перевірити до п'ятниці", WebUtility.HtmlDecode(await client.GetStringAsync($"/doc/doc/{id}")));
    }

    [Fact]
    public async Task ReportIsDeletedPermanentlyOnlyFromDeleted()
    {
        var (client, org) = await NewUserWithOrg();
        var (id, fi) = await CreateReport(client, org);
        await AddAccount(client, fi, Individual("UA012"));
        // A report not yet in Deleted is refused with code -1.
        Assert.Equal(-1, (int)(await Post(client, "/doc/deletepermanently", new() { ["id"] = id.ToString() }, $"/doc/doc/{id}"))["code"]);
        await Post(client, "/docs/delete", new() { ["ids"] = id.ToString() }, $"/doc/doc/{id}");
        // The same action by GET fails even for a deleted report; only the POST with a token is
        // accepted.
        Assert.False((await client.GetAsync($"/doc/deletepermanently?id={id}")).IsSuccessStatusCode);
        Assert.Equal(0, (int)(await Post(client, "/doc/deletepermanently", new() { ["id"] = id.ToString() }, $"/doc/doc/{id}"))["code"]);
        await using var db = new Npgsql.NpgsqlConnection(app.ConnectionString);
        await db.OpenAsync();
        // COUNT(*) comes back as a bigint, hence 0L; no row of the report remains.
        Assert.Equal(0L, await new Npgsql.NpgsqlCommand($"SELECT COUNT(*) FROM crs_reports WHERE id = {id}", db).ExecuteScalarAsync());
    }

    [Fact]
    public async Task NameEditorOpensForANameWithoutPrefix()
    {
        var (client, _) = await NewUserWithOrg();
        // The name editor is posted only first and last names, without any prefix fields, and must
        // still render the name.
        var answer = await client.PostAsync("/doc/accountname", new FormUrlEncodedContent(new Dictionary<string, string> { ["FirstName.Value"] = "Іван", ["LastName.Value"] = "Коваль" }));
        Assert.Contains("Коваль", WebUtility.HtmlDecode(await answer.Content.ReadAsStringAsync()));
    }
}
