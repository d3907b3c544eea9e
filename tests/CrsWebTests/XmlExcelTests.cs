/*
 * Unit tests for schema validation and Excel reading, with no database behind them, plus a round
 * trip on the shared crsdb fixture. File and Import are reused by the round-trip class. That class
 * creates a report, fills it with accounts read from a generated .xlsx and saves it. It then
 * serializes the report, checks it against the XSD, imports it back and compares the accounts.
 */
using System.Text;
using CrsWeb.Models;
using CrsWeb.Models.Doc;
using CrsWeb.Models.Org;
using CrsWeb.Services.CRS;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace CrsWebTests;

/// <summary>XmlService schema rules and the Excel reader, without a database.</summary>
public class XmlExcelTests
{
    /// <summary>
    /// Wraps the bytes as an upload under form field "File" with the given file name, covering the
    /// whole buffer.
    /// </summary>
    public static IFormFile File(byte[] bytes, string name) => new FormFile(new MemoryStream(bytes), 0, bytes.Length, "File", name);

    /// <summary>
    /// The last constructor argument and DocService's third argument are null!. The Excel test also
    /// passes null for db.
    /// </summary>
    public static ImportService Import(ComponentsCommon.Interfaces.IDb db) =>
        new(NullLogger<ImportService>.Instance, new XmlService(), new DocService(db, NullLogger<DocService>.Instance, null!), Options.Create(new AppConfig()), db, null!);

    /// <summary>
    /// Minimal unnamespaced CRS_OECD v2.0 report with one account. The period is inserted verbatim,
    /// so a badly formatted date can be fed in.
    /// </summary>
    private static byte[] Report(string reportingPeriod) => Encoding.UTF8.GetBytes(
        "<?xml version=\"1.0\" encoding=\"utf-8\"?><CRS_OECD version=\"2.0\"><MessageSpec><SendingCompanyIN>12345678</SendingCompanyIN>" +
        $"<TransmittingCountry>UA</TransmittingCountry><ReportingPeriod>{reportingPeriod}</ReportingPeriod></MessageSpec>" +
        "<CrsBody><ReportingGroup><AccountReport><AccountNumber AcctNumberType=\"OECD601\">UA1</AccountNumber>" +
        "<AccountBalance currCode=\"UAH\">10.00</AccountBalance></AccountReport></ReportingGroup></CrsBody></CRS_OECD>");

    [Fact]
    public void XsdAcceptsReportAsSerializedAndRefusesMalformedOnes()
    {
        var xml = new XmlService();

        // A well-formed report gives no entries and is not flagged as international.
        Assert.Empty(xml.ValidateXmlByXSD(Report("2024-12-31"), out var international));
        Assert.False(international);
        // Each failure is matched only by its key with Contains, so other entries may come back
        // alongside it. A dotted date must raise the first XSD error naming ReportingPeriod.
        Assert.Contains(xml.ValidateXmlByXSD(Report("31.12.2024"), out _), e => e.Key.StartsWith("XSD error 1") && e.Value.Contains("ReportingPeriod"));
        Assert.Contains(xml.ValidateXmlByXSD(Encoding.UTF8.GetBytes("<CRS_OECD><Unknown/></CRS_OECD>"), out _), e => e.Key.StartsWith("XSD error"));
        // Truncated XML is expected under the key "XSD check fail: ", while a bare element without
        // an XML declaration is expected under "Encoding: ".
        Assert.Contains(xml.ValidateXmlByXSD(Encoding.UTF8.GetBytes("<CRS_OECD><MessageSpec>"), out _), e => e.Key == "XSD check fail: ");
        Assert.Contains(xml.ValidateXmlByXSD(Encoding.UTF8.GetBytes("<CRS_OECD/>"), out _), e => e.Key == "Encoding: ");
    }

    [Fact]
    public void InternationalReportIsCheckedAgainstCrsSchemaSet()
    {
        // Both replacements are needed so the opening and closing tags match. The default
        // namespace puts every child element in the CRS namespace too, and the test expects this
        // form to be flagged international.
        var report = Encoding.UTF8.GetString(Report("2024-12-31")).Replace("<CRS_OECD ", "<crs:CRS_OECD xmlns:crs=\"urn:oecd:ties:crs:v2\" xmlns=\"urn:oecd:ties:crs:v2\" ").Replace("</CRS_OECD>", "</crs:CRS_OECD>");
        var xml = new XmlService();

        Assert.Empty(xml.ValidateXmlByXSD(Encoding.UTF8.GetBytes(report), out var international));
        Assert.True(international);
        // Replacing the period with "x" must produce errors, showing that this schema set really
        // checks the namespaced document.
        Assert.NotEmpty(xml.ValidateXmlByXSD(Encoding.UTF8.GetBytes(report.Replace("2024-12-31", "x")), out _));
    }

