using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.Caching;
using Rendanix.UserCenter.DataEntity;
using SqlSugar;
using Xunit;
using OrgRow = Rendanix.UserCenter.DataEntity.Organization;
using Pos = Rendanix.UserCenter.DataEntity.Position;
using User = Rendanix.UserCenter.DataEntity.User;

namespace Rendanix.UserCenter.Tests;

[Collection(AppCollection.Name)]
public class OrganizationAndPositionTests(UserCenterApp app)
{
    private readonly HttpClient _su = app.Client();
    private ISqlSugarClient Db => app.Db;
    private static string U() => Guid.NewGuid().ToString("N")[..10];
    private static long Id() => Random.Shared.NextInt64(1L << 40, 1L << 50);
    private HttpClient As(long userId, long orgId) => app.Client(UserCenterApp.Token(userId, 0, 1300000000001, orgId, "u" + userId));
    private void Put<T>(T row) where T : class, new() => Db.Insertable(row).ExecuteCommand();
    private long User(long orgId, long posId = 0) { var u = new User { Id = Id(), Account = U(), OrgId = orgId, PositionId = posId }; Put(u); return u.Id; }

    private async Task<long> Add(string name, long parentId = 0, long tenantId = 0, int status = 1, HttpClient c = null)
        => (await (c ?? _su).Post("/api/organization/add", new { name, code = name, parentId, tenantId, status })).GetInt64();

    private static IEnumerable<(string name, bool disabled, int depth)> Flat(JsonElement tree, int depth = 0)
    {
        if (tree.ValueKind != JsonValueKind.Array) yield break;
        foreach (var n in tree.EnumerateArray())
        {
            yield return (n.GetProperty("name").GetString(), n.TryGetProperty("disabled", out var d) && d.GetBoolean(), depth);
            if (n.TryGetProperty("children", out var ch)) foreach (var c in Flat(ch, depth + 1)) yield return c;
        }
    }

    [Fact]
    public async Task ListGivesTreeUnderIdOrFlatListAndMarksOutOfScopeDisabled()
    {
        var p = U();
        var r = await Add(p + "r"); var a = await Add(p + "a", r); var c = await Add(p + "c", a); await Add(p + "x", r);
        Assert.Equal([(p + "r", false, 0), (p + "a", false, 1), (p + "c", false, 2), (p + "x", false, 1)], Flat(await _su.Get($"/api/organization/list?id={r}")));
        Assert.Equal([(p + "c", false, 0)], Flat(await _su.Get($"/api/organization/list?name={p}c")));
        var user = As(Id(), c);
        Assert.Equal([(p + "r", false, 0), (p + "a", true, 1), (p + "c", false, 2)], Flat(await user.Get($"/api/organization/list?id={r}")));
        Assert.Equal([p + "c"], Flat(await user.Get($"/api/organization/list?code={p}a")).Concat(Flat(await user.Get($"/api/organization/list?name={p}"))).Select(x => x.name));
    }

    [Fact]
    public async Task OwnOrganizationsKeepsBranchesWithPositionRoles()
    {
        var p = U();
        var r = await Add(p + "r"); var a = await Add(p + "a", r); var c = await Add(p + "c", a); var d = await Add(p + "d", r);
        var uid = User(c);
        Put(new UserExtOrganization { Id = Id(), UserId = uid, OrgId = d });
        Put(new PositionRole { Id = Id(), OrgId = c, PositionId = Id(), RoleId = Id() });
        var tree = await As(uid, c).Get("/api/organization/own-organizations");
        Assert.Equal([(p + "a", true, 0), (p + "c", false, 1)], Flat(tree));
        Assert.True(tree[0].GetProperty("hasOwn").GetBoolean());
        Assert.Contains(Flat(await _su.Get("/api/organization/own-organizations")), x => x.name == p + "c");
    }

    [Fact]
    public async Task AddRules()
    {
        var p = U();
        var r = await Add(p + "r"); var a = await Add(p + "a", r);
        var user = As(Id(), a);
        Assert.Equal("D1026", (await user.Post("/api/organization/add", new { name = p + "1", code = p + "1" })).Code());
        Assert.Equal("D1011", (await _su.Post("/api/organization/add", new { name = p + "a", code = p + "a", parentId = r })).Code());
        Assert.Equal("D2003", (await user.Post("/api/organization/add", new { name = p + "2", code = p + "2", parentId = r })).Code());
        Assert.True(await Add(p + "3", a, c: user) > 0);
    }

