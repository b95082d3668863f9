/*
 * Tests the user-center API and UserService against a shared app fixture, mostly by calling HTTP
 * endpoints and then checking database rows, cache keys and published events directly. Users are
 * created through /api/user/add, while organizations and online sessions are inserted straight
 * into the database. Every id, account suffix and name comes from one process-wide counter, so
 * tests sharing the database never reuse values. As builds a client whose token belongs to a
 * chosen user, which lets tests hit the "not on yourself" guards. Tests that call UserService
 * directly open their own scope and set the HttpContext by hand.
 */
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using System.Text.Json;
using Furion.DataEncryption;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.Caching;
using Rendanix.DataSync;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using Rendanix.UserCenter.Service;
using SqlSugar;
using Xunit;

namespace Rendanix.UserCenter.Tests;

/// <summary>
/// Tests in one xUnit collection share the UserCenterApp fixture and run one after another.
/// </summary>
[Collection(AppCollection.Name)]
public class UserTests(UserCenterApp app)
{
    /// <summary>
    /// Fixed tenant for every user made by Add; account uniqueness is checked per tenant, so tests
    /// that need a different tenant pass N() instead.
    /// </summary>
    private const long Tenant = 1300000000001;
    /// <summary>
    /// Static seed, because xUnit builds a new class instance per test; the first N() call returns
    /// 1791000000001.
    /// </summary>
    private static long _n = 1791000000000;
    /// <summary>
    /// The default client; As supplies clients carrying a specific user's token.
    /// </summary>
    private readonly HttpClient _client = app.Client();
    private ISqlSugarClient Db => app.Db;
    /// <summary>
    /// Resolved from the root provider on each access, so tests see the same cache the endpoints
    /// write to.
    /// </summary>
    private ICacheService Cache => app.Services.GetRequiredService<ICacheService>();

    /// <summary>
    /// Interlocked keeps values unique even if calls overlap.
    /// </summary>
    private static long N() => Interlocked.Increment(ref _n);

    /// <summary>
    /// Posts an add request and reads the new id from the response body; each ext org is sent with
    /// positionId 0, and null roles or ext orgs are sent as null.
    /// </summary>
    private async Task<(long Id, string Account)> Add(int type = 0, long orgId = 0, long positionId = 0, long[] roles = null, long[] extOrgs = null, string name = "u", string phone = "")
    {
        // The account embeds a counter value, so it never clashes with an earlier test's account
        // in the same tenant.
        var account = "uc" + N();
        var id = (await _client.Post("/api/user/add", new
        {
            tenantId = Tenant, account, realName = name, phone, accountType = type, orgId, positionId, roleIds = roles,
            extOrgIds = extOrgs?.Select(o => new { orgId = o, positionId = 0 })
        })).GetInt64();
        Assert.True(id > 0);
        return (id, account);
    }

    /// <summary>
    /// Inserts directly, bypassing the API; the page endpoint later renders names as code plus
    /// Name, e.g. code "c" and id 5 give "c-org5".
    /// </summary>
    private long Org(long parentId = 0, string code = "c")
    {
        var id = N();
        Db.Insertable(new Organization { Id = id, ParentId = parentId, Code = code, Name = "org" + id, TenantId = Tenant }).ExecuteCommand();
        return id;
    }

    /// <summary>
    /// Simulates a connected session so tests can check whether an operation forced the user
    /// offline.
    /// </summary>
    private void Online(long userId) => Db.Insertable(new OnlineUser { Id = N(), UserId = userId, ConnectionId = "c" + userId, TenantId = Tenant }).ExecuteCommand();
    /// <summary>
    /// ClearFilter drops the query's global filters, so the check counts rows whatever those
    /// filters would hide.
    /// </summary>
    private bool IsOnline(long userId) => Db.Queryable<OnlineUser>().ClearFilter().Where(o => o.UserId == userId).Any();
    /// <summary>
    /// Single throws when the row is missing, so a vanished user fails the calling test.
    /// </summary>
    private User Row(long id) => Db.Queryable<User>().ClearFilter().Where(u => u.Id == id).ToList().Single();
    private HttpClient As(long id, string account = "me") => app.Client(UserCenterApp.Token(id, 0, Tenant, 0, account));
    /// <summary>
    /// Sorted, so comparisons ignore the order the server returns ids in.
    /// </summary>
    private static long[] Ids(JsonElement e) => e.EnumerateArray().Select(x => x.GetInt64()).Order().ToArray();

