using System.Net;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.Caching;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Service;
using SqlSugar;
using Xunit;

namespace Rendanix.UserCenter.Tests;

/// <summary>
/// Shares the app, database and cache with the other classes in the collection. Names and codes go
/// through U so they stay unique.
/// </summary>
[Collection(AppCollection.Name)]
public class PositionRoleAndMenuTests(UserCenterApp app)
{
    private readonly HttpClient _c = app.Client();
    /// <summary>
    /// A high random start keeps U's values unique across runs. A fresh counter value also serves
    /// as a user id that has no roles.
    /// </summary>
    private static int _n = Random.Shared.Next(10_000_000, 80_000_000);
    /// <summary>
    /// If the counter stood at 10000000, U("role") gives "role10000001".
    /// </summary>
    private static string U(string p) => p + Interlocked.Increment(ref _n);
    private ISqlSugarClient Db => app.Db;
    private ICacheService Cache => app.Services.GetRequiredService<ICacheService>();
    /// <summary>
    /// Inserts straight into the database, bypassing the API. Callers read Id from the returned
    /// object, so the key must be set on it once ExecuteCommand returns.
    /// </summary>
    private T Ins<T>(T e) where T : class, new() { Db.Insertable(e).ExecuteCommand(); return e; }
    private static long[] Ids(JsonElement a, string p) => a.EnumerateArray().Select(x => x.GetProperty(p).GetInt64()).ToArray();
    private long Role() => Ins(new Role { Name = U("role"), Code = U("rc") }).Id;
    private Organization Org(long parent = 0) => Ins(new Organization { Name = U("org"), Code = U("oc"), ParentId = parent });
    private Position Pos() => Ins(new Position { Name = U("pos"), Code = U("pc") });
    private Task<JsonElement> Set(long org, long pos, params long[] roles) => _c.Post("/api/position-role/set", new { orgId = org, positionId = pos, roleIds = roles });
    private Task<JsonElement> Add(long parent, int type, string title, string perm = null, string name = null) =>
        _c.Post("/api/menu/add", new { parentId = parent, type, title, permission = perm, name });
    /// <summary>
    /// Add returns only a flag, so the id is found by title, which U keeps unique.
    /// </summary>
    private async Task<long> Menu(long parent, int type, string title, string perm = null, string name = null)
    {
        Assert.True((await Add(parent, type, title, perm, name)).GetBoolean());
        return Db.Queryable<Menu>().Where(m => m.Title == title).ToList()[0].Id;
    }
    /// <summary>
    /// A userId of 0 sends an empty token, and the menu tests expect that caller to see every menu
    /// and button perm of the app. AppType names the app.
    /// </summary>
    private HttpClient As(long userId, string appType, long orgId = 0)
    {
        var c = app.Client(userId == 0 ? "" : UserCenterApp.Token(userId, 0, orgId: orgId, account: U("u")));
        c.DefaultRequestHeaders.Add("AppType", appType);
        return c;
    }
    /// <summary>
    /// Creates a user whose single new role grants exactly the given menus, with no org or
    /// position.
    /// </summary>
    private long Granted(params long[] menus)
    {
        var uid = Ins(new User { Account = U("acc") }).Id;
        var role = Role();
        Ins(new UserRole { UserId = uid, RoleId = role });
        foreach (var m in menus) Ins(new RoleMenu { RoleId = role, MenuId = m });
        return uid;
    }

    [Fact]
    public async Task SeedRowsArePresent()
    {
        var rows = await _c.Get("/api/position-role/list?orgId=1300000000102");
        Assert.Equal(new long[] { 1300000000106, 1300000000108 }, Ids(rows, "positionId"));
        Assert.All(Ids(rows, "roleId"), r => Assert.Equal(1300000000101, r));
    }