    [Fact]
    public async Task UpdateRefusesOwnNodeDescendantOrOutOfScopeParent()
    {
        var p = U();
        var r = await Add(p + "r"); var a = await Add(p + "a", r); var c = await Add(p + "c", a);
        Assert.Equal("D1015", (await _su.Post("/api/organization/update", new { id = a, parentId = a, name = p + "a", code = p + "a" })).Code());
        Assert.Equal("D1015", (await _su.Post("/api/organization/update", new { id = a, parentId = c, name = p + "a", code = p + "a" })).Code());
        Assert.True((await _su.Post("/api/organization/update", new { id = c, parentId = r, name = p + "c2", code = p + "c" })).GetBoolean());
        Assert.Equal([(p + "r", false, 0), (p + "a", false, 1), (p + "c2", false, 1)], Flat(await _su.Get($"/api/organization/list?id={r}")));
        // a user whose scope holds a but not its parent may rename a, not move it elsewhere
        var user = As(Id(), a);
        Assert.True((await user.Post("/api/organization/update", new { id = a, parentId = r, name = p + "a1", code = p + "a" })).GetBoolean());
        Assert.Equal("D2003", (await user.Post("/api/organization/update", new { id = a, parentId = c, name = p + "a1", code = p + "a" })).Code());
    }

    [Fact]
    public async Task DeleteRulesAndCascade()
    {
        var p = U();
        async Task<JsonElement> Del(long id) => await _su.Post("/api/organization/delete", new { id });
        var t = await Add(p + "t");
        Put(new Tenant { Id = Id(), OrgId = t });
        Assert.Equal("D1040", (await Del(t)).Code());
        var r = await Add(p + "r"); var a = await Add(p + "a", r); var c = await Add(p + "c", a);
        var uid = User(r);
        Assert.Equal("D1036", (await Del(r)).Code());
        await Db.Deleteable<User>().Where(u => u.Id == uid).ExecuteCommandAsync();
        var ext = new UserExtOrganization { Id = Id(), UserId = Id(), OrgId = r }; Put(ext);
        Assert.Equal("D1037", (await Del(r)).Code());
        await Db.Deleteable(ext).ExecuteCommandAsync();
        uid = User(c);
        Assert.Equal("D1039", (await Del(r)).Code());
        await Db.Deleteable<User>().Where(u => u.Id == uid).ExecuteCommandAsync();
        Put(new UserExtOrganization { Id = Id(), UserId = Id(), OrgId = c });
        Put(new RoleOrganization { Id = Id(), RoleId = Id(), OrgId = a });
        Assert.True((await Del(r)).GetBoolean());
        long[] ids = [r, a, c];
        Assert.Empty(Db.Queryable<OrgRow>().Where(o => ids.Contains(o.Id)).ToList());
        Assert.Empty(Db.Queryable<UserExtOrganization>().Where(o => ids.Contains(o.OrgId)).ToList());
        Assert.Empty(Db.Queryable<RoleOrganization>().Where(o => ids.Contains(o.OrgId)).ToList());
    }

    [Fact]
    public async Task UserOrgIdsFollowRoleDataScopesAndAreCached()
    {
        var p = U();
        var r = await Add(p + "r"); var a = await Add(p + "a", r); var c = await Add(p + "c", a); var d = await Add(p + "d", r);
        var uid = Id();
        var tree = new Role { Id = Id(), Name = p, Code = p, DataScope = Rendanix.Enums.DataScope.TREE };
        var custom = new Role { Id = Id(), Name = p + "x", Code = p + "x", DataScope = Rendanix.Enums.DataScope.CUSTOM };
        Put(tree); Put(custom);
        Put(new UserRole { Id = Id(), UserId = uid, RoleId = tree.Id });
        Put(new UserRole { Id = Id(), UserId = uid, RoleId = custom.Id });
        Put(new RoleOrganization { Id = Id(), RoleId = custom.Id, OrgId = d });
        var user = As(uid, a);
        async Task<long[]> Ids() => (await user.Get("/api/organization/user-org-ids")).EnumerateArray().Select(x => x.GetInt64()).Order().ToArray();
        long[] want = [a, c, d];
        Assert.Equal(want.Order(), await Ids());
        var cache = app.Services.GetRequiredService<ICacheService>();
        Assert.Equal(want.Order(), cache.Get<List<long>>($"sys_user_org:{uid}").Order());
        var e = await Add(p + "e", c);
        Assert.Null(cache.Get<List<long>>($"sys_user_org:{uid}"));
        Assert.Contains(e, await Ids());
    }