    /// <summary>
    /// Checks the default password is stored as the MD5 of "123456" and that the saved entity
    /// passes its data annotations.
    /// </summary>
    [Fact]
    public async Task AddKeepsAccountsUniquePerTenantAndSavesPasswordRolesAndExtOrgs()
    {
        var org = Org();
        var (id, account) = await Add(roles: [11, 12], extOrgs: [org]);
        var row = Row(id);
        Assert.Equal(MD5Encryption.Encrypt("123456"), row.Password);
        Assert.True(Validator.TryValidateObject(row, new ValidationContext(row), null, true));
        Assert.Equal(new long[] { 11, 12 }, Ids(await _client.Get($"/api/user/own-roles?userId={id}")));
        Assert.Equal(org, (await _client.Get($"/api/user/own-ext-orgs?userId={id}"))[0].GetProperty("orgId").GetInt64());
        Assert.Equal("D1018", (await _client.Post("/api/user/add", new { tenantId = Tenant, account })).Code());
        Assert.True((await _client.Post("/api/user/add", new { tenantId = N(), account })).GetInt64() > 0);
    }

    /// <summary>
    /// Update is expected to force the user offline only when the roles or the primary org change.
    /// </summary>
    [Fact]
    public async Task UpdateReplacesRolesAndExtOrgsAndForcesOfflineOnlyOnChange()
    {
        long org = Org(), org2 = Org();
        var (id, account) = await Add(orgId: org, roles: [21], extOrgs: [org2]);
        var other = await Add();
        // extOrgIds is always empty, so every successful update here clears the user's ext orgs.
        object Body(long o, long[] roles, string acc = null) => new { id, tenantId = Tenant, account = acc ?? account, realName = "changed", orgId = o, roleIds = roles, extOrgIds = Array.Empty<object>() };
        // Taking another user's account within the tenant is refused with the same code as a
        // duplicate add.
        Assert.Equal("D1018", (await _client.Post("/api/user/update", Body(org, [21], other.Account))).Code());
        Online(id);
        Assert.True((await _client.Post("/api/user/update", Body(org, [21]))).GetBoolean());
        Assert.True(IsOnline(id));
        Assert.Equal("changed", Row(id).RealName);
        Assert.Empty((await _client.Get($"/api/user/own-ext-orgs?userId={id}")).EnumerateArray());
        // Changing roles from [21] to [22, 23] removes the online row.
        Assert.True((await _client.Post("/api/user/update", Body(org, [22, 23]))).GetBoolean());
        Assert.False(IsOnline(id));
        Assert.Equal(new long[] { 22, 23 }, Ids(await _client.Get($"/api/user/own-roles?userId={id}")));
        Online(id);
        // Changing only the primary org also forces the user offline.
        Assert.True((await _client.Post("/api/user/update", Body(org2, [22, 23]))).GetBoolean());
        Assert.False(IsOnline(id));
        Assert.Equal(org2, Row(id).OrgId);
    }

    [Fact]
    public async Task DeleteRefusesSuperAdminAndOneselfAndRemovesLinks()
    {
        // Account type 2 is the type whose deletion is refused with D1001.
        var admin = await Add(type: 2);
        Assert.Equal("D1001", (await _client.Post("/api/user/delete", new { id = admin.Id })).Code());
        var (id, _) = await Add(roles: [31], extOrgs: [Org()]);
        // A token for the target user itself triggers the self-delete guard.
        Assert.Equal("D1004", (await As(id).Post("/api/user/delete", new { id })).Code());
        Assert.True((await _client.Post("/api/user/delete", new { id })).GetBoolean());
        Assert.False(Db.Queryable<User>().Where(u => u.Id == id).Any());
        Assert.False(Db.Queryable<UserRole>().Where(u => u.UserId == id).Any());
        // ClearFilter is needed here so ext-org links hidden by global filters would still be
        // counted.
        Assert.False(Db.Queryable<UserExtOrganization>().ClearFilter().Where(u => u.UserId == id).Any());
    }

