/*
 * Signs in a fresh user who has a main organisation of their own, then posts to the check and
 * Excel import actions the way the browser's import form does. Results are confirmed by reading
 * Postgres directly. NewReportAsync signs in itself, so a test calls either it or
 * SignInUserOfNewOrgAsync, not both. Post reads the shared client, so it only works after sign-in.
 * Accounts counts rows through the reporting FI join because account rows point at
 * crs_reporting_fi, not at the report.
 */
using System.Text.RegularExpressions;
using CrsWeb;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Docs;
using CrsWeb.Models.Org;
using CrsWeb.Services.CRS;
using CrsWebTests;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using Npgsql;

namespace WebTests;

/// <summary>Report check (Doc/Check, CheckIfTrue) and Excel import (Doc/ImportAccounts, Docs/ImportExcelDoc) over HTTP
/// by an ordinary signed-in user of a main organisation of their own.</summary>
[Collection("web")]
public class DocCheckImportTests(WebApp app)
{
    /// <summary>
    /// Set together with org by SignInUserOfNewOrgAsync and null before it; Post and NewReportAsync
    /// read them, Scalar does not.
    /// </summary>
    private HttpClient client;
    private OrgModel org;

    private async Task SignInUserOfNewOrgAsync() => (client, org) = await app.UserOfNewOrgAsync();

    /// <summary>An empty report of the user's organisation, saved through DocService.</summary>
    private async Task<long> NewReportAsync()
    {
        await SignInUserOfNewOrgAsync();
        using var scope = app.Factory.Services.CreateScope();
        var docs = scope.ServiceProvider.GetRequiredService<IDocService>();
        // The report is for the previous year, and the first ReportInfo's doc type is set to OECD1
        // before saving; report.Id is read only after AddReportDataAsync has succeeded.
        var report = (await docs.CreateNewReportModelAsync("user", org, org.Edrpou, DateTime.Now.Year - 1)).Value;
        report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic = CrsDocTypeIndic.OECD1;
        Assert.True((await docs.AddReportDataAsync(report)).IsSuccess);
        return report.Id;
    }

    /// <summary>
    /// Opens its own connection outside the app's services; Convert.ToInt64 takes both the COUNT(*)
    /// result and the status column.
    /// </summary>
    private long Scalar(string sql)
    {
        using var con = new NpgsqlConnection(app.ConnectionString);
        con.Open();
        return Convert.ToInt64(new NpgsqlCommand(sql, con).ExecuteScalar());
    }

    /// <summary>Posts as the import form (_ImportExcelFile) does: its antiforgery token, ReportId, OrgPFUCode and the file.</summary>
    private async Task<string> Post(string action, long? reportId, byte[] xlsx = null, long? orgPfu = null)
    {
        // The form is fetched with the same report and organisation values that are posted, so the
        // antiforgery token read from it matches this session; null values become empty query
        // parameters.
        var form = await (await client.GetAsync($"/Doc/ImportFileForm?fileType=excel&reportId={reportId}&orgPFUCode={orgPfu}")).Content.ReadAsStringAsync();
        var content = new MultipartFormDataContent
        {
            { new StringContent(Regex.Match(form, @"name=""__RequestVerificationToken"" type=""hidden"" value=""([^""]+)""").Groups[1].Value), "__RequestVerificationToken" },
            { new StringContent($"{reportId}"), "ReportId" }, { new StringContent($"{orgPfu}"), "OrgPFUCode" }
        };
        // The file part is added only when bytes are given, so Check and CheckIfTrue post the form
        // without a file.
        if (xlsx != null) content.Add(new ByteArrayContent(xlsx), "File", "accounts.xlsx");
        var request = new HttpRequestMessage(HttpMethod.Post, action) { Content = content };
        request.Headers.Add("X-Requested-With", "XMLHttpRequest");
        var response = await client.SendAsync(request);
        // Returns the status code and the HTML-decoded body as one string, such as "200 {...}", so
        // tests can search it for Cyrillic text that may come entity-encoded.
        return $"{(int)response.StatusCode} {System.Net.WebUtility.HtmlDecode(await response.Content.ReadAsStringAsync())}";
    }

    private long Accounts(long reportId) => Scalar(
        $"SELECT COUNT(*) FROM crs_account_reports a JOIN crs_reporting_fi f ON f.id = a.reporting_fi_id WHERE f.report_id = {reportId}");

    [Fact]
    public async Task ImportedAccountsWithoutTinAreNamedByCheckAndCorrectOnesPassIt()
    {
        var id = await NewReportAsync();

        // The first import has no TINs, yet "code":0 shows the import itself is accepted and all
        // three rows are stored.
        Assert.Contains("\"code\":0", await Post("/Doc/ImportAccounts", id, Xlsx.Accounts(3, withTin: false)));
        Assert.Equal(3, Accounts(id));
        var protocol = await Post("/Doc/Check", id);
        Assert.Contains("Не вказано ідентифікаційний номер №1 фізичної особи - власника рахунку Ivan Petrenko2", protocol);
        // The same error code is the one ProtocolErrorInfoIsGivenForKnownCode asks about.
        Assert.Contains("98121", protocol);
        Assert.Contains("false", await Post("/Doc/CheckIfTrue", id));
        // A failed check is persisted: the report's status column holds Erroneous.
        Assert.Equal((long)ReportStatus.Erroneous, Scalar($"SELECT status FROM crs_reports WHERE id = {id}"));

        // A second import of three accounts leaves the count at 3, so it replaces the report's
        // accounts rather than adding to them.
        Assert.Contains("\"code\":0", await Post("/Doc/ImportAccounts", id, Xlsx.Accounts(3)));
        Assert.Equal(3, Accounts(id));
        Assert.DoesNotContain("table-danger", await Post("/Doc/Check", id));
        Assert.Contains("true", await Post("/Doc/CheckIfTrue", id));
        Assert.Equal((long)ReportStatus.True, Scalar($"SELECT status FROM crs_reports WHERE id = {id}"));
    }

    [Fact]
    public async Task ProtocolErrorInfoIsGivenForKnownCode()
    {
        await SignInUserOfNewOrgAsync();

        // Only the code is posted as a form field; the answer just has to mention it.
        var answer = await (await app.PostForm("/account/login", "/Doc/GetProtocolErrorInfo", new() { ["errorCode"] = "98121" }, client)).Content.ReadAsStringAsync();

        Assert.Contains("98121", answer);
    }

    [Fact]
    public async Task ExcelOfThreeAccountsBecomesNewReport()
    {
        await SignInUserOfNewOrgAsync();

        var answer = await Post("/Docs/ImportExcelDoc", null, Xlsx.Accounts(3), org.Code);

        // The new report's id is taken from the "data" member, whether quoted or not, and its
        // three imported accounts are counted.
        Assert.Equal(3, Accounts(long.Parse(Regex.Match(answer, @"""data"":""?(\d+)", RegexOptions.IgnoreCase).Groups[1].Value)));
    }

    [Fact]
    public async Task FiftyOneAccountsAreRefusedWithoutLicence()
    {
        var id = await NewReportAsync();

        // Fifty-one rows exceed the limit of 50 that the message names, and nothing is stored.
        Assert.Contains("не може бути більше 50", await Post("/Doc/ImportAccounts", id, Xlsx.Accounts(51)));
        Assert.Equal(0, Accounts(id));
    }
}
