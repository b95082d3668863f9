/*
 * Integration tests for tenant administration: creation with its organisation, role, position and
 * admin user, paging, update, status, soft delete, password reset, menu grants, per-tenant
 * databases and sync requests. Most tests create a fresh tenant through Add, which posts to
 * /api/tenant/add and then finds the tenant again on the page by its unique name, returning that
 * page item. The later tests resolve TenantService from a new DI scope to call methods that are
 * not exposed over HTTP, and check the SqlSugar tenant connections, the "sys_tenant" cache entry
 * and the CAP messages those calls leave behind.
 */
using System.Net;
using System.Security.Cryptography;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.Caching;
using Rendanix.Core;
using Rendanix.DataSync;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Service;
using SqlSugar;
using Xunit;

namespace Rendanix.UserCenter.Tests;

[Collection(AppCollection.Name)]
public class TenantTests(UserCenterApp app)
{
    private readonly HttpClient _client = app.Client();
    private ISqlSugarClient Db => app.Db;
    /// <summary>
    /// First 10 hex characters of a GUID, keeping names, accounts and connection files unique in
    /// the shared database.
    /// </summary>
    private static string Uid() => Guid.NewGuid().ToString("N")[..10];
    /// <summary>
    /// Reads an integer property of a JSON element by name.
    /// </summary>
    private static long L(JsonElement e, string p) => e.GetProperty(p).GetInt64();
    /// <summary>
    /// Reads a string property of a JSON element by name.
    /// </summary>
    private static string S(JsonElement e, string p) => e.GetProperty(p).GetString();

    private async Task<JsonElement> Add(int tenantType = 0, int dbType = 0, string connection = null)
    {
        var name = "Tenant " + Uid();
        // The phone is "139" plus 8 hex characters, unique enough for
        // PageFiltersByPhoneAndGetReadsOne to find exactly one tenant; tenantType 0 and a null
        // connection are the defaults.
        Assert.True((await _client.Post("/api/tenant/add", new { name, adminAccount = "adm-" + Uid(), phone = "139" + Uid()[..8], tenantType, dbType, connection })).GetBoolean());
        // items[0] is this tenant because the name carries a fresh suffix.
        return (await _client.Get($"/api/tenant/page?name={Uri.EscapeDataString(name)}")).GetProperty("items")[0];
    }

    private Task<JsonElement> SetStatus(long id, int status) => _client.Post("/api/tenant/set-status", new { id, status });