    [Fact]
    public async Task PageFiltersByOrgTreeAndFieldsAndNamesExtOrgs()
    {
        // other uses code "x", which makes its display name distinguishable from the default "c"
        // orgs.
        long top = Org(), child = Org(top), other = Org(code: "x");
        // A unique name used as the filter, so only this test's three users match.
        var name = "pg" + N();
        // Phone suffix example: N() = 1791000000050 gives 50, so the phone is "13950".
        var a = await Add(orgId: top, name: name, phone: "139" + N() % 100000000);
        var b = await Add(orgId: child, name: name, extOrgs: [other]);
        await Add(orgId: other, name: name);
        async Task<long[]> Page(string query) => (await _client.Get($"/api/user/page?filter={name}&{query}")).GetProperty("items").EnumerateArray().Select(u => u.GetProperty("id").GetInt64()).Order().ToArray();
        // Filtering by top also returns b, whose org is top's child, so the filter covers the
        // whole subtree.
        Assert.Equal(new[] { a.Id, b.Id }, await Page($"orgId={top}"));
        Assert.Equal(new[] { b.Id }, await Page($"orgId={child}"));
        Assert.Equal(new[] { a.Id }, await Page($"phone={Row(a.Id).Phone}"));
        var withoutExtOrgs = (await _client.Get($"/api/user/page?filter={name}&phone={Row(a.Id).Phone}")).GetProperty("items")[0];
        // A user with no ext orgs gets null rather than an empty string.
        Assert.Equal(JsonValueKind.Null, withoutExtOrgs.GetProperty("extOrgNames").ValueKind);
        // Every freshly added user has a status other than 2, so none match.
        Assert.Empty(await Page("status=2"));
        Assert.Empty(await Page($"beginDate={DateTime.Now.AddDays(1):yyyy-MM-dd}"));
        // An end date of tomorrow includes all three users created today.
        Assert.Equal(3, (await Page($"endDate={DateTime.Now.AddDays(1):yyyy-MM-dd}")).Length);
        // child has no sub-orgs and only b belongs to it, so item is b.
        var item = (await _client.Get($"/api/user/page?orgId={child}")).GetProperty("items")[0];
        Assert.Equal($"x-org{other}", item.GetProperty("extOrgNames").GetString());
        Assert.Equal($"c-org{child}", item.GetProperty("orgName").GetString());
    }

    [Fact]
    public async Task UsersListsIdsByOrgsAndPositions()
    {
        long org = Org(), position = N();
        var a = await Add(orgId: org, positionId: position);
        var b = await Add(orgId: org);
        // Filtering by org returns both users; filtering by position returns only a, the one given
        // that position.
        Assert.Equal(new[] { a.Id, b.Id }, Ids(await _client.Post("/api/user/users", new { orgIds = new[] { org } })));
        Assert.Equal(new[] { a.Id }, Ids(await _client.Post("/api/user/users", new { positionIds = new[] { position } })));
    }

    [Fact]
    public async Task BaseInfoHidesPasswordAndUpdateKeepsGuardedColumns()
    {
        long org = Org();
        var (id, account) = await Add(orgId: org);
        var me = As(id, account);
        var info = await me.Get("/api/user/base-info");
        Assert.Equal(account, info.GetProperty("account").GetString());
        // The password field is present in the response but null.
        Assert.Equal(JsonValueKind.Null, info.GetProperty("password").ValueKind);
        var before = Row(id);
        // Guarded fields (account, password, account type, org, position) are sent with new values
        // to prove the endpoint ignores them.
        Assert.True((await me.Post("/api/user/base-info", new { tenantId = Tenant, account = "x" + id, password = "p", accountType = 2, orgId = 1, positionId = 1, realName = "Based", status = 1 })).GetBoolean());
        var after = Row(id);
        // PositionId stays 0 because Add sent 0; only RealName changes.
        Assert.Equal(("Based", account, before.Password, before.AccountType, org, 0L), (after.RealName, after.Account, after.Password, after.AccountType, after.OrgId, after.PositionId));
    }

