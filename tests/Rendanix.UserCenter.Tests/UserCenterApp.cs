/*
 * Runs the application's Program on an in-memory test server whose Bearer validation is configured
 * to accept tokens this class signs with a random key. Token builds those tokens from claims,
 * Client attaches one to a new HttpClient, and the HttpExtensions methods send requests and parse
 * the JSON answers. The collection definition makes xUnit create a single UserCenterApp and hand
 * it to every test class marked with the "app" collection.
 */
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text.Json;
using DotNetCore.CAP.Messages;
using DotNetCore.CAP.Monitoring;
using DotNetCore.CAP.Persistence;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;
using SqlSugar;
using Xunit;

namespace Rendanix.UserCenter.Tests;

/// <summary>
/// The real Program on a test server, signing its own tokens. One instance serves all tests:
/// the framework keeps the root services in static fields.
/// </summary>
public class UserCenterApp : WebApplicationFactory<Program>
{
    /// <summary>
    /// Default UserId of tokens, the super administrator in these tests.
    /// </summary>
    public const long SuperAdminId = 1300000000111;
    private const string Issuer = "rendanix-tests";
    /// <summary>
    /// Generated once per process; the same bytes go into the server configuration and into every
    /// token's signature.
    /// </summary>
    private static readonly byte[] SigningKey = RandomNumberGenerator.GetBytes(32);

    protected override void ConfigureWebHost(IWebHostBuilder builder)
    {
        // Issuer, audience and signing key are overridden so the server validates exactly the
        // tokens Token creates.
        builder.UseSetting("Authentication:Schemes:Bearer:ValidIssuer", Issuer);
        builder.UseSetting("Authentication:Schemes:Bearer:ValidAudiences:0", Issuer);
        builder.UseSetting("Authentication:Schemes:Bearer:SigningKeys:0:Issuer", Issuer);
        builder.UseSetting("Authentication:Schemes:Bearer:SigningKeys:0:Value", Convert.ToBase64String(SigningKey));
        // Uploaded files go to a folder under the system temp path.
        builder.UseSetting("FileCenter:Folder", Path.Combine(Path.GetTempPath(), "rendanix-tests-files"));
    }

    /// <summary>
    /// Claims are all strings; account type 2 is the super administrator, and the tenant id
    /// defaults to 1300000000001.
    /// </summary>
    public static string Token(long userId = SuperAdminId, int accountType = 2, long tenantId = 1300000000001, long orgId = 0, string account = "superadmin")
    {
        return new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = Issuer,
            Audience = Issuer,
            Claims = new Dictionary<string, object>
            {
                ["UserId"] = userId.ToString(),
                ["Account"] = account,
                ["RealName"] = account,
                ["TenantId"] = tenantId.ToString(),
                ["OrgId"] = orgId.ToString(),
                ["AccountType"] = accountType.ToString()
            },
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(SigningKey), SecurityAlgorithms.HmacSha256)
        });
    }

    /// <summary>A client signed in with <paramref name="token"/> (the super administrator by default); null token: anonymous.</summary>
    public HttpClient Client(string token = "")
    {
        var client = CreateClient();
        // The default "" stands for "not given", leaving null free to mean "no header".
        token = token == "" ? Token() : token;
        if (token != null) client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }

    /// <summary>
    /// Each call creates a new scope, so scoped services can be resolved outside a request.
    /// </summary>
    public T Service<T>(Func<IServiceProvider, T> get) => get(Services.CreateScope().ServiceProvider);

    /// <summary>
    /// Resolved from the root provider, so the tests and the server share one client.
    /// </summary>
    public ISqlSugarClient Db => Services.GetRequiredService<ISqlSugarClient>();

    /// <summary>The contents of the messages published under <paramref name="name"/>, as CAP stored them.</summary>
    public async Task<string[]> Published(string name) => (await Services.GetRequiredService<IDataStorage>().GetMonitoringApi()
        .GetMessagesAsync(new MessageQueryDto { MessageType = MessageType.Publish, Name = name, PageSize = 50 })).Items.Select(x => x.Content).ToArray();
}

[CollectionDefinition(Name)]
public class AppCollection : ICollectionFixture<UserCenterApp>
{
    /// <summary>
    /// Test classes join the shared fixture by naming this collection in their Collection
    /// attribute.
    /// </summary>
    public const string Name = "app";
}

public static class HttpExtensions
{
    /// <summary>
    /// Web defaults use camelCase names and case-insensitive matching, as the API expects.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static async Task<JsonElement> Read(this HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // A 400 is passed through so Code can read its error body; any other failure throws with
        // the status and the body.
        if (!response.IsSuccessStatusCode && (int)response.StatusCode != 400)
            throw new Xunit.Sdk.XunitException($"{(int)response.StatusCode}: {text}");
        // An empty body gives a default element (ValueKind Undefined); Clone detaches the element
        // from the parsed document.
        return text.Length == 0 ? default : JsonDocument.Parse(text).RootElement.Clone();
    }

    /// <summary>
    /// Each helper sends the request and parses the answer through Read.
    /// </summary>
    public static async Task<JsonElement> Get(this HttpClient client, string url) => await (await client.GetAsync(url)).Read();
    public static async Task<JsonElement> Post(this HttpClient client, string url, object body) => await (await client.PostAsJsonAsync(url, body, Json)).Read();
    public static async Task<JsonElement> Put(this HttpClient client, string url, object body) => await (await client.PutAsJsonAsync(url, body, Json)).Read();
    public static async Task<JsonElement> Delete(this HttpClient client, string url) => await (await client.DeleteAsync(url)).Read();

    /// <summary>The error code of a friendly (400) answer.</summary>
    public static string Code(this JsonElement answer) => answer.ValueKind == JsonValueKind.Object && answer.TryGetProperty("code", out var code) ? code.GetString() : null;
}