    [Fact]
    public async Task SetReplacesRolesListsThemAndClearsTheUsersButtonCache()
    {
        var (org, pos) = (Org(), Pos());
        long r1 = Role(), r2 = Role(), r3 = Role();
        var uid = Ins(new UserExtOrganization { UserId = Ins(new User { Account = U("acc") }).Id, OrgId = org.Id, PositionId = pos.Id }).UserId;
        Assert.True((await Set(org.Id, pos.Id, r1, r2)).GetBoolean());
        Cache.Set($"sys_user_button:{uid}:web", new List<string> { "a:b" });
        // Replacing r1, r2 with r2, r3 drops the button cache of a user holding this org and
        // position.
        Assert.True((await Set(org.Id, pos.Id, r2, r3)).GetBoolean());
        Assert.False(Cache.ExistKey($"sys_user_button:{uid}:web"));
        var (emptied, emptiedPos) = (Org(), Pos());
        Ins(new UserExtOrganization { UserId = uid, OrgId = emptied.Id, PositionId = emptiedPos.Id });
        Assert.True((await Set(emptied.Id, emptiedPos.Id, r1)).GetBoolean());
        Cache.Set($"sys_user_button:{uid}:web", new List<string> { "a:b" });
        // Clearing every role drops the cache too.
        Assert.True((await Set(emptied.Id, emptiedPos.Id)).GetBoolean());
        Assert.False(Cache.ExistKey($"sys_user_button:{uid}:web"));

        Assert.Equal(new[] { r2, r3 }, Ids(await _c.Get($"/api/position-role/list?name={pos.Name}"), "roleId"));
        // Code matching ignores case.
        Assert.Equal(new[] { r2, r3 }, Ids(await _c.Get($"/api/position-role/list?code={pos.Code.ToUpper()}"), "roleId"));
        // There is one group per org and position, with its roles nested.
        var grouped = await _c.Get($"/api/position-role/positions?code={pos.Code}");
        Assert.Equal(1, grouped.GetArrayLength());
        Assert.Equal(org.Name, grouped[0].GetProperty("orgName").GetString());
        Assert.Equal(pos.Name, grouped[0].GetProperty("positionName").GetString());
        Assert.Equal(new[] { r2, r3 }, Ids(grouped[0].GetProperty("roles"), "id"));
        Assert.NotNull(grouped[0].GetProperty("roles")[0].GetProperty("code").GetString());
        Assert.Equal(r2, (await _c.Get($"/api/position-role/get?orgId={org.Id}&positionId={pos.Id}")).GetProperty("roleId").GetInt64());
        var page = await _c.Post("/api/position-role/page?pageSize=1000", new { });
        Assert.Contains(r3, Ids(page.GetProperty("items"), "roleId"));
        // Duplicates are kept: the one linked user comes back twice.
        Assert.Equal(new[] { uid, uid }, (await _c.Get($"/api/position-role/user-ids?orgId={org.Id}&positionId={pos.Id}")).EnumerateArray().Select(x => x.GetInt64()));

        Cache.Set($"sys_user_button:{uid}:web", new List<string> { "a:b" });
        // Deleting the pair's roles also drops the holder's cache.
        Assert.True((await _c.Delete($"/api/position-role/delete?orgId={org.Id}&positionId={pos.Id}")).GetBoolean());
        Assert.False(Cache.ExistKey($"sys_user_button:{uid}:web"));
        Assert.Equal(0, (await _c.Get($"/api/position-role/list?name={pos.Name}")).GetArrayLength());
    }

    [Fact]
    public async Task CascaderIsTheOrgTreeWithItsPositions()
    {
        var top = Org();
        var child = Org(top.Id);
        var (p1, p2) = (Pos(), Pos());
        // A position appears under the org where it got roles, so p1 sits at top and p2 only under
        // child.
        await Set(top.Id, p1.Id, Role(), Role());
        await Set(child.Id, p2.Id, Role());
        var tree = await _c.Get($"/api/position-role/cascader?id={top.Id}");
        Assert.Equal(top.Id, tree[0].GetProperty("id").GetInt64());
        Assert.Equal(new[] { p1.Id }, Ids(tree[0].GetProperty("positions"), "id"));
        Assert.Equal(child.Id, tree[0].GetProperty("children")[0].GetProperty("id").GetInt64());
    }

