/*
 * Integration tests drive the user center's CAP subscribers end to end: each test publishes a
 * message under the shared topic prefix through the app's ICapPublisher, then polls storage until
 * the expected effect shows. Sync requests carry a fresh ResultEventId, and the subscriber's
 * SyncResult is read back from what the app records as published under that name. Until is the
 * polling loop behind both Row and Published. Random tenant and user ids and Guid-based codes keep
 * tests sharing one app from matching each other's rows.
 */
using System.Text.Json;
using DotNetCore.CAP;
using DotNetCore.CAP.Internal;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.DataSync;
using Rendanix.Enums;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using SqlSugar;
using Xunit;

namespace Rendanix.UserCenter.Tests;

[Collection(AppCollection.Name)]
public class CapSubscriberTests(UserCenterApp app)
{
    private const string Topic = "Rendanix.UserCenter.";
    private ISqlSugarClient Db => app.Db;
    private static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N")[..12];

    private Task Publish(string topic, object body) => app.Services.GetRequiredService<ICapPublisher>().PublishAsync(Topic + topic, body);

    /// <summary>
    /// The first read is immediate; the delay sits in the increment, so it only follows a failed
    /// check, giving 100 tries about 100 ms apart (roughly ten seconds) before failing. An
    /// exception thrown by read ends the loop at once.
    /// </summary>
    private static async Task<T> Until<T>(Func<Task<T>> read, Func<T, bool> ok)
    {
        for (var i = 0; i < 100; i++, await Task.Delay(100))
            if (await read() is var value && ok(value)) return value;
        throw new Xunit.Sdk.XunitException("timed out");
    }

    /// <summary>
    /// ClearFilter removes the query filters, so rows those filters would hide (such as
    /// soft-deleted patients) are still found; ok lets a caller wait for an updated value, not just
    /// for the row to exist.
    /// </summary>
    private Task<T> Row<T>(Func<T, bool> match, Func<T, bool> ok = null) =>
        Until(() => Task.FromResult(Db.Queryable<T>().ClearFilter().ToList().FirstOrDefault(match)), r => r != null && (ok == null || ok(r)));

    /// <summary>The sync result published under <paramref name="name"/>, read back from CAP's storage.</summary>
    private async Task<SyncResult> Published(string name)
    {
        // Single fails if more than one message was stored under the name; only its Value property
        // is deserialized, with web options (camelCase, case-insensitive).
        var contents = await Until(() => app.Published(name), p => p.Length > 0);
        return JsonDocument.Parse(contents.Single()).RootElement.GetProperty("Value").Deserialize<SyncResult>(JsonSerializerOptions.Web);
    }

    private async Task<long> Sync<T>(string topic, T data, long id, long businessId = 0, bool deleted = false)
    {
        var name = Unique("test.result.");
        // TableName is a fixed placeholder; the fresh ResultEventId ties the result back to this
        // call.
        await Publish(topic, new SyncRequest<T> { Id = id, BusinessId = businessId, IsDeleted = deleted, TableName = "t", Data = data, ResultEventId = name });
        var result = await Published(name);
        Assert.Equal((id, SyncStatus.Success), (result.Id, result.SyncStatus));
        // BusinessId is the id of the row the subscriber inserted, updated or deleted.
        return result.BusinessId;
    }

    [Fact]
    public void EachSubscriberIsFoundOnceWithItsGroup()
    {
        // Each entry is topic plus the first dot-separated part of the group, e.g.
        // "Rendanix.UserCenter.Organization:Sync|Organization"; both sides are ordered, so
        // discovery order does not matter, while a subscriber registered twice gives an extra
        // entry and fails the test.
        var found = app.Services.GetRequiredService<IConsumerServiceSelector>().SelectCandidates()
            .Where(c => c.TopicName.StartsWith(Topic)).Select(c => $"{c.TopicName}|{c.Attribute.Group.Split('.')[0]}").Order();
        var expected = new[] { "Organization:Sync", "Position:Sync", "UserExtOrganization:Sync" }.Select(t => $"{Topic}{t}|{t.Split(':')[0]}")
            .Concat(new[] { "Set", "SetGender", "SetCardType", "SetEmploymentStatus", "SetCultureLevel", "SetPoliticalStatus", "Sync", "Delete" }
                .Select(t => $"{Topic}Patient:{t}|Patient")).Order();
        Assert.Equal(expected, found);
    }

    [Fact]
    public async Task OrganizationSyncInsertsUnderTheTenantRootAndUpdatesByCode()
    {
        // A new tenant in 1..2^40 makes the first organization synced for it the root, which the
        // second one is expected to sit under.
        var tenant = Random.Shared.NextInt64(1, 1L << 40);
        var (root, code) = (Unique("root"), Unique("org"));
        var rootId = await Sync("Organization:Sync", new AddOrganizationRequest { TenantId = tenant, Name = root, Code = root }, 1);
        var childId = await Sync("Organization:Sync", new AddOrganizationRequest { TenantId = tenant, Name = "first", Code = code }, 2);
        Assert.Equal(rootId, (await Row<Organization>(o => o.Id == childId)).ParentId);
        // The same code synced again must update the existing row rather than insert.
        Assert.Equal(childId, await Sync("Organization:Sync", new AddOrganizationRequest { TenantId = tenant, Name = "second", Code = code }, 2));
        await Row<Organization>(o => o.Id == childId, o => o.Name == "second");
        // the root itself synced again stays the root
        Assert.Equal(rootId, await Sync("Organization:Sync", new AddOrganizationRequest { TenantId = tenant, Name = root + "-2", Code = root }, 1, rootId));
        await Row<Organization>(o => o.Id == rootId, o => o.Name == root + "-2" && o.ParentId == 0);
    }

