// Stand-in for the Furion framework: App, the global access to services, options and configuration.
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Furion;

/// <summary>Services, options and configuration of the running application (set by UseInject).</summary>
public static class App
{
    /// <summary>The root service provider.</summary>
    public static IServiceProvider RootServices { get; internal set; }

    private static IConfiguration _configuration;
    private static readonly HttpContextAccessor Accessor = new();

    /// <summary>The current request's configuration when there is a request, else the application's.</summary>
    public static IConfiguration Configuration
    {
        get => HttpContext?.RequestServices.GetService<IConfiguration>() ?? _configuration;
        internal set => _configuration = value;
    }

    public static HttpContext HttpContext => Accessor.HttpContext;

    public static ClaimsPrincipal User => HttpContext?.User;

    /// <summary>The current request's services when there is a request, else the root provider.</summary>
    private static IServiceProvider Services => HttpContext?.RequestServices ?? RootServices;

    public static object GetService(Type type) => Services.GetService(type);

    public static T GetService<T>() => Services.GetService<T>();

    public static T GetRequiredService<T>() => Services.GetRequiredService<T>();

    public static T GetOptions<T>() where T : class => Services.GetRequiredService<IOptions<T>>().Value;

    /// <summary>The value at the configuration path.</summary>
    public static T GetConfig<T>(string path, bool loadPostConfigure = false) => Configuration.GetSection(path).Get<T>();
}