    [Fact]
    public async Task SetStatusGuardsAndBlacklistsDisabledUsers()
    {
        var (id, _) = await Add();
        var admin = await Add(type: 2);
        // Each guard is checked before the valid calls: disabling oneself gives D1011, disabling a
        // type 2 user gives D1013, and status 9 gives D1016.
        Assert.Equal("D1011", (await As(id).Post("/api/user/set-status", new { id, status = 2 })).Code());
        Assert.Equal("D1013", (await _client.Post("/api/user/set-status", new { id = admin.Id, status = 2 })).Code());
        Assert.Equal("D1016", (await _client.Post("/api/user/set-status", new { id, status = 9 })).Code());
        Online(id);
        Assert.True((await _client.Post("/api/user/set-status", new { id, status = 2 })).GetBoolean());
        Assert.True(Cache.ExistKey($"sys_blacklist:{id}"));
        Assert.False(IsOnline(id));
        Assert.Equal(Model.BaseStatus.Disable, Row(id).Status);
        Assert.True((await _client.Post("/api/user/set-status", new { id, status = 1 })).GetBoolean());
        Assert.False(Cache.ExistKey($"sys_blacklist:{id}"));
    }

    [Fact]
    public async Task GrantRoleReplacesTheRolesAndEmptyingRolesOrExtOrgsClearsTheButtonCache()
    {
        long org = Org(), ext = Org();
        var (id, _) = await Add(orgId: org, roles: [41], extOrgs: [ext]);
        Assert.True((await _client.Post("/api/user/grant-role", new { userId = id, roleIds = new[] { 42, 43 } })).GetBoolean());
        Assert.Equal(new long[] { 42, 43 }, Ids(await _client.Get($"/api/user/own-roles?userId={id}")));
        // Own organizations are the primary org plus the ext orgs, so both ids come back.
        Assert.Equal(new[] { org, ext }.Order(), Ids(await _client.Get($"/api/user/own-organizations?userId={id}")));
        var key = $"sys_user_button:{id}:web";
        // The button cache is seeded by hand so that clearing the roles can be seen removing it.
        Cache.Set(key, new List<string> { "a:b" });
        Assert.True((await _client.Post("/api/user/grant-role", new { userId = id, roleIds = Array.Empty<long>() })).GetBoolean());
        Assert.Empty(Ids(await _client.Get($"/api/user/own-roles?userId={id}")));
        Assert.False(Cache.ExistKey(key));
        Cache.Set(key, new List<string> { "a:b" });
        // Emptying ext orgs through the service removes the same button cache key.
        Assert.True(await app.Service(sp => sp.GetRequiredService<UserExtOrganizationService>()).UpdateUserExtOrgAsync(id, []));
        Assert.False(Cache.ExistKey(key));
    }

    [Fact]
    public async Task ChangeAndResetPassword()
    {
        var (id, account) = await Add();
        var me = As(id, account);
        // A wrong old password gives D1007, and reusing the old password gives D1031.
        Assert.Equal("D1007", (await me.Post("/api/user/change-password", new { passwordOld = "bad", passwordNew = "n1" })).Code());
        Assert.Equal("D1031", (await me.Post("/api/user/change-password", new { passwordOld = "123456", passwordNew = "123456" })).Code());
        Assert.True((await me.Post("/api/user/change-password", new { passwordOld = "123456", passwordNew = "n1" })).GetBoolean());
        Assert.Equal(MD5Encryption.Encrypt("n1"), Row(id).Password);
        // Reset returns the default password in plain text and stores its MD5.
        Assert.Equal("123456", (await _client.Post("/api/user/reset-password", new { id })).GetString());
        Assert.Equal(MD5Encryption.Encrypt("123456"), Row(id).Password);
    }