    [Fact]
    public async Task OptionsNeedNoTokenButOtherActionsDo()
    {
        var t = await Add();
        // A null token gives a client without an Authorization header.
        var anonymous = app.Client(null);
        // Options answers anonymously with an array whose first entry has the tenant's name.
        Assert.Equal(S(t, "name"), S((await anonymous.Get($"/api/tenant/options?id={L(t, "id")}"))[0], "name"));
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/api/tenant/page")).StatusCode);
        // The request is rejected before any body is read, so null content is enough.
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.PostAsync("/api/tenant/users", null)).StatusCode);
    }

    [Fact]
    public async Task AddCreatesTheTenantWithItsAdministration()
    {
        var t = await Add();
        long id = L(t, "id");
        // Each Assert.Single proves that exactly one organisation, role, position and user are
        // created per tenant.
        var org = Assert.Single(Db.Queryable<Organization>().Where(o => o.TenantId == id).ToList());
        var role = Assert.Single(Db.Queryable<Role>().Where(r => r.TenantId == id).ToList());
        var pos = Assert.Single(Db.Queryable<Position>().Where(p => p.TenantId == id).ToList());
        var user = Assert.Single(Db.Queryable<User>().Where(u => u.TenantId == id).ToList());
        // The page item's orgId and userId point at the created organisation and admin user, and
        // the role has code sys_admin.
        Assert.Equal((S(t, "name"), "sys_admin", L(t, "orgId"), L(t, "userId")), (org.Name, role.Code, org.Id, user.Id));
        Assert.Equal((S(t, "adminAccount"), Rendanix.Enums.AccountType.SYS_ADMIN, org.Id, pos.Id), (user.Account, user.AccountType, user.OrgId, user.PositionId));
        Assert.True(await Db.Queryable<UserRole>().AnyAsync(ur => ur.UserId == user.Id && ur.RoleId == role.Id));
        // The admin role is given 41 menu links.
        Assert.Equal(41, Db.Queryable<RoleMenu>().Where(m => m.RoleId == role.Id).ToList().Count);
        // A duplicate tenant name gives T0083, and on the next line a reused admin account gives
        // T0084.
        Assert.Equal("T0083", (await _client.Post("/api/tenant/add", new { name = S(t, "name"), adminAccount = "adm-" + Uid() })).Code());
        Assert.Equal("T0084", (await _client.Post("/api/tenant/add", new { name = "Tenant " + Uid(), adminAccount = user.Account })).Code());
    }

    [Fact]
    public async Task PageFiltersByPhoneAndGetReadsOne()
    {
        var t = await Add();
        var page = await _client.Get($"/api/tenant/page?phone={S(t, "phone")}");
        Assert.Equal(L(t, "id"), L(Assert.Single(page.GetProperty("items").EnumerateArray()), "id"));
        var got = await _client.Get($"/api/tenant/get?id={L(t, "id")}");
        Assert.Equal((S(t, "name"), S(t, "adminAccount"), L(t, "orgId")), (S(got, "name"), S(got, "adminAccount"), L(got, "orgId")));
    }

    [Fact]
    public async Task UpdateChangesTenantOrganisationAndAdmin()
    {
        var t = await Add();
        long id = L(t, "id");
        var (name, account) = ("Renamed " + Uid(), "adm-" + Uid());
        // orgId and userId are sent with the update so the organisation and admin user can be
        // located and changed.
        Assert.True((await _client.Post("/api/tenant/update", new { id, orgId = L(t, "orgId"), userId = L(t, "userId"), name, adminAccount = account, phone = "13700000000", level = 7, remark = "r" })).GetBoolean());
        var got = await _client.Get($"/api/tenant/get?id={id}");
        Assert.Equal((name, account, "13700000000", 7, "r"), (S(got, "name"), S(got, "adminAccount"), S(got, "phone"), got.GetProperty("level").GetInt32(), S(got, "remark")));
        // 1300000000001 is the TenantId claim in the default token; updating it gives T0026.
        Assert.Equal("T0026", (await _client.Post("/api/tenant/update", new { id = 1300000000001, name = "x" + Uid() })).Code());
    }

    [Fact]
    public async Task SetStatusChecksTenantAndStatusAndRefreshesTheOptions()
    {
        long id = L(await Add(), "id");
        // An active tenant appears once in options; after disabling, the next checks find it gone
        // there and flagged Disabled in the TenantClient cache.
        Assert.Equal(1, (await _client.Get($"/api/tenant/options?id={id}")).GetArrayLength());
        Assert.True((await SetStatus(id, 2)).GetBoolean());
        Assert.Equal(2, (await _client.Get($"/api/tenant/get?id={id}")).GetProperty("status").GetInt32());
        Assert.Equal(0, (await _client.Get($"/api/tenant/options?id={id}")).GetArrayLength());
        // The cast reaches the concrete client's Tenants dictionary, which the interface does not
        // expose.
        Assert.True(((Rendanix.DataSync.Client.TenantClient)app.Services.GetRequiredService<Rendanix.DataSync.Client.ITenantClient>()).Tenants[id].Disabled);
        Assert.Equal("T0047", (await SetStatus(id, 9)).Code());
        // A missing tenant gives S0118.
        Assert.Equal("S0118", (await SetStatus(-1, 1)).Code());
        // Giving this tenant the default tenant's ConfigId makes the status change fail with the
        // same S0118.
        await Db.Updateable<Tenant>().SetColumns(x => x.ConfigId == "1300000000001").Where(x => x.Id == id).ExecuteCommandAsync();
        Assert.Equal("S0118", (await SetStatus(id, 1)).Code());
    }

    [Fact]
    public async Task DeleteSoftDeletesTheTenantsRows()
    {
        long id = L(await Add(), "id");
        Assert.True((await _client.Post("/api/tenant/delete", new { id })).GetBoolean());
        // Get returns an empty body, which Read turns into a default JsonElement whose ValueKind
        // is Undefined.
        Assert.Equal(JsonValueKind.Undefined, (await _client.Get($"/api/tenant/get?id={id}")).ValueKind);
        // ClearFilter is needed to see the rows at all, and the list pattern requires exactly one
        // row, marked deleted.
        Assert.True(Db.Queryable<User>().ClearFilter().Where(x => x.TenantId == id).ToList() is [{ IsDeleted: true }]);
        Assert.True(Db.Queryable<Role>().ClearFilter().Where(x => x.TenantId == id).ToList() is [{ IsDeleted: true }]);
        Assert.True(Db.Queryable<Organization>().ClearFilter().Where(x => x.TenantId == id).ToList() is [{ IsDeleted: true }]);
        Assert.True(Db.Queryable<Position>().ClearFilter().Where(x => x.TenantId == id).ToList() is [{ IsDeleted: true }]);
        Assert.Equal("T0026", (await _client.Post("/api/tenant/delete", new { id = 1300000000001 })).Code());
    }

    [Fact]
    public async Task ResetPasswordStoresTheDefaultEncrypted()
    {
        long userId = L(await Add(), "userId");
        // The password is overwritten first, so the match below can only come from the reset.
        await Db.Updateable<User>().SetColumns(u => u.Password == "other").Where(u => u.Id == userId).ExecuteCommandAsync();
        // The response is a JSON string; JsonElement.ToString returns its value, the default
        // "123456".
        Assert.Equal("123456", (await _client.Post("/api/tenant/reset-password", new { userId })).ToString());
        var stored = (await Db.Queryable<User>().FirstAsync(u => u.Id == userId)).Password;
        // Stored as the MD5 of the default password in hex; ignoreCase because Convert.ToHexString
        // emits upper case.
        Assert.Equal(Convert.ToHexString(MD5.HashData("123456"u8)), stored, ignoreCase: true);
    }

    [Fact]
    public async Task GrantMenusReplacesTheAdminRolesMenus()
    {
        var t = await Add();
        // Ids are sent out of order, and the result is sorted before comparing.
        Assert.True((await _client.Post("/api/tenant/grant-menu", new { id = L(t, "id"), menuIds = new[] { 12L, 11L } })).GetBoolean());
        var own = await _client.Get($"/api/tenant/own-menus?userId={L(t, "userId")}");
        Assert.Equal([11L, 12L], own.EnumerateArray().Select(e => e.GetInt64()).Order());
        // An unknown tenant is answered with false, not an error code.
        Assert.False((await _client.Post("/api/tenant/grant-menu", new { id = -1, menuIds = new[] { 11L } })).GetBoolean());
    }

    [Fact]
    public async Task UsersListsTheTenantsUsers()
    {
        var t = await Add();
        var users = await _client.Post("/api/tenant/users", new { tenantId = L(t, "id") });
        // A new tenant has exactly one user: its admin.
        Assert.Equal(S(t, "adminAccount"), S(Assert.Single(users.EnumerateArray()), "account"));
    }

    [Fact]
    public async Task CreateDbInitialisesTheTenantDatabase()
    {
        // Tenant type 1 with database type 2 and a uniquely named file, so each run creates a
        // fresh database.
        long id = L(await Add(1, 2, "DataSource=create-" + Uid() + ".db"), "id");
        Assert.True((await _client.Post("/api/tenant/create-db", new { id })).GetBoolean());
        // The new connection is registered under the tenant id as a string.
        Assert.True(Db.AsTenant().IsAnyConnection(id.ToString()));
        // The initialised database is seeded with 2 PositionRole rows.
        Assert.Equal(2, Db.AsTenant().GetConnectionScope(id.ToString()).Queryable<PositionRole>().ToList().Count);
        long access = L(await Add(1, (int)DbType.Access, "DataSource=access.mdb"), "id");
        // An Access database type is refused with T0119.
        Assert.Equal("T0119", (await _client.Post("/api/tenant/create-db", new { id = access })).Code());
    }

    [Fact]
    public async Task TenantDbsCacheAndScope()
    {
        var conn = "DataSource=scope-" + Uid() + ".db";
        // The first tenant has its own database; the second, with the defaults, does not.
        long id = L(await Add(1, 2, conn), "id"), column = L(await Add(), "id");
        using var scope = app.Services.CreateScope();
        var svc = scope.ServiceProvider.GetRequiredService<TenantService>();
        var dbs = await svc.GetTenantDbsAsync();
        Assert.Contains(dbs, x => x.Id == id);
        // GetTenantDbsAsync lists only tenants with their own database.
        Assert.DoesNotContain(dbs, x => x.Id == column);
        await svc.CacheTenantAsync();
        var cached = scope.ServiceProvider.GetRequiredService<ICacheService>().Get<IEnumerable<Tenant>>("sys_tenant").Single(x => x.Id == id);
        // The cached connection is SM2-encrypted: it differs from the plain string but decrypts
        // back to it.
        Assert.NotEqual(conn, cached.Connection);
        Assert.Equal(conn, CryptogramUtil.SM2Decrypt(cached.Connection));
        // Caching alone does not register the tenant's connection; asking for its connection
        // scope, on the next lines, does.
        Assert.False(Db.AsTenant().IsAnyConnection(id.ToString()));
        Assert.NotNull(svc.GetTenantDbConnectionScopeAsync(id));
        Assert.True(Db.AsTenant().IsAnyConnection(id.ToString()));
    }

    [Fact]
    public async Task SyncAddsAndDeletesTenants()
    {
        using var scope = app.Services.CreateScope();
        var svc = scope.ServiceProvider.GetRequiredService<TenantService>();
        var name = "Synced " + Uid();
        // Without a BusinessId the sync request adds a tenant.
        Assert.True(await svc.SyncAsync(new SyncRequest<AddTenantRequest> { Id = 7, TableName = "Tenant", ResultEventId = "tenant.sync.result", Data = new AddTenantRequest { Name = name, AdminAccount = "adm-" + Uid() } }));
        long id = L((await _client.Get($"/api/tenant/page?name={Uri.EscapeDataString(name)}")).GetProperty("items")[0], "id");
        var t = await _client.Get($"/api/tenant/get?id={id}");
        // A unique event name makes Published return only this test's message.
        var ev = "tenant.sync.update." + Uid();
        var data = new AddTenantRequest { Name = name + " renamed", AdminAccount = S(t, "adminAccount"), OrgId = L(t, "orgId"), UserId = L(t, "userId") };
        // With a BusinessId the request updates that tenant and publishes a result carrying the id
        // under ResultEventId.
        Assert.True(await svc.SyncAsync(new SyncRequest<AddTenantRequest> { Id = 8, TableName = "Tenant", ResultEventId = ev, BusinessId = id, Data = data }));
        Assert.Equal(data.Name, S(await _client.Get($"/api/tenant/get?id={id}"), "name"));
        Assert.Contains($"\"BusinessId\":{id}", Assert.Single(await app.Published(ev)));
        // IsDeleted with a BusinessId deletes the tenant, which then no longer answers Get.
        Assert.True(await svc.SyncAsync(new SyncRequest<AddTenantRequest> { Id = 7, TableName = "Tenant", ResultEventId = "tenant.sync.result", IsDeleted = true, BusinessId = id }));
        Assert.Equal(JsonValueKind.Undefined, (await _client.Get($"/api/tenant/get?id={id}")).ValueKind);
    }
}
