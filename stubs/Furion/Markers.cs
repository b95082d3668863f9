// Stand-in for the Furion framework: dependency-injection and dynamic API markers, ApiDescriptionSettings.
namespace Furion.DependencyInjection
{
    /// <summary>Registered by AddInject as transient.</summary>
    public interface ITransient { }

    /// <summary>Registered by AddInject as scoped.</summary>
    public interface IScoped { }

    /// <summary>Registered by AddInject as singleton.</summary>
    public interface ISingleton { }

    /// <summary>Marker only; the registration is the same.</summary>
    public interface IPrivateDependency { }
}

namespace Furion.DynamicApiController
{
    /// <summary>A class implementing it is a controller at /api/{name less "Service"}/{action}.</summary>
    public interface IDynamicApiController { }
}

namespace Microsoft.AspNetCore.Mvc
{
    /// <summary>API grouping and the action name of a dynamic API.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public sealed class ApiDescriptionSettingsAttribute(params string[] groups) : Attribute
    {
        public string[] Groups { get; } = groups;
        public string Name { get; set; }
        public string Module { get; set; }
        public int Order { get; set; }
    }
}
