using CrsWeb.Models.Doc;
using CrsWeb.Models.Org;
using CrsWeb.Services.CRS;
using Microsoft.Extensions.Logging.Abstractions;

namespace CrsWebTests;

/// <summary>
/// A report is created, saved and read back through DocService, then checked by CheckAsync.
/// </summary>
[Collection("crsdb")]
public class DocServiceCheckTests(CrsDatabaseFixture fixture)
{
    private const string Edrpou = "12345678";
    private readonly DocService _service = new(fixture.Db, NullLogger<DocService>.Instance, null!);

    private async Task<CrsReportDataModel> NewReportAsync(int year)
    {
        var org = new OrgModel
        {
            Code = Random.Shared.NextInt64(1, long.MaxValue),
            Edrpou = Edrpou,
            Dept = Edrpou,
            Residency = "UA",
            Contacts = "Contact person",
            Names = [new OrgName { Name = "Test Bank", Type = "OECD207" }],
            Addresses = [new Address { Type = "OECD304", Country = "UA", City = "Kyiv", Street = "Khreshchatyk", Building = "1" }],
            IdentNums = []
        };
        var result = await _service.CreateNewReportModelAsync("editor", org, Edrpou, year);
        Assert.True(result.IsSuccess, string.Join("; ", result.Errors));
        var report = result.Value;
        report.ReportInfos[0].ReportingFI.DocSpec.DocTypeIndic = CrsDocTypeIndic.OECD1;
        report.ReportInfos[0].AccountReports = [];
        return report;
    }

    private static Person NewPerson(string tin) => new()
    {
        ResCountryCode = [CrsCountryCode.UA],
        Tin = [new Tin { Value = tin, IssuedBy = CrsCountryCode.UA }],
        Name = [new Name { NameType = CrsNameType.OECD202, FirstName = new Name_FirstName { Value = "Ivan" }, LastName = new Name_LastName { Value = "Petrenko" } }],
        Address = [new CrsRepAddress { CountryCode = CrsCountryCode.UA, LegalAddressTypeValue = CrsLegalAddressType.OECD302, AddressFree = "Kyiv, Khreshchatyk 1" }],
        BirthInfo = new BirthInfo { BirthDate = new DateTime(1980, 5, 1) }
    };

    private static CrsAccountReportDataModel NewAccount(Person holder) => new()
    {
        DocSpec = new DocSpec { DocTypeIndic = CrsDocTypeIndic.OECD1, DocRefId = $"UA-{Edrpou}-{Guid.NewGuid().ToString().ToUpper()}" },
        AccountNumber = new AccountNumber { Value = "UA213223130000026007233566001", AcctNumberTypeValue = CrsAcctNumberType.OECD601 },
        AccountBalance = new Amount { Value = 1000m, CurrCodeValue = CrsCurrCode.UAH },
        Individual = holder,
        ControllingPerson = [],
        Payment = []
    };

    private async Task<List<ProtocolError>> SaveAndCheckAsync(CrsReportDataModel report)
    {
        Assert.True((await _service.AddReportDataAsync(report)).IsSuccess);
        var check = await _service.CheckAsync(report.Id);
        Assert.True(check.IsSuccess, string.Join("; ", check.Errors));
        return check.Value.ToList();
    }

    [Fact]
    public async Task SavedReportWithValidAccountHasNoErrors()
    {
        var report = await NewReportAsync(DateTime.Now.Year - 1);
        report.ReportInfos[0].AccountReports.Add(NewAccount(NewPerson("1234567890")));

        var errors = await SaveAndCheckAsync(report);

        Assert.DoesNotContain(errors, e => e.Type == ProtocolErrorType.Error || e.ErrorCode == "98109");
    }

    [Fact]
    public async Task ReportForYearBefore2023GivesError98002()
    {
        var errors = await SaveAndCheckAsync(await NewReportAsync(2022));

        Assert.Contains(errors, e => e.Type == ProtocolErrorType.Error && e.ErrorCode == "98002");
    }

    [Fact]
    public async Task TinNotMatchingUkrainianStructureGivesWarning98109()
    {
        var report = await NewReportAsync(DateTime.Now.Year - 1);
        report.ReportInfos[0].AccountReports.Add(NewAccount(NewPerson("12345")));

        var errors = await SaveAndCheckAsync(report);

        Assert.Contains(errors, e => e.Type == ProtocolErrorType.Warning && e.ErrorCode == "98109");
    }

    [Fact]
    public async Task ControllingPersonOfOrganisationCrs102GivesError60005()
    {
        var report = await NewReportAsync(DateTime.Now.Year - 1);
        var account = NewAccount(null!);
        account.IsJur = true;
        account.AcctHolderType = CrsAcctHolderType.CRS102;
        account.Organisation = new Organisation
        {
            ResCountryCode = [CrsCountryCode.UA],
            In = [new InType { Value = "87654321", IssuedBy = CrsCountryCode.UA, INType = "TIN" }],
            Name = [new OrganisationName { Value = "Holder LLC" }],
            Address = [new CrsRepAddress { CountryCode = CrsCountryCode.UA, AddressFree = "Kyiv, Khreshchatyk 2" }]
        };
        account.ControllingPerson = [new ControllingPerson { CtrlgPersonTypeValue = CrsCtrlgPersonType.CRS801, Individual = NewPerson("1234567890") }];
        report.ReportInfos[0].AccountReports.Add(account);

        var errors = await SaveAndCheckAsync(report);

        Assert.Contains(errors, e => e.Type == ProtocolErrorType.Error && e.ErrorCode == "60005");
    }
}