    [Fact]
    public async Task OptionsAreTheTenantsEnabledTreeAndFollowChanges()
    {
        var p = U(); var t = Id();
        var r = await Add(p + "r", tenantId: t); var a = await Add(p + "a", r, t); await Add(p + "off", r, t, 2);
        Assert.Equal([(p + "r", false, 0), (p + "a", false, 1)], Flat(await _su.Get($"/api/organization/options?tenantId={t}")));
        var c = await Add(p + "c", a, t);
        Assert.Equal(3, Flat(await _su.Get($"/api/organization/options?tenantId={t}")).Count());
        Assert.True((await _su.Post("/api/organization/update", new { id = a, parentId = r, name = p + "a2", code = p + "a" })).GetBoolean());
        Assert.Equal([(p + "r", false, 0), (p + "a2", false, 1), (p + "c", false, 2)], Flat(await _su.Get($"/api/organization/options?tenantId={t}")));
        Assert.Equal([(p + "c", false, 0)], Flat(await _su.Get($"/api/organization/options?tenantId={t}&id={c}")));
    }

    [Fact]
    public async Task PositionListAddUpdateAndTheirRules()
    {
        var p = U();
        async Task<JsonElement> List(string q) => await _su.Get("/api/position/list?" + q);
        Assert.True((await _su.Post("/api/position/add", new { name = p, code = p })).GetBoolean());
        Assert.Equal("D1002", (await _su.Post("/api/position/add", new { name = p, code = p })).Code());
        var id = (await List("code=" + p))[0].GetProperty("id").GetInt64();
        Assert.True((await _su.Post("/api/position/update", new { id, name = p + "n", code = p })).GetBoolean());
        Assert.Equal(p + "n", (await List("name=" + p))[0].GetProperty("name").GetString());
        Assert.Equal("D1400", (await _su.Post("/api/position/update", new { id = Id(), name = U(), code = U() })).Code());
        var creator = As(Id(), 0);
        Assert.Equal("D2400", (await creator.Post("/api/position/update", new { id, name = p, code = p })).Code());
        Assert.True((await creator.Post("/api/position/add", new { name = p + "m", code = p + "m" })).GetBoolean());
        var mine = (await List("code=" + p + "m"))[0].GetProperty("id").GetInt64();
        Assert.True((await creator.Post("/api/position/update", new { id = mine, name = p + "m2", code = p + "m" })).GetBoolean());
    }

    [Fact]
    public async Task PositionDeleteRefusedWhileInUse()
    {
        var p = U();
        async Task<long> NewPos(string n) { await _su.Post("/api/position/add", new { name = n, code = n }); return (await _su.Get("/api/position/list?code=" + n))[0].GetProperty("id").GetInt64(); }
        var byUser = await NewPos(p + "u"); var byExt = await NewPos(p + "e");
        User(0, byUser);
        Put(new UserExtOrganization { Id = Id(), UserId = Id(), OrgId = Id(), PositionId = byExt });
        Assert.Equal("D1500", (await _su.Post("/api/position/delete", new { id = byUser })).Code());
        Assert.Equal("D1500", (await _su.Post("/api/position/delete", new { id = byExt })).Code());
        var free = await NewPos(p + "f");
        Assert.True((await _su.Post("/api/position/delete", new { id = free })).GetBoolean());
        Assert.Empty(Db.Queryable<Pos>().Where(x => x.Id == free).ToList());
    }
}
