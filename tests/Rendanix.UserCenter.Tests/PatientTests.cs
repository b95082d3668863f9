using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;
using Rendanix.DataAccess.SqlSugar;
using Rendanix.DataSync;
using Rendanix.Enums;
using Rendanix.Service;
using Rendanix.UserCenter.DataEntity;
using Rendanix.UserCenter.Request;
using SqlSugar;
using Xunit;

namespace Rendanix.UserCenter.Tests;

/// <summary>
/// xUnit runs every class in this collection one after another against one shared app and database,
/// so each test narrows its queries by Tag or by the ids it created.
/// </summary>
[Collection(AppCollection.Name)]
public class PatientTests(UserCenterApp app)
{
    private readonly HttpClient _client = app.Client();
    /// <summary>
    /// Eight hex characters fixed for the run and appended to names and card numbers, so rows left
    /// in the database by earlier runs don't match this run's filters.
    /// </summary>
    private static readonly string Tag = Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// A random start gives repeated runs different card numbers. Interlocked keeps concurrent
    /// callers from drawing the same value.
    /// </summary>
    private static int _seq = Random.Shared.Next(400);

    // A valid mainland identity card number of someone born 1990-03-07 (an even sequence: a woman).
    private static string IdCard()
    {
        // Region 110101, then birth 19900307, then three sequence digits. A _seq of 123 becomes
        // 124, giving "248". The % 1000 keeps the value within 000–998.
        var s = $"11010119900307{Interlocked.Increment(ref _seq) * 2 % 1000:D3}";
        // Weights for the 17 body digits. The weighted sum mod 11 indexes the check-character
        // table, so a remainder of 2 yields 'X'.
        int[] w = [7, 9, 10, 5, 8, 4, 2, 1, 6, 3, 7, 9, 10, 5, 8, 4, 2];
        return s + "10X98765432"[s.Select((c, i) => (c - '0') * w[i]).Sum() % 11];
    }

    private Task<JsonElement> Set(object body) => _client.Post("/api/patient/set", body);
    private Task<JsonElement> Get(string query) => _client.Get("/api/patient/get?" + query);
    private Task<JsonElement> SetGender(long id) => _client.Post("/api/patient/set-gender", new { id, gender = 1 });
    private static long[] Ids(JsonElement items) => items.EnumerateArray().Select(x => x.GetProperty("id").GetInt64()).ToArray();

    /// <summary>
    /// The set endpoint answers only true or false, so the new id is read back through get-id by
    /// card type and number.
    /// </summary>
    private async Task<long> Add(string name, string card, int cardType = 1, int employmentStatus = 0, string retrievalCode = null)
    {
        Assert.True((await Set(new { name, cardType, idCardNum = card, employmentStatus, retrievalCode })).GetBoolean());
        return (await _client.Get($"/api/patient/get-id?cardType={cardType}&idCardNum={card}")).GetInt64();
    }

    /// <summary>
    /// A count of 0 sets no cap; the keyword test gets all three matches back with it.
    /// </summary>
    private async Task<string[]> Simples(string keyword, int count = 0) =>
        (await _client.Get($"/api/patient/simples?keyword={keyword}&count={count}")).EnumerateArray().Select(x => x.GetProperty("name").GetString()).ToArray();

    [Fact]
    public async Task PageFiltersAndOrdersNewestModifiedFirst()
    {
        var n = "Pg" + Tag;
        var a = await Add(n + "A", $"PA{Tag}", employmentStatus: 1, retrievalCode: "ZS" + Tag);
        var b = await Add(n + "B", $"PB{Tag}");
        var c = await Add(n + "C", $"PC{Tag}");
        // Touching c, then a, then b makes b the newest and c the oldest modified, which fixes the
        // default order b, a, c.
        foreach (var id in new[] { c, a, b }) await SetGender(id);
        async Task<long[]> Page(object body) => Ids((await _client.Post("/api/patient/page", body)).GetProperty("items"));
        Assert.Equal([b, a, c], await Page(new { name = n }));
        // An explicit field and order replace the newest-modified default.
        Assert.Equal([a, b, c], await Page(new { name = n, field = "name", order = "asc" }));
        // Three matches at two per page leave only c on page 2, while totalCount still counts all
        // three.
        var second = await _client.Post("/api/patient/page", new { name = n, pageIndex = 2, pageSize = 2 });
        Assert.Equal(3, second.GetProperty("totalCount").GetInt32());
        Assert.Equal([c], Ids(second.GetProperty("items")));
        // The ids alone select here; a was touched after c, so it leads.
        Assert.Equal([a, c], await Page(new { ids = new[] { a, c } }));
        // "B"+Tag is only part of PB{Tag}, so a partial card number matches, but only under the
        // same card type.
        Assert.Equal([b], await Page(new { cardType = 1, idCardNum = "B" + Tag }));
        Assert.Empty(await Page(new { cardType = 2, idCardNum = "B" + Tag }));
        Assert.Equal([a], await Page(new { name = n, employmentStatus = 1 }));
        Assert.Equal([a], await Page(new { retrievalCode = "ZS" + Tag }));
    }

