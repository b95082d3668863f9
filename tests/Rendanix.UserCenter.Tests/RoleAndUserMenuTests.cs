/*
 * Integration tests that drive the role and favourite-menu endpoints through HTTP and check the
 * results both in the responses and directly in the database. Menus are inserted straight into the
 * database, while roles are created through the API and then looked up by name, so names carry a
 * random tag to stay unique in the shared database. Role tests compare the super administrator
 * client with clients holding a non-super-admin token, and some tests seed cache keys beforehand
 * to prove that grants remove them.
 */
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.Caching;
using Rendanix.Enums;
using Rendanix.Model;
using Rendanix.UserCenter.DataEntity;
using SqlSugar;
using Xunit;
using Menu = Rendanix.UserCenter.DataEntity.Menu;
using Role = Rendanix.UserCenter.DataEntity.Role;

namespace Rendanix.UserCenter.Tests;

[Collection(AppCollection.Name)]
public class RoleAndUserMenuTests(UserCenterApp app)
{
    private readonly HttpClient _client = app.Client();
    private ISqlSugarClient Db => app.Db;
    private ICacheService Cache => app.Services.GetRequiredService<ICacheService>();
    /// <summary>
    /// Takes the first 10 hex characters of a GUID, so each call yields a fresh suffix for names
    /// that must not collide with other tests' rows.
    /// </summary>
    private static string Tag() => Guid.NewGuid().ToString("N")[..10];
    /// <summary>
    /// Random id in [1,000,000, 1,000,000,000,000), used for users, orgs and ids that must not
    /// exist.
    /// </summary>
    private static long NewId() => Random.Shared.NextInt64(1_000_000, 1_000_000_000_000);
    /// <summary>
    /// Accepts an array of bare numbers or of objects with an "id" property, and sorts ascending so
    /// assertions do not depend on the order the API returns.
    /// </summary>
    private static long[] Ids(JsonElement e) => e.EnumerateArray().Select(x => x.ValueKind == JsonValueKind.Number ? x.GetInt64() : x.GetProperty("id").GetInt64()).Order().ToArray();

    private long Menu(long parentId = 0, string title = "menu")
    {
        // Inserted directly rather than through the API; the name is tagged for uniqueness and
        // Path is "/" + title, which UserMenusCarryEachMenusData checks.
        var menu = new Menu { ParentId = parentId, Name = "m" + Tag(), Title = title, Path = "/" + title };
        Db.Insertable(menu).ExecuteCommand();
        return menu.Id;
    }

    /// <summary>
    /// Returns the child of a fresh top-level menu, since AddGrantsTheMenusBelowTheTopLevel shows
    /// that top-level ids are dropped from a role's menus.
    /// </summary>
    private long ChildMenu() => Menu(Menu());

    private async Task<long> AddRole(string name, long menu, HttpClient client = null, string code = null)
    {
        // The code defaults to the name, and the role id is read back by name with Single, so the
        // name must be unique.
        Assert.True((await (client ?? _client).Post("/api/role/add", new { name, code = code ?? name, menuIds = new[] { menu } })).GetBoolean());
        return Db.Queryable<Role>().Where(r => r.Name == name).ToList().Single().Id;
    }

    /// <summary>
    /// SingleOrDefault, so it gives null once the role no longer matches the default query.
    /// </summary>
    private Role Role(long id) => Db.Queryable<Role>().Where(r => r.Id == id).ToList().SingleOrDefault();
    private async Task<long[]> OwnMenus(long id) => Ids(await _client.Get($"/api/role/own-menus?id={id}"));
    private async Task<long[]> OwnOrgs(long id) => Ids(await _client.Get($"/api/role/own-org-list?id={id}"));

    [Fact]
    public async Task PageAndListShowANonSuperAdminOnlyItsOwnRoles()
    {
        var tag = Tag();
        var userId = NewId();
        // Account type 1 rather than the default 2, so this client is not the super administrator.
        var own = app.Client(UserCenterApp.Token(userId, 1, account: "r" + tag));
        var mine = await AddRole(tag + "mine", ChildMenu(), own);
        var other = await AddRole(tag + "other", ChildMenu());
        var held = await AddRole(tag + "held", ChildMenu());
        // The role is linked to the user directly, so the user holds it without having created it.
        Db.Insertable(new UserRole { UserId = userId, RoleId = held }).ExecuteCommand();
        // The page shows the non-super-admin only the role it created, not the one it holds or
        // anyone else's.
        Assert.Equal([mine], Ids((await own.Get($"/api/role/page?name={tag}")).GetProperty("items")));
        // The super administrator sees all three roles with the tag.
        Assert.Equal(3, (await _client.Get($"/api/role/page?name={tag}")).GetProperty("totalCount").GetInt32());
        // Unlike the page, the list also includes roles the user holds through UserRole.
        var list = Ids(await own.Get("/api/role/list"));
        Assert.Contains(mine, list);
        Assert.Contains(held, list);
        Assert.DoesNotContain(other, list);
    }

