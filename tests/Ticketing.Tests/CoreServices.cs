using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CQRS.Core.ReadModel;
using TELTATRO.StandIn;
using Ticketing.Core;
using Ticketing.Core.ApplicationServices;
using Ticketing.Core.Configuration;

namespace Ticketing.Tests;

/// <summary>
/// The Core's services on the framework stand-in, joined as the ticketing service joins them.
/// </summary>
public static class CoreServices
{
    public const string Tenant = "T1";
    public const string Tag = "ReadModel";

    public static ServiceProvider Build(Action<IServiceCollection>? configure = null)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["TicketingAPIConfiguration:ReadModelDataStoreConfigurationTag"] = Tag,
            ["TicketingRTSConfiguration:ReadModelDataStoreConfigurationTag"] = Tag,
        }).Build();
        var services = new ServiceCollection().AddLogging().AddPlatformStandIn(configuration);
        services.Configure<TicketingAPIConfiguration>(configuration.GetSection(nameof(TicketingAPIConfiguration)));
        services.Configure<TicketingServiceConfiguration>(configuration.GetSection(nameof(TicketingAPIConfiguration)));
        foreach (var type in AboutMe.Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            foreach (var subscription in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISubscribeToAsync<>)))
                services.AddScoped(subscription, type);
        services.AddScoped<TicketNotificationEmailSender>();
        services.AddScoped<DailySummaryEmailSender>();
        configure?.Invoke(services);
        return services.BuildServiceProvider();
    }
}