    [Fact]
    public async Task ListFiltersNewestModifiedFirst()
    {
        var n = "Ls" + Tag;
        var a = await Add(n + "A", $"LA{Tag}");
        var b = await Add(n + "B", $"LB{Tag}", employmentStatus: 2);
        // b is touched before a, so a is the newer and comes first.
        await SetGender(b);
        await SetGender(a);
        Assert.Equal([a, b], Ids(await _client.Post("/api/patient/list", new { name = n })));
        Assert.Equal([b], Ids(await _client.Post("/api/patient/list", new { name = n, employmentStatus = 2 })));
    }

    [Fact]
    public async Task GetTriesTheCardBeforeTheIdAndGetIdNeedsACardNumber()
    {
        var a = await Add("GtA" + Tag, $"GA{Tag}");
        var b = await Add("GtB" + Tag, $"GB{Tag}");
        // The card matches a while the id names b, and the card wins.
        Assert.Equal(a, (await Get($"cardType=1&idCardNum=GA{Tag}&id={b}")).GetProperty("id").GetInt64());
        // Under card type 2 the card matches nothing, so the lookup falls back to the id.
        Assert.Equal(b, (await Get($"cardType=2&idCardNum=GA{Tag}&id={b}")).GetProperty("id").GetInt64());
        // When neither the card nor id 1 finds a row, the body is empty rather than an error.
        Assert.Equal(JsonValueKind.Undefined, (await Get($"cardType=1&idCardNum=no{Tag}&id=1")).ValueKind);
        // A blank card number is rejected, while an unknown one yields 0.
        Assert.Equal("ErrInvalidRequest", (await _client.Get("/api/patient/get-id?cardType=1&idCardNum=%20")).Code());
        Assert.Equal(0, (await _client.Get($"/api/patient/get-id?cardType=1&idCardNum=no{Tag}")).GetInt64());
    }

    [Fact]
    public async Task SetFillsGenderAndBirthDateFromTheIdCardAndUpdatesTheSameCard()
    {
        var card = IdCard();
        // With card type 0, gender and birth date come from the number itself; neither is sent.
        var id = await Add("StA" + Tag, card, cardType: 0);
        var p = await Get($"id={id}");
        Assert.Equal(2, p.GetProperty("gender").GetInt32());
        Assert.StartsWith("1990-03-07", p.GetProperty("birthDate").GetString());
        // No id is sent: the same type and number update the existing row, and an explicit gender
        // overrides the derived one.
        Assert.True((await Set(new { cardType = 0, idCardNum = card, name = "StB" + Tag, gender = 1 })).GetBoolean());
        p = await Get($"id={id}");
        Assert.Equal(("StB" + Tag, 1), (p.GetProperty("name").GetString(), p.GetProperty("gender").GetInt32()));
        Assert.Equal([id], Ids(await _client.Post("/api/patient/list", new { cardType = 0, idCardNum = card })));
        // The stored row must still satisfy all of its own data-annotation rules.
        var row = app.Db.Queryable<Patient>().Where(x => x.Id == id).ToList().Single();
        Assert.True(System.ComponentModel.DataAnnotations.Validator.TryValidateObject(row, new(row), null, true));
    }

    [Fact]
    public async Task SettersCheckTheValueAndSkipAMissingId()
    {
        var id = await Add("Sr" + Tag, $"SR{Tag}");
        (string route, string field, int value)[] cases = [("set-gender", "gender", 2), ("set-card-type", "cardType", 3),
            ("set-employment-status", "employmentStatus", 1), ("set-culture-level", "cultureLevel", 4), ("set-political-status", "politicalStatus", 3)];
        foreach (var (route, field, value) in cases)
        {
            var url = "/api/patient/" + route;
            // 77 lies outside every one of these ranges.
            Assert.Equal("ErrValueNotInRange", (await _client.Post(url, new Dictionary<string, object> { ["id"] = id, [field] = 77 })).Code());
            // Id 1 has no patient, yet the call still reports success.
            Assert.True((await _client.Post(url, new Dictionary<string, object> { ["id"] = 1, [field] = value })).GetBoolean());
            Assert.True((await _client.Post(url, new Dictionary<string, object> { ["id"] = id, [field] = value })).GetBoolean());
            Assert.Equal(value, (await Get($"id={id}")).GetProperty(field).GetInt32());
        }
    }