    [Fact]
    public async Task AddGrantsTheMenusBelowTheTopLevel()
    {
        var name = "add" + Tag();
        var top = Menu();
        var child = Menu(top);
        Assert.True((await _client.Post("/api/role/add", new { name, code = name, menuIds = new[] { top, child } })).GetBoolean());
        // Of the two granted ids, only the child survives.
        Assert.Equal([child], await OwnMenus(Db.Queryable<Role>().Where(r => r.Name == name).ToList().Single().Id));
        // A role with no menuIds is still accepted.
        Assert.True((await _client.Post("/api/role/add", new { name = "add" + Tag(), code = "none" })).GetBoolean());
        // Reusing an existing role name is refused with D9000.
        Assert.Equal("D9000", (await _client.Post("/api/role/add", new { name, code = name, menuIds = new[] { child } })).Code());
    }

    [Fact]
    public async Task UpdateChangesTheRoleAndReplacesOrClearsItsMenusButNotItsDataScope()
    {
        var name = "upd" + Tag();
        var id = await AddRole(name, ChildMenu());
        var menu = ChildMenu();
        // Data scope 3 is set first; the assertion below reads it back as DataScope.ORG after the
        // update.
        Assert.True((await _client.Post("/api/role/grant-data-scope", new { id, dataScope = 3 })).GetBoolean());
        Assert.True((await _client.Post("/api/role/update", new { id, name = name + "x", code = name, orderNo = 7, menuIds = new[] { menu } })).GetBoolean());
        var role = Role(id);
        // The update body carries no data scope, yet the role keeps ORG.
        Assert.Equal((name + "x", 7, DataScope.ORG), (role.Name, role.OrderNo, role.DataScope));
        Assert.Equal([menu], await OwnMenus(id));
        // An empty menuIds array clears the role's menus instead of being ignored.
        Assert.True((await _client.Post("/api/role/update", new { id, name = name + "x", code = name, menuIds = Array.Empty<long>() })).GetBoolean());
        Assert.Empty(await OwnMenus(id));
    }

    [Fact]
    public async Task DeleteRefusesProtectedMissingAndHeldRolesAndDropsTheLinks()
    {
        // The code "sys_admin" makes the role protected from deletion (D5002).
        var admin = await AddRole("adm" + Tag(), ChildMenu(), code: "sys_admin");
        Assert.Equal("D5002", (await _client.Post("/api/role/delete", new { id = admin })).Code());
        Assert.Equal("D5000", (await _client.Post("/api/role/delete", new { id = NewId() })).Code());
        var held = await AddRole("held" + Tag(), ChildMenu());
        Db.Insertable(new UserRole { UserId = NewId(), RoleId = held }).ExecuteCommand();
        // A role held by any user is refused (D5008) and stays in place.
        Assert.Equal("D5008", (await _client.Post("/api/role/delete", new { id = held })).Code());
        Assert.NotNull(Role(held));

        var id = await AddRole("del" + Tag(), ChildMenu());
        // Data scope 5 with an org id creates an org link, so the delete can be shown to drop it.
        Assert.True((await _client.Post("/api/role/grant-data-scope", new { id, dataScope = 5, orgIds = new[] { NewId() } })).GetBoolean());
        Assert.True((await _client.Post("/api/role/delete", new { id })).GetBoolean());
        // ClearFilter removes global query filters, so no row here means the role row is really
        // gone.
        Assert.False(Db.Queryable<Role>().ClearFilter().Where(r => r.Id == id).Any());
        Assert.Empty(await OwnMenus(id));
        Assert.Empty(await OwnOrgs(id));
    }

    [Fact]
    public async Task GrantMenuReplacesTheRoleMenusAndClearsButtonCaches()
    {
        var id = await AddRole("gm" + Tag(), ChildMenu());
        var menus = new[] { ChildMenu(), ChildMenu() }.Order().ToArray();
        // The key belongs to an arbitrary user who does not hold this role, so the grant clears
        // button caches beyond the role's holders.
        var key = $"sys_user_button:{NewId()}:x";
        Cache.Set(key, "perm");
        Assert.True((await _client.Post("/api/role/grant-menu", new { id, menuIds = menus })).GetBoolean());
        Assert.Equal(menus, await OwnMenus(id));
        Assert.False(Cache.ExistKey(key));
    }

