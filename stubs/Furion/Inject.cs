// Stand-in for the Furion framework: start-up (AddInject/UseInject), the DI scan and the dynamic API controllers.
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using Furion;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.EventBus;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Mvc.Routing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Extensions.DependencyInjection
{
    public static class FurionServiceCollectionExtensions
    {
        private static readonly Type[] Markers = [typeof(ITransient), typeof(IScoped), typeof(ISingleton), typeof(IPrivateDependency), typeof(IDynamicApiController)];

        /// <summary>
        /// Registers the ITransient/IScoped/ISingleton classes of <paramref name="assemblies"/> (default: the entry assembly)
        /// as themselves and their interfaces; with several markers the shortest lifetime wins. Adds the dynamic API
        /// controllers, the friendly-exception filter, the event bus and IHttpContextAccessor.
        /// </summary>
        public static IServiceCollection AddInject(this IServiceCollection services, params Assembly[] assemblies)
        {
            if (assemblies.Length == 0) assemblies = [Assembly.GetEntryAssembly()];
            foreach (var type in assemblies.SelectMany(a => a.GetTypes()).Where(t => t.IsClass && !t.IsAbstract))
            {
                ServiceLifetime? lifetime = typeof(ITransient).IsAssignableFrom(type) ? ServiceLifetime.Transient
                    : typeof(IScoped).IsAssignableFrom(type) ? ServiceLifetime.Scoped
                    : typeof(ISingleton).IsAssignableFrom(type) ? ServiceLifetime.Singleton : null;
                if (lifetime == null) continue;
                services.Add(new ServiceDescriptor(type, type, lifetime.Value));
                foreach (var face in type.GetInterfaces().Where(i => !Markers.Contains(i) && i.Namespace?.StartsWith("System") != true))
                {
                    if (!type.IsGenericTypeDefinition)
                        services.Add(new ServiceDescriptor(face, sp => sp.GetRequiredService(type), lifetime.Value));
                    else if (face.IsGenericType && face.GetGenericArguments().SequenceEqual(type.GetGenericArguments()))
                        services.Add(new ServiceDescriptor(face.GetGenericTypeDefinition(), type, lifetime.Value));
                }
            }
            services.AddHttpContextAccessor();
            services.AddSingleton<IEventPublisher, EventPublisher>();
            var mvc = services.AddControllers(o =>
            {
                o.Conventions.Add(new DynamicApiConvention());
                o.Filters.Add(new FriendlyExceptionFilter());
                o.OutputFormatters.RemoveType<Microsoft.AspNetCore.Mvc.Formatters.StringOutputFormatter>();
            });
            mvc.ConfigureApplicationPartManager(m =>
            {
                m.FeatureProviders.Add(new DynamicApiFeatureProvider());
                foreach (var a in assemblies.Where(a => m.ApplicationParts.OfType<AssemblyPart>().All(p => p.Assembly != a)))
                    m.ApplicationParts.Add(new AssemblyPart(a));
            });
            return services;
        }
    }

    /// <summary>Public classes implementing IDynamicApiController are controllers.</summary>
    internal sealed class DynamicApiFeatureProvider : ControllerFeatureProvider
    {
        protected override bool IsController(TypeInfo type) =>
            typeof(IDynamicApiController).IsAssignableFrom(type) && type.IsClass && type.IsPublic && !type.IsAbstract && !type.ContainsGenericParameters;
    }

    /// <summary>Routes, verbs and parameter sources of the dynamic API controllers.</summary>
    internal sealed class DynamicApiConvention : IApplicationModelConvention
    {
        /// <summary>
        /// There are fewer prefixes here than in Furion, which also maps words such as Post, Put,
        /// Patch, Edit and Change. A method starting with one of those falls through to POST here
        /// and keeps that word in its route.
        /// </summary>
        private static readonly (string Verb, string[] Words)[] Verbs =
        [
            ("GET", ["Get", "Query", "Find"]), ("POST", ["Add", "Create", "Insert"]), ("PUT", ["Update"]), ("DELETE", ["Delete", "Remove"])
        ];

        public void Apply(ApplicationModel application)
        {
            foreach (var controller in application.Controllers.Where(c => typeof(IDynamicApiController).IsAssignableFrom(c.ControllerType)))
            {
                var name = controller.ControllerType.Name;
                // Only a trailing Service is cut here, while Furion also cuts suffixes such as
                // AppService and Controller. A class named that way gets a different route than
                // under Furion.
                var prefix = "api/" + Kebab(name.EndsWith("Service") ? name[..^"Service".Length] : name);
                foreach (var action in controller.Actions) Apply(action, prefix);
            }
        }

        private static void Apply(ActionModel action, string prefix)
        {
            var method = action.ActionMethod;
            var words = Regex.Matches(method.Name, "[A-Z]?[a-z0-9]+|[A-Z]+(?![a-z])").Select(m => m.Value).ToList();
            var first = words.FirstOrDefault() ?? "";
            var verb = method.GetCustomAttributes().OfType<IActionHttpMethodProvider>().SelectMany(p => p.HttpMethods).FirstOrDefault()
                ?? Verbs.FirstOrDefault(v => v.Words.Contains(first)).Verb ?? "POST";
            var actionName = method.GetCustomAttribute<ApiDescriptionSettingsAttribute>()?.Name;
            if (string.IsNullOrEmpty(actionName))
            {
                actionName = method.Name.EndsWith("Async") ? method.Name[..^"Async".Length] : method.Name;
                if (Verbs.Any(v => v.Words.Contains(first))) actionName = actionName[first.Length..];
            }
            var template = actionName.Length == 0 ? prefix : prefix + "/" + Kebab(actionName);

            var selector = action.Selectors.FirstOrDefault() ?? new SelectorModel();
            action.Selectors.Clear();
            action.Selectors.Add(selector);
            selector.AttributeRouteModel = new AttributeRouteModel { Template = template };
            foreach (var c in selector.ActionConstraints.OfType<HttpMethodActionConstraint>().ToList()) selector.ActionConstraints.Remove(c);
            foreach (var m in selector.EndpointMetadata.OfType<HttpMethodMetadata>().ToList()) selector.EndpointMetadata.Remove(m);
            selector.ActionConstraints.Add(new HttpMethodActionConstraint([verb]));
            selector.EndpointMetadata.Add(new HttpMethodMetadata([verb]));

            var fromBody = verb is not ("GET" or "DELETE");
            foreach (var p in action.Parameters)
            {
                if (p.BindingInfo?.BindingSource != null || p.ParameterType == typeof(CancellationToken)) continue;
                p.BindingInfo ??= new BindingInfo();
                // Simple parameters are bound from the query string here, while Furion by default
                // puts them into the route as segments such as {id}, so their URLs differ.
                p.BindingInfo.BindingSource = fromBody && !IsSimple(p.ParameterType) ? BindingSource.Body : BindingSource.Query;
            }
        }

        private static bool IsSimple(Type type) => TypeDescriptor.GetConverter(Nullable.GetUnderlyingType(type) ?? type).CanConvertFrom(typeof(string));

        private static string Kebab(string name) =>
            string.Join("-", Regex.Matches(name, "[A-Z]?[a-z0-9]+|[A-Z]+(?![a-z])").Select(m => m.Value.ToLowerInvariant()));
    }
}

namespace Microsoft.AspNetCore.Builder
{
    public static class FurionApplicationBuilderExtensions
    {
        /// <summary>Gives App the root services and the configuration.</summary>
        public static IApplicationBuilder UseInject(this IApplicationBuilder app)
        {
            App.RootServices = app.ApplicationServices;
            App.Configuration = app.ApplicationServices.GetRequiredService<IConfiguration>();
            return app;
        }
    }
}