    [Fact]
    public void ExcelOfTwoAccountsIsReadThroughTheReader()
    {
        // 12345678 is passed as the sender identifier and reappears in the DocRefId prefix checked
        // below.
        var result = Import(null!).GetAccountsFromFile(new DocExcelImport { File = File(Xlsx.Accounts(2), "accounts.xlsx") }, "12345678");

        // On failure the joined errors become the assertion message.
        Assert.True(result.IsSuccess, string.Join("; ", result.Errors));
        Assert.Equal(["Petrenko1", "Petrenko2"], result.Value.Select(a => a.Individual.Name[0].LastName.Value));
        Assert.Equal(1000.50m, result.Value[0].AccountBalance.Value);
        Assert.StartsWith("UA-12345678-", result.Value[1].DocSpec.DocRefId);
    }
}

/// <summary>A report is exported from behind the licence check, validated against the XSD and imported back.</summary>
[Collection("crsdb")]
public class XmlRoundTripTests(CrsDatabaseFixture fixture)
{
    [Fact]
    public async Task ExportedXmlPassesXsdAndImportsIntoNewReportWithSameAccounts()
    {
        var docs = new DocService(fixture.Db, NullLogger<DocService>.Instance, null!);
        var import = XmlExcelTests.Import(fixture.Db);
        // A random Code keeps the rows of repeated runs apart in the shared database.
        var org = new OrgModel
        {
            Code = Random.Shared.NextInt64(1, long.MaxValue), Edrpou = "12345678", Dept = "12345678", Residency = "UA", Contacts = "Contact",
            Names = [new OrgName { Name = "Test Bank", Type = "OECD207" }], IdentNums = [],
            Addresses = [new Address { Type = "OECD304", Country = "UA", City = "Kyiv", Street = "Khreshchatyk", Building = "1" }]
        };
        // The report is created for the previous calendar year.
        var report = (await docs.CreateNewReportModelAsync("editor", org, org.Edrpou, DateTime.Now.Year - 1)).Value;
        // Three accounts from the generated workbook replace those of the first report section,
        // read with the organisation's Dept as sender identifier.
        report.ReportInfos[0].AccountReports = import.GetAccountsFromFile(new DocExcelImport { File = XmlExcelTests.File(Xlsx.Accounts(3), "a.xlsx") }, org.Dept).Value;
        Assert.True((await docs.AddReportDataAsync(report)).IsSuccess);

        // The report is read back from the database, so the XML is built from what was stored.
        var saved = (await docs.GetReportDataAsync(report.Id, true)).Value;
        var xml = docs.SerializeCrsRep(docs.ProcessConvertReportDataModelToXml(saved));
        Assert.Empty(new XmlService().ValidateXmlByXSD(xml, out _));

        var mainOrg = new BratavexContextOrg { Code = org.Code, Edrpou = org.Edrpou, OrgsPFU = [] };
        // The serialized bytes are uploaded under the saved report's XmlName.
        var imported = await import.GetCrsReportFromFile(new DocXmlImport { File = XmlExcelTests.File(xml, saved.XmlName) }, mainOrg, "editor");
        Assert.True(imported.IsSuccess, string.Join("; ", imported.Errors));
        Assert.True((await docs.AddReportDataAsync(imported.Value)).IsSuccess);

        var again = (await docs.GetReportDataAsync(imported.Value.Id, true)).Value;
        // Importing must create a new report, not overwrite the exported one.
        Assert.NotEqual(report.Id, again.Id);
        // Accounts are compared in order by number, first TIN and balance.
        Assert.Equal(saved.ReportInfos[0].AccountReports.Select(a => (a.AccountNumber.Value, a.Individual.Tin[0].Value, a.AccountBalance.Value)),
            again.ReportInfos[0].AccountReports.Select(a => (a.AccountNumber.Value, a.Individual.Tin[0].Value, a.AccountBalance.Value)));
    }
}
