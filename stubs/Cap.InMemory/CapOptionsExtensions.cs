// Stand-in for a CAP broker and CAP's database: registers the in-memory queue and storage with CAP.
using Cap.InMemory;
using DotNetCore.CAP.Persistence;
using DotNetCore.CAP.Transport;
using Microsoft.Extensions.DependencyInjection;

namespace DotNetCore.CAP;

public static class CapOptionsInMemoryExtensions
{
    /// <summary>Uses the in-process queue as CAP's broker.</summary>
    public static CapOptions UseInMemoryMessageQueue(this CapOptions options)
    {
        options.RegisterExtension(new InMemoryQueueExtension());
        return options;
    }

    /// <summary>Keeps CAP's published and received messages in memory.</summary>
    public static CapOptions UseInMemoryStorage(this CapOptions options)
    {
        options.RegisterExtension(new InMemoryStorageExtension());
        return options;
    }

    private sealed class InMemoryQueueExtension : ICapOptionsExtension
    {
        public void AddServices(IServiceCollection services)
        {
            services.AddSingleton(new CapMessageQueueMakerService("InMemory"));
            services.AddSingleton<InMemoryQueue>();
            services.AddSingleton<ITransport, InMemoryTransport>();
            services.AddSingleton<IConsumerClientFactory, InMemoryConsumerClientFactory>();
        }
    }

    private sealed class InMemoryStorageExtension : ICapOptionsExtension
    {
        public void AddServices(IServiceCollection services)
        {
            services.AddSingleton(new CapStorageMarkerService("InMemory"));
            services.AddSingleton<InMemoryStorage>();
            services.AddSingleton<IDataStorage>(p => p.GetRequiredService<InMemoryStorage>());
            services.AddSingleton<IStorageInitializer, InMemoryStorageInitializer>();
        }
    }
}
