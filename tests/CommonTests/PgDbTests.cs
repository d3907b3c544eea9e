using System.Data;
using ComponentsCommon.Interfaces;
using Dapper;

namespace CommonTests;

[Collection("pg")]
public class PgDbTests(PgDatabaseFixture fx)
{
    private readonly IDb _db = fx.Db;

    [Fact]
    public async Task ConnectAsync_OpensTheNamedDatabase()
    {
        Assert.True(_db.ContainsName(nameof(TestConnection.Main)));
        using var con = await _db.ConnectAsync(TestConnection.Main);
        Assert.Equal(fx.DatabaseName, await con.QuerySingleAsync<string>("SELECT current_database()"));
    }

    [Fact]
    public async Task InsertWithReturning_GivesBackTheNewId()
    {
        using var con = await _db.ConnectAsync();
        async Task<long> Insert(string name)
        {
            var param = new DynamicParameters(new { name });
            param.Add("Id", dbType: DbType.Int64, direction: ParameterDirection.Output);
            await con.ExecuteAsync($"INSERT INTO item (name) VALUES ({_db.Param("name")}) {_db.Returning("Id")}", param);
            return param.Get<long>("Id");
        }
        var first = await Insert("a");
        var second = await Insert("b");
        Assert.True(first > 0);
        Assert.Equal(first + 1, second);
        Assert.Equal("b", await con.QuerySingleAsync<string>($"SELECT name FROM item WHERE id = {_db.Param("second")}", new { second }));
    }

    [Fact]
    public async Task WriteTableAsync_CopiesTheRowsIn()
    {
        var table = new DataTable("item");
        table.Columns.Add("name", typeof(string));
        table.Columns.Add("qty", typeof(int));
        table.Rows.Add("copy-1", 5);
        table.Rows.Add("copy-2", 7);
        using var con = await _db.ConnectAsync();
        await _db.WriteTableAsync(con, table);
        Assert.Equal(12, await con.QuerySingleAsync<long>("SELECT sum(qty) FROM item WHERE name LIKE 'copy-%'"));
    }
}