    [Fact]
    public async Task PositionSyncInsertsAndUpdatesByCodeOrName()
    {
        var code = Unique("pos");
        var id = await Sync("Position:Sync", new AddPositionRequest { TenantId = 1300000000001, Name = code, Code = code }, 3);
        Assert.Equal(code, (await Row<Position>(p => p.Id == id)).Name);
        Assert.Equal(id, await Sync("Position:Sync", new AddPositionRequest { TenantId = 1300000000001, Name = code + "-2", Code = code }, 3));
        await Row<Position>(p => p.Id == id, p => p.Name == code + "-2");
        // Code is left out here, so the match has to come from the name set by the previous sync.
        Assert.Equal(id, await Sync("Position:Sync", new AddPositionRequest { TenantId = 1300000000001, Name = code + "-2", Remark = "by name" }, 3));
        await Row<Position>(p => p.Id == id, p => p.Remark == "by name");
    }

    [Fact]
    public async Task UserExtOrganizationSyncInsertsUpdatesSetsDirectAndDeletes()
    {
        // The user is inserted directly, with an id in [2^50, 2^51), so it exists before the sync
        // refers to it.
        var userId = Random.Shared.NextInt64(1L << 50, 1L << 51);
        Db.Insertable(new User { Id = userId, Account = Unique("ueo"), TenantId = 1300000000001 }).ExecuteCommand();
        var request = new SetUserExtOrganizationRequest { UserId = userId, OrgId = 11, PositionId = 21, JobNum = "J1" };
        var id = await Sync("UserExtOrganization:Sync", request, 4);
        var row = await Row<UserExtOrganization>(e => e.Id == id);
        Assert.Equal((userId, 11L, 21L), (row.UserId, row.OrgId, row.PositionId));

        request.PositionId = 22;
        Assert.Equal(id, await Sync("UserExtOrganization:Sync", request, 4));
        await Row<UserExtOrganization>(e => e.Id == id, e => e.PositionId == 22);

        // With IsDirect the organization, position and job number are expected on the User row
        // itself.
        await Sync("UserExtOrganization:Sync", new SetUserExtOrganizationRequest { UserId = userId, OrgId = 12, PositionId = 23, JobNum = "J9", IsDirect = true }, 5);
        await Row<User>(u => u.Id == userId, u => (u.OrgId, u.PositionId, u.JobNum) == (12, 23, "J9"));

        // A delete sends null data and the row id as BusinessId; the row must then be absent even
        // without clearing filters.
        Assert.Equal(id, await Sync<SetUserExtOrganizationRequest>("UserExtOrganization:Sync", null, 4, id, true));
        Assert.Empty(Db.Queryable<UserExtOrganization>().Where(e => e.Id == id).ToList());
    }

    [Fact]
    public async Task PatientSetAndSettersChangeThePatient()
    {
        var card = Unique("P");
        // Patient:Set has no result event, so the new id is found by polling for the unique card
        // number.
        await Publish("Patient:Set", new SetPatientRequest { CardType = CardType.Passport, IdCardNum = card, Name = "Set Patient" });
        var id = (await Row<Patient>(p => p.IdCardNum == card)).Id;
        await Publish("Patient:SetGender", new SetGenderRequest { Id = id, Gender = Gender.Female });
        await Publish("Patient:SetCardType", new SetCardTypeRequest { Id = id, CardType = CardType.Other });
        await Publish("Patient:SetEmploymentStatus", new SetEmploymentStatusRequest { Id = id, EmploymentStatus = EmploymentStatus.Retired });
        await Publish("Patient:SetCultureLevel", new SetCultureLevelRequest { Id = id, CultureLevel = CultureLevel.Master });
        await Publish("Patient:SetPoliticalStatus", new SetPoliticalStatusRequest { Id = id, PoliticalStatus = PoliticalStatus.JiuSan });
        // The five setters are published without waiting, so this waits until all five values have
        // landed.
        await Row<Patient>(p => p.Id == id, p => (p.Gender, p.CardType, p.EmploymentStatus, p.CultureLevel, p.PoliticalStatus)
            == (Gender.Female, CardType.Other, EmploymentStatus.Retired, CultureLevel.Master, PoliticalStatus.JiuSan));
    }

    [Fact]
    public async Task PatientSyncInsertsAndDeleteSoftDeletes()
    {
        var card = Unique("S");
        var id = await Sync("Patient:Sync", new SetPatientRequest { CardType = CardType.Passport, IdCardNum = card, Name = "Synced" }, 6);
        Assert.Equal("Synced", (await Row<Patient>(p => p.Id == id)).Name);
        // The row must remain with IsDeleted set; Row still sees it because it clears the query
        // filters.
        await Publish("Patient:Delete", new KeyPatientRequest { Id = id });
        await Row<Patient>(p => p.Id == id, p => p.IsDeleted);
    }
}