    [Fact]
    public async Task GrantDataScopeKeepsANonSuperAdminWithinItsOrganisations()
    {
        var org = NewId();
        var holder = NewId();
        var own = app.Client(UserCenterApp.Token(NewId(), 1, orgId: org, account: "g" + Tag()));
        var id = await AddRole("ds" + Tag(), ChildMenu(), own);
        // A non-super-admin is refused data scope 1 and, on the next line, scope 5 with an org
        // outside its own (both D5014).
        Assert.Equal("D5014", (await own.Post("/api/role/grant-data-scope", new { id, dataScope = 1 })).Code());
        Assert.Equal("D5014", (await own.Post("/api/role/grant-data-scope", new { id, dataScope = 5, orgIds = new[] { NewId() } })).Code());
        Db.Insertable(new UserRole { UserId = holder, RoleId = id }).ExecuteCommand();
        // Placeholder org cache for a holder of the role, which the successful grant must remove.
        Cache.Set($"sys_user_org:{holder}", new List<long> { 1 });
        Assert.True((await own.Post("/api/role/grant-data-scope", new { id, dataScope = 5, orgIds = new[] { org } })).GetBoolean());
        // Data scope 5 is stored as DataScope.UserDefine.
        Assert.Equal(DataScope.UserDefine, Role(id).DataScope);
        Assert.Equal([org], await OwnOrgs(id));
        Assert.False(Cache.ExistKey($"sys_user_org:{holder}"));
        // Switching to scope 3 drops the role's org links even though orgIds is sent again.
        Assert.True((await own.Post("/api/role/grant-data-scope", new { id, dataScope = 3, orgIds = new[] { org } })).GetBoolean());
        Assert.Empty(await OwnOrgs(id));
    }

    [Fact]
    public async Task SetStatusChangesTheStatusAndRefusesUndefinedOnes()
    {
        var id = await AddRole("st" + Tag(), ChildMenu());
        // Status 2 maps to BaseStatus.Disable; 9 is not a defined status and gives D5020.
        Assert.True((await _client.Post("/api/role/set-status", new { id, status = 2 })).GetBoolean());
        Assert.Equal(BaseStatus.Disable, Role(id).Status);
        Assert.Equal("D5020", (await _client.Post("/api/role/set-status", new { id, status = 9 })).Code());
    }

    private async Task<long[]> UserMenuIds(long userId) => Ids(await _client.Get($"/api/user-menu/user-menu-ids?userId={userId}"));

    [Fact]
    public async Task AddUserMenusReplacesTheFavouritesAndNeedsMenus()
    {
        var userId = NewId();
        var menu = Menu();
        Assert.True((await _client.Post("/api/user-menu/add", new { userId, menuIds = new[] { Menu() } })).GetBoolean());
        // The second add replaces the first favourite rather than appending.
        Assert.True((await _client.Post("/api/user-menu/add", new { userId, menuIds = new[] { menu } })).GetBoolean());
        Assert.Equal([menu], await UserMenuIds(userId));
        // An empty menu list is answered with false.
        Assert.False((await _client.Post("/api/user-menu/add", new { userId, menuIds = Array.Empty<long>() })).GetBoolean());
    }

    [Fact]
    public async Task UserMenusCarryEachMenusData()
    {
        var userId = NewId();
        var title = "fav" + Tag();
        var menu = Menu(title: title);
        await _client.Post("/api/user-menu/add", new { userId, menuIds = new[] { menu } });
        var item = Assert.Single((await _client.Get($"/api/user-menu/user-menus?userId={userId}")).EnumerateArray());
        // Each favourite carries the id, title and path stored for the menu.
        Assert.Equal((menu, title, "/" + title), (item.GetProperty("id").GetInt64(), item.GetProperty("title").GetString(), item.GetProperty("path").GetString()));
    }

    [Fact]
    public async Task DeleteRemovesTheGivenFavouritesAndDeleteByUserIdAllOfThem()
    {
        var userId = NewId();
        var menus = new[] { Menu(), Menu(), Menu() }.Order().ToArray();
        var otherUser = NewId();
        await _client.Post("/api/user-menu/add", new { userId, menuIds = menus });
        await _client.Post("/api/user-menu/add", new { userId = otherUser, menuIds = menus });
        Assert.True((await _client.Post("/api/user-menu/delete", new { userId, menuIds = new[] { menus[0] } })).GetBoolean());
        // The sorted input makes menus[1..] the expected remainder after deleting menus[0].
        Assert.Equal(menus[1..], await UserMenuIds(userId));
        Assert.True((await _client.Delete($"/api/user-menu/delete-by-user-id?userId={userId}")).GetBoolean());
        Assert.Empty(await UserMenuIds(userId));
        // Deleting by user id leaves the other user's favourites, which share the same menus,
        // untouched.
        Assert.Equal(menus, await UserMenuIds(otherUser));
    }
}
