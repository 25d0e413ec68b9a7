/*
 * Builds the provider the core tests use: logging plus the ticketing service's own registration,
 * fed from an in-memory configuration.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Ticketing.API;

namespace Ticketing.Tests;

/// <summary>
/// The Core's services on the framework stand-in, joined by the ticketing service's own registration.
/// </summary>
public static class CoreServices
{
    public const string Tenant = "T1";
    public const string Tag = "ReadModel";

    public static ServiceProvider Build()
    {
        // The API and RTS sections both set their read-model store tag to Tag, the same value the
        // tests pass to GetRepositoryForTenant.
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["TicketingAPIConfiguration:ReadModelDataStoreConfigurationTag"] = Tag,
            ["TicketingRTSConfiguration:ReadModelDataStoreConfigurationTag"] = Tag,
        }).Build();
        var services = new ServiceCollection().AddLogging().AddTicketingService(configuration);
        return services.BuildServiceProvider();
    }
}