    [Fact]
    public async Task UnlockLoginRemovesTheErrorCount()
    {
        var (id, account) = await Add();
        // The error counter is keyed by account, not id, while the unlock request names the user
        // by id.
        Cache.Set($"sys_password_error_times:{account}", 5);
        await _client.Post("/api/user/unlock-login", new { id });
        Assert.False(Cache.ExistKey($"sys_password_error_times:{account}"));
    }

    [Fact]
    public async Task AvatarAndSignatureReplaceTheOldFiles()
    {
        var (id, _) = await Add();
        long oldAvatar = N(), oldSignature = N();
        await Db.Updateable<User>().SetColumns(u => u.Avatar == $"/f/{oldAvatar}.jpg").SetColumns(u => u.Signature == $"/f/{oldSignature}.png").Where(u => u.Id == id).ExecuteCommandAsync();
        // The test expects the app to resolve "/f/" urls to files in this temp folder, so writing
        // them here lets the deletion be observed.
        var folder = Path.Combine(Path.GetTempPath(), "rendanix-tests-files");
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, oldAvatar + ".jpg"), "a");
        File.WriteAllText(Path.Combine(folder, oldSignature + ".png"), "s");
        using var scope = app.Services.CreateScope();
        // The service reads the current user from the UserId claim on the accessor's HttpContext,
        // so a fake context is installed for these direct calls.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = new DefaultHttpContext { RequestServices = scope.ServiceProvider, User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("UserId", id.ToString())], "t")) };
        var users = scope.ServiceProvider.GetRequiredService<UserService>();
        Assert.True(await users.UpdateAvatarAsync("/f/new.jpg"));
        Assert.True(await users.UpdateSignatureAsync("/f/new.png"));
        // Cleared after the calls so the fake context does not linger in the shared accessor.
        scope.ServiceProvider.GetRequiredService<IHttpContextAccessor>().HttpContext = null;
        Assert.False(File.Exists(Path.Combine(folder, oldAvatar + ".jpg")));
        Assert.False(File.Exists(Path.Combine(folder, oldSignature + ".png")));
        Assert.Equal(("/f/new.jpg", "/f/new.png"), (Row(id).Avatar, Row(id).Signature));
    }

    [Fact]
    public async Task SyncDeletesUpdatesAndInsertsAndPublishesOnlySuccess()
    {
        using var scope = app.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<UserService>();
        var e = "user.sync." + N();
        Task<bool> Sync(long businessId, AddUserRequest data, bool deleted = false, string ev = null) =>
            users.SyncAsync(new SyncRequest<AddUserRequest> { Id = 1, TableName = "User", BusinessId = businessId, Data = data, IsDeleted = deleted, ResultEventId = ev ?? e });
        var (id, account) = await Add();
        Assert.True(await Sync(id, new AddUserRequest { TenantId = Tenant, Account = account, RealName = "byId" }));
        Assert.Equal("byId", Row(id).RealName);
        Assert.True(await Sync(0, new AddUserRequest { TenantId = Tenant, Account = account, RealName = "byAccount" }));
        Assert.Equal("byAccount", Row(id).RealName);
        var fresh = "uc" + N();
        Assert.False(await Sync(0, new AddUserRequest { TenantId = Tenant, Account = fresh }, ev: ""));
        Assert.True(Db.Queryable<User>().Where(u => u.Account == fresh).Any());
        Assert.True(await Sync(id, null, deleted: true));
        Assert.False(Db.Queryable<User>().Where(u => u.Id == id).Any());
        var failed = "user.sync.fail." + N();
        // Sync with no business id and no data fails and publishes nothing under its own event id.
        Assert.False(await Sync(0, null, ev: failed));
        Assert.Equal(3, (await app.Published(e)).Length);
        Assert.Empty(await app.Published(failed));
    }
}
