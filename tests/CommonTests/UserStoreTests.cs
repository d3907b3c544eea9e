using ComponentsCommon.Services.Identity.Models;
using ComponentsCommon.Services.Identity.Store;
using Microsoft.Extensions.Logging.Abstractions;

namespace CommonTests;

[Collection("pg")]
public class UserStoreTests(PgDatabaseFixture fx)
{
    [Fact]
    public async Task CreatesFindsAndAddsUserToRole()
    {
        var store = new CustomUserStore<CustomUser>(NullLogger<CustomUserStore<CustomUser>>.Instance, fx.Db);
        var user = new CustomUser { UserName = "ivan", NormalizedUserName = "IVAN", Name = "Іван", Email = "ivan@example.com", EmailConfirmed = true };

        Assert.True((await store.CreateAsync(user, default)).Succeeded);
        Assert.True(user.Id > 0);

        var found = await store.FindByNameAsync("IVAN", default);
        Assert.Equal(user.Id, found.Id);
        Assert.Equal("Іван", found.Name);
        Assert.True(found.EmailConfirmed);

        await store.AddToRoleAsync(found, "Admin", default);
        Assert.True(await store.IsInRoleAsync(found, "ADMIN", default));
        Assert.Equal(["Admin"], await store.GetRolesAsync(found, default));
        Assert.Single(await store.GetUsersInRoleAsync("ADMIN", default));
    }
}
