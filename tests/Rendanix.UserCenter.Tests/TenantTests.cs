using System.Net;
using Rendanix.UserCenter.DataEntity;
using Xunit;

namespace Rendanix.UserCenter.Tests;

[Collection(AppCollection.Name)]
public class TenantTests(UserCenterApp app)
{
    private readonly HttpClient _client = app.Client();

    [Fact]
    public async Task OptionsNeedNoTokenButOtherActionsDo()
    {
        var anonymous = app.Client(null);
        Assert.Equal(HttpStatusCode.OK, (await anonymous.GetAsync("/api/tenant/options")).StatusCode);
        Assert.Equal(HttpStatusCode.Unauthorized, (await anonymous.GetAsync("/api/tenant/page")).StatusCode);
    }

    [Fact]
    public async Task AddCreatesTheTenantWithItsAdministration()
    {
        Assert.True((await _client.Post("/api/tenant/add", new { name = "Add Hospital", adminAccount = "add-admin", phone = "13800000001" })).GetBoolean());
        var page = await _client.Get("/api/tenant/page?name=Add%20Hospital");
        Assert.Equal("add-admin", page.GetProperty("items")[0].GetProperty("adminAccount").GetString());
    }
}