    [Fact]
    public async Task DeleteIsSoftAndAMissingPatientIsNotFound()
    {
        var id = await Add("Dl" + Tag, $"DL{Tag}");
        Assert.True((await _client.Delete($"/api/patient/delete?id={id}")).GetBoolean());
        Assert.Equal(JsonValueKind.Undefined, (await Get($"id={id}")).ValueKind);
        // ClearFilter lifts the filter that hides deleted rows, so the row is still there with
        // IsDeleted set.
        Assert.True(app.Services.GetRequiredService<ISqlSugarClient>().Queryable<Patient>().ClearFilter().Where(x => x.Id == id).ToList().Single().IsDeleted);
        Assert.Equal("ErrNotFoundValue", (await _client.Delete($"/api/patient/delete?id={id}")).Code());
    }

    [Fact]
    public async Task SimplesAreCachedUntilAChange()
    {
        var n = "Sc" + Tag;
        await Add(n + "A", $"SA{Tag}");
        // This first call fills the cache.
        Assert.Single(await Simples(n));
        // a row written behind the service's back stays unseen while the list is cached
        Assert.True(await app.Service(p => p.GetRequiredService<ISqlSugarRepository<Patient>>())
            .InsertAsync(new Patient { Name = n + "B", CardType = CardType.Passport, IdCardNum = $"SB{Tag}" }));
        Assert.Single(await Simples(n));
        // Adding through the API drops the cache, so the reload also picks up the directly
        // inserted row.
        var c = await Add(n + "C", $"SC{Tag}");
        Assert.Equal(3, (await Simples(n)).Length);
        await _client.Delete($"/api/patient/delete?id={c}");
        // Deleting through the API drops the cache again, leaving A and B.
        Assert.Equal(2, (await Simples(n)).Length);
    }

    [Fact]
    public async Task KeywordSimplesPutTheMostSimilarFirstByTheConfiguredAlgorithm()
    {
        // Levenshtein ranks k, zzzk, kzzzz; Jaro-Winkler would rank k, kzzzz, zzzk.
        var k = "q" + Tag;
        string[] names = [k + "zzzz", "zzz" + k, k];
        // A fresh Guid per card number keeps reruns from colliding.
        for (var i = 0; i < 3; i++) await Add(names[i], $"S{i}{Guid.NewGuid():N}");
        Assert.Equal([k, "zzz" + k, k + "zzzz"], await Simples(k));
        // The cap applies after ranking and keeps the two most similar.
        Assert.Equal([k, "zzz" + k], await Simples(k, 2));
    }

    [Fact]
    public async Task SyncDeletesUpdatesOrInsertsAndPublishesOnlySuccess()
    {
        var svc = app.Service(p => p.GetRequiredService<IPatientService>());
        var ev = "test.patient.sync." + Tag;
        var card = $"SY{Tag}";
        // A null name makes a delete request with no data. Results go to this run's own event id
        // unless another is given.
        SyncRequest<SetPatientRequest> R(string name, string idCardNum, long businessId = 0, string eventId = null) => new()
        {
            Id = 7, TableName = "patient", BusinessId = businessId, IsDeleted = name == null, ResultEventId = eventId ?? ev,
            Data = name == null ? null : new() { Name = name + Tag, CardType = CardType.Passport, IdCardNum = idCardNum }
        };
        Task<string[]> Published() => app.Published(ev);
        async Task<string> Name(long id) => (await Get($"id={id}")).GetProperty("name").GetString();

        // With BusinessId 0 and an unknown card, the call inserts and publishes one message
        // carrying the new id.
        Assert.True(await svc.SyncAsync(R("Sy1", card)));
        var id = (await _client.Get($"/api/patient/get-id?cardType=1&idCardNum={card}")).GetInt64();
        Assert.Contains(id.ToString(), Assert.Single(await Published()));
        Assert.True(await svc.SyncAsync(R("Sy2", card)));
        Assert.Equal("Sy2" + Tag, await Name(id));
        // With a business id the row is found by id, so even its card number changes.
        Assert.True(await svc.SyncAsync(R("Sy3", card + "X", id)));
        Assert.Equal(("Sy3" + Tag, card + "X"), (await Name(id), (await Get($"id={id}")).GetProperty("idCardNum").GetString()));
        // An empty result event id makes the call report false, yet the rename is kept and nothing
        // reaches this test's event.
        Assert.False(await svc.SyncAsync(R("Sy4", card + "X", 0, "")));
        Assert.Equal("Sy4" + Tag, await Name(id));
        Assert.False(await svc.SyncAsync(R(null, null)));
        // Only the successful calls so far (172, 175, 177) published here.
        Assert.Equal(3, (await Published()).Length);
        Assert.True(await svc.SyncAsync(R(null, null, id)));
        Assert.Equal(JsonValueKind.Undefined, (await Get($"id={id}")).ValueKind);
        Assert.Equal(4, (await Published()).Length);
    }
}