    [Fact]
    public async Task CurrentOrgOwnRoleIdsComeFromTheUsersOrgAndPosition()
    {
        var (org, pos) = (Org(), Pos());
        var r = Role();
        await Set(org.Id, pos.Id, r);
        // The same position at another org has a different role, which must stay out of the
        // result.
        await Set(Org().Id, pos.Id, Role());
        var uid = Ins(new User { Account = U("acc"), OrgId = org.Id, PositionId = pos.Id }).Id;
        // Roles come from the user's own org and position at the signed-in org.
        Assert.Equal(new[] { r }, (await As(uid, "", org.Id).Get("/api/position-role/current-org-own-role-ids")).EnumerateArray().Select(x => x.GetInt64()));
        // signed in at an extension organisation, with the position held there
        var (ext, extPos, r2) = (Org(), Pos(), Role());
        await Set(ext.Id, extPos.Id, r2);
        Ins(new UserExtOrganization { UserId = uid, OrgId = ext.Id, PositionId = extPos.Id });
        // At the extension org only the position held there counts, so r2 replaces r.
        Assert.Equal(new[] { r2 }, (await As(uid, "", ext.Id).Get("/api/position-role/current-org-own-role-ids")).EnumerateArray().Select(x => x.GetInt64()));
    }

    [Fact]
    public async Task LoginMenuTreeIsRootedAtTheAppAndShowsOthersOnlyGrantedMenus()
    {
        var name = U("App");
        var sys = await Menu(0, 1, U("sys"), name: name);
        var dir = await Menu(sys, 2, U("dir"));
        var page = await Menu(dir, 3, U("page"));
        var other = await Menu(dir, 3, U("page"));
        var btn = await Menu(page, 4, U("btn"), U("b:"));

        // AppType sent in lower case still finds the app.
        var all = await As(0, name.ToLower()).Get("/api/menu/login-menu-tree");
        // The app row itself is left out; its children form the top level.
        Assert.Equal(new[] { dir }, Ids(all, "id"));
        Assert.Equal(new[] { page, other }, Ids(all[0].GetProperty("children"), "id"));
        // The button below the page is not part of the tree.
        Assert.Equal(0, all[0].GetProperty("children")[0].GetProperty("children").GetArrayLength());

        // Granting page and btn brings dir in as an ancestor, while other stays hidden.
        var own = await As(Granted(page, btn), name).Get("/api/menu/login-menu-tree");
        Assert.Equal(new[] { dir }, Ids(own, "id"));
        Assert.Equal(new[] { page }, Ids(own[0].GetProperty("children"), "id"));
        Assert.Equal(0, own[0].GetProperty("children")[0].GetProperty("children").GetArrayLength());
        // a user without roles
        Assert.Equal(0, (await As(Interlocked.Increment(ref _n), name).Get("/api/menu/login-menu-tree")).GetArrayLength());
    }

    [Fact]
    public async Task ListIsOpenAndFlatWhenFiltered()
    {
        var sys = await Menu(0, 1, U("lsys"));
        var title = U("lpage");
        var page = await Menu(sys, 3, title);
        // The list answers without a token.
        Assert.Equal(HttpStatusCode.OK, (await app.Client(null).GetAsync($"/api/menu/list?title={title}")).StatusCode);
        var flat = await _c.Get($"/api/menu/list?title={title}&type=3");
        Assert.Equal(new[] { page }, Ids(flat, "id"));
        // Without filters the list is a tree with pages nested under their roots.
        var tree = await _c.Get("/api/menu/list");
        var node = tree.EnumerateArray().Single(x => x.GetProperty("id").GetInt64() == sys);
        Assert.Equal(new[] { page }, Ids(node.GetProperty("children"), "id"));
    }

