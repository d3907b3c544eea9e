using CrsWeb.Data;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;

namespace CrsWebTests;

[Collection("crsdb")]
public class DBConvertTests(CrsDatabaseFixture fixture)
{
    [Fact]
    public async Task FreshDatabaseRecordsVersionAndSecondRunAppliesNothing()
    {
        const string state = "SELECT (SELECT COUNT(*) FROM appversion) || '/' || (SELECT COUNT(*) FROM hbform) || '/' || (SELECT MAX(build) FROM appversion)";
        string before;
        using (var con = await fixture.Db.ConnectAsync()) before = await con.ExecuteScalarAsync<string>(state);
        Assert.Matches(@"^1/\d+/\d+$", before);

        var again = await new DBConvert(NullLogger<DBConvert>.Instance, fixture.Db, new ConfigurationBuilder().Build()).Convert();

        Assert.True(again.IsSuccess);
        using (var con = await fixture.Db.ConnectAsync()) Assert.Equal(before, await con.ExecuteScalarAsync<string>(state));
    }
}
