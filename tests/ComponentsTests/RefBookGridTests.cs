using System.Security.Claims;
using Ardalis.Result;
using Components;
using Components.Controllers;
using Components.HtmlHelpers;
using Components.Services;
using ComponentsCommon.Services.RefBook;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;

namespace ComponentsTests;

public class RefBookGridTests
{
    // Store with one dictionary; records the window, sorts and filters it is asked for.
    private class Store : IRefBookStore
    {
        public int? RowStart, RowEnd;
        public List<ZSprSort> Sorts;
        public List<ZSprFilterOperationList> Filters;
        public long? User;

        private readonly ZvitSprDesc _desc = new()
        {
            IdDictionary = 5, PrimaryKeyField = "ID",
            FieldList = [new ZvitSprField { Name = "NAME", Caption = "Назва", VisibleInGrid = true }, new ZvitSprField { Name = "CODE", Caption = "Код", VisibleInGrid = true }]
        };

        public ZvitSprDesc GetZvitSprDescById(int sprId) => sprId == 5 ? _desc : null;
        public Task<IDictionary<string, Type>> GetSprTableSchemaAsync(ZvitSprDesc desc)
            => Task.FromResult<IDictionary<string, Type>>(new Dictionary<string, Type> { ["ID"] = typeof(long), ["NAME"] = typeof(string), ["CODE"] = typeof(int) });
        public Task<Tuple<IList<IDictionary<string, object>>, int?>> GetSprAsync(int dicId, int? rowStart, int? rowEnd, List<ZSprSort> sort,
            List<ZSprFilterOperationList> filters, long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null, bool preferRows = false)
        {
            (RowStart, RowEnd, Sorts, Filters, User) = (rowStart, rowEnd, sort, filters, idUser);
            IList<IDictionary<string, object>> rows = [new Dictionary<string, object> { ["ID"] = 21L, ["NAME"] = "abc", ["CODE"] = 1 }];
            return Task.FromResult(Tuple.Create(rows, (int?)57));
        }

        public List<ZvitSprDesc> GetZviSprDescList() => throw new NotImplementedException();
        public ZvitSprDesc GetZvitSprDescByName(string name) => throw new NotImplementedException();
        public Task<Tuple<IList<IDictionary<string, object>>, int?>> GetSprAsync(int dicId, int? rowStart, int? rowEnd, List<ZSprSort> sort, ZSprFilterOperationList filter, long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null, bool preferRows = false) => throw new NotImplementedException();
        public Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, ZSprFilterOperationList filter, List<ZSprSort> sort = null, long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null) => throw new NotImplementedException();
        public Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, List<ZSprFilterItem> filterItems, List<ZSprSort> sort = null, long? idUser = null, long? idOrg = null, DateTime? dbegin = null, DateTime? dend = null) => throw new NotImplementedException();
        public Task<IList<IDictionary<string, object>>> GetSprAsync(int dicId, bool cache = false) => throw new NotImplementedException();
        public Task<object> GetSprValueAsync(string tableName, string keyName, string keyValue, string valueName) => throw new NotImplementedException();
        public Task<Result<IDictionary<string, object>>> InsertRowAsync(int dictId, IDictionary<string, object> row, long idUser, long idOrg) => throw new NotImplementedException();
        public Task<Result<IDictionary<string, object>>> UpdateRowAsync(long code, int dictId, IDictionary<string, object> row, long idUser, long idOrg) => throw new NotImplementedException();
        public Task<Result> DeleteRowAsync(long code, int dictId, long idUser, long idOrg) => throw new NotImplementedException();
        public Task InsertPrefRowAsync(long idUser, int sprId, string num) => throw new NotImplementedException();
        public Task DeletePrefRowAsync(long idUser, int sprId, string num) => throw new NotImplementedException();
        public Task DeletePrefRowFromAllAsync(int sprId, string num) => throw new NotImplementedException();
    }

    private static RefBookController Controller(Store store, bool signedIn = true) =>
        new(NullLogger<RefBookController>.Instance, store, new DefaultContextService(), Options.Create(new ComponentsConfig()))
        {
            ControllerContext = new ControllerContext
            {
                HttpContext = new DefaultHttpContext
                {
                    User = new ClaimsPrincipal(signedIn ? new ClaimsIdentity([new Claim(ClaimTypes.NameIdentifier, "7")], "test") : new ClaimsIdentity())
                }
            }
        };

    private static DataTablesRequest Request() => new()
    {
        draw = 3, start = 20, length = 10,
        search = new DataTablesSearch { value = "ab" },
        columns = [new DataTablesRequestColumn { name = "NAME", searchable = true, orderable = true }, new DataTablesRequestColumn { name = "CODE", searchable = true, orderable = true }],
        order = [new DataTablesOrder { column = 1, dir = DataTablesOrdering.desc }]
    };

    [Fact]
    public async Task PageIsReadForTheRequestedWindowAndOrder()
    {
        var store = new Store();

        var result = (JsonResult)await Controller(store).GetHbTab(5, Request(), null);

        var answer = Assert.IsType<DataTablesResponse>(result.Value);
        Assert.Equal((3, 57, 57), (answer.draw, answer.recordsTotal, answer.recordsFiltered));
        Assert.Single((IEnumerable<IDictionary<string, object>>)answer.data);
        Assert.Equal((20, 30, 7L), (store.RowStart, store.RowEnd, store.User));
        var sort = Assert.Single(store.Sorts);
        Assert.Equal(("CODE", ZSprSortDirection.Desc), (sort.Column, sort.Direction));
        // The table-wide search looks only in text columns.
        var search = Assert.Single(Assert.Single(Assert.Single(store.Filters)).Items);
        Assert.Equal(("NAME", OperType.Like, (object)"ab"), (search.Column, search.Operation, search.Value));
    }

    [Fact]
    public async Task AnonymousUserGetsEmptyPage()
    {
        var store = new Store();

        var result = (JsonResult)await Controller(store, signedIn: false).GetHbTab(5, Request(), null);

        var answer = Assert.IsType<DataTablesResponse>(result.Value);
        Assert.Equal((3, 0), (answer.draw, answer.recordsTotal));
        Assert.Null(store.RowStart);
    }
}