    [Fact]
    public async Task AddAndUpdateCheckTheirRulesAndTakeTheAppFromTheParent()
    {
        var t = U("asys");
        var sys = await Menu(0, 1, t, name: t);
        var page = await Menu(sys, 3, U("apage"));
        var perm = U("x:");
        var bt = U("abtn");
        var btn = await Menu(page, 4, bt, perm);
        // A duplicate title is rejected.
        Assert.Equal("D6003", (await Add(0, 3, t)).Code());
        // A duplicate permission under a fresh title gets the same code.
        Assert.Equal("D6003", (await Add(page, 4, U("abtn"), perm)).Code());
        // The name is already taken by the app root.
        Assert.Equal("D6005", (await Add(0, 3, U("a"), name: t)).Code());
        // Nothing can be added under a button.
        Assert.Equal("D6006", (await Add(btn, 4, U("abtn"), U("y:"))).Code());
        Assert.Equal("D6009", (await Add(page, 4, U("abtn"), " ")).Code());
        Assert.Equal("D6010", (await Add(page, 4, U("abtn"), U("nocolon"))).Code());
        // The button's appId is the app root two levels up, not its parent.
        Assert.Equal(sys, (await _c.Get($"/api/menu/list?title={bt}"))[0].GetProperty("appId").GetInt64());

        // A menu can't be its own parent.
        Assert.Equal("D6004", (await _c.Post("/api/menu/update", new { id = page, parentId = page, type = 3, title = U("u") })).Code());
        var nt = U("upage");
        // Moving the page keeps its id and takes appId from the new parent.
        await _c.Post("/api/menu/update", new { id = page, parentId = sys, type = 3, title = nt });
        var row = await _c.Get($"/api/menu/list?title={nt}");
        Assert.Equal(page, row[0].GetProperty("id").GetInt64());
        Assert.Equal(sys, row[0].GetProperty("appId").GetInt64());
    }

    [Fact]
    public async Task DeleteRemovesTheSubtreeAndItsRoleLinks()
    {
        var sys = await Menu(0, 1, U("dsys"));
        var dir = await Menu(sys, 2, U("ddir"));
        var page = await Menu(dir, 3, U("dpage"));
        var btn = await Menu(page, 4, U("dbtn"), U("d:"));
        Granted(page, btn);
        // Deleting dir also removes page and btn but leaves sys.
        Assert.True((await _c.Post("/api/menu/delete", new { id = dir })).GetBoolean());
        var ids = new[] { sys, dir, page, btn };
        Assert.Equal(new[] { sys }, Db.Queryable<Menu>().Where(m => ids.Contains(m.Id)).ToList().Select(m => m.Id));
        Assert.Empty(Db.Queryable<RoleMenu>().Where(x => ids.Contains(x.MenuId)).ToList());
    }

    [Fact]
    public async Task ButtonPermsAreCachedPerUserAndAppUntilMenusChange()
    {
        var name = U("bapp");
        var sys = await Menu(0, 1, U("bsys"), name: name);
        var page = await Menu(sys, 3, U("bpage"));
        string p1 = U("b:"), p2 = U("b:"), p3 = U("b:");
        // Only the p1 button is granted; p2 exists but isn't.
        var uid = Granted(await Menu(page, 4, U("bbtn"), p1));
        await Menu(page, 4, U("bbtn"), p2);
        var menus = app.Service(sp => sp.GetRequiredService<MenuService>());

        Assert.Equal(new[] { p1 }, (await As(uid, name).Get("/api/menu/own-btn-perms")).EnumerateArray().Select(x => x.GetString()));
        // Perms are cached per user and per AppType value.
        Assert.True(Cache.ExistKey($"sys_user_button:{uid}:{name}"));
        Assert.Equal(0, (await As(Interlocked.Increment(ref _n), name).Get("/api/menu/own-btn-perms")).GetArrayLength());
        var admin = (await As(0, name).Get("/api/menu/own-btn-perms")).EnumerateArray().Select(x => x.GetString()).ToList();
        Assert.Contains(p1, admin);
        Assert.Contains(p2, admin);
        // The service list is not tied to a user and includes the ungranted p2.
        Assert.Contains(p2, await menus.GetAllBtnPermsAsync());

        // Adding a menu drops the user's cached perms, and the new perm shows at once.
        await Menu(page, 4, U("bbtn"), p3);
        Assert.False(Cache.ExistKey($"sys_user_button:{uid}:{name}"));
        Assert.Contains(p3, (await As(0, name).Get("/api/menu/own-btn-perms")).EnumerateArray().Select(x => x.GetString()));
        Assert.Contains(p3, await menus.GetAllBtnPermsAsync());
    }
}
