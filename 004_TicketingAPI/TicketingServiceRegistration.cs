using Microsoft.Extensions.Options;
using TELTATRO.CQRS.Core.ReadModel;
using TELTATRO.Data.Core.Repositories;
using TELTATRO.StandIn;
using Ticketing.Core;
using Ticketing.Core.ApplicationServices;
using Ticketing.Core.Configuration;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;

namespace Ticketing.API;

/// <summary>
/// Joins Ticketing.Core to the framework: its settings, its handlers of each event, its senders, the
/// read-model queries and the RTS jobs.
/// </summary>
public static class TicketingServiceRegistration
{
    public static IServiceCollection AddTicketingService(this IServiceCollection services, IConfiguration configuration)
    {
        services.Configure<TicketingAPIConfiguration>(configuration.GetSection(nameof(TicketingAPIConfiguration)));
        // TicketingServiceConfiguration is bound from the TicketingAPIConfiguration section, so
        // both option types read the same keys.
        services.Configure<TicketingServiceConfiguration>(configuration.GetSection(nameof(TicketingAPIConfiguration)));
        services.Configure<TicketingRTSConfiguration>(configuration.GetSection(nameof(TicketingRTSConfiguration)));
        services.AddPlatformStandIn(configuration);

        // Each closed ISubscribeToAsync interface that a class implements gets its own scoped
        // registration. A class that subscribes to two event types therefore yields two separate
        // instances in one scope.
        foreach (var type in AboutMe.Assembly.GetTypes().Where(t => t.IsClass && !t.IsAbstract))
            foreach (var subscription in type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ISubscribeToAsync<>)))
                services.AddScoped(subscription, type);

        services.AddScoped<TicketNotificationEmailSender>();
        services.AddScoped<DailySummaryEmailSender>();
        services.AddScoped<ICurrentTicketQueries, CurrentTicketReadModelQueries>();
        services.AddScoped<NotificationSubscriberTicketSummaryReadModelQueries>();
        // This forwards the interface to the concrete registration, so both resolve to one
        // instance per scope. Program asks for the concrete type.
        services.AddScoped<INotificationSubscriberTicketSummaryQueries>(sp => sp.GetRequiredService<NotificationSubscriberTicketSummaryReadModelQueries>());
        // Hosted services are singletons and start with the host, which is how the jobs in RtsJobs
        // run.
        services.AddHostedService<TicketNotificationHostedService>();
        services.AddHostedService<DailySummaryHostedService>();
        return services;
    }
}

/// <summary>
/// The CurrentTicket read model of a tenant.
/// </summary>
public class CurrentTicketReadModelQueries(IEntityRepositoryCache<CurrentTicket, Guid> repositories, IOptions<TicketingAPIConfiguration> options) : ICurrentTicketQueries
{
    /// <summary>
    /// The repository is looked up from the cache on every call, by tenant and the configured
    /// read-model tag.
    /// </summary>
    private IEntityRepository<CurrentTicket, Guid> Rows(string tenantCode) =>
        repositories.GetRepositoryForTenant(tenantCode, options.Value.ReadModelDataStoreConfigurationTag);

    /// <summary>
    /// All of the tenant's rows are loaded, then split in memory. Closed means every row whose
    /// IsActiveStatus is false.
    /// </summary>
    private async Task<ICollection<CurrentTicket>> GetAll(string tenantCode, bool isActive) =>
        (await Rows(tenantCode).GetBy(nameof(CurrentTicket.TenantCode), tenantCode)).Where(x => x.IsActiveStatus == isActive).ToList();

    public Task<ICollection<CurrentTicket>> GetActive(string tenantCode) => GetAll(tenantCode, true);

    public Task<ICollection<CurrentTicket>> GetClosed(string tenantCode) => GetAll(tenantCode, false);

    public Task<CurrentTicket> GetByID(string tenantCode, Guid id) => Rows(tenantCode).GetByID(id);

    /// <summary>
    /// Yields null when nothing matches. When several rows share the friendly ID, it yields the
    /// first that the repository returns.
    /// </summary>
    public async Task<CurrentTicket> GetByFriendlyID(string tenantCode, string ticketFriendlyID) =>
        (await Rows(tenantCode).GetBy(nameof(CurrentTicket.FriendlyID), ticketFriendlyID)).FirstOrDefault();

    /// <summary>
    /// Returns every ticket linked to the related record, not only the active ones.
    /// </summary>
    public Task<ICollection<CurrentTicket>> GetForRelatedRecordFriendlyID(string tenantCode, string relatedRecordFriendlyID) =>
        Rows(tenantCode).GetBy(nameof(CurrentTicket.RelatedRecordFriendlyID), relatedRecordFriendlyID);
}

/// <summary>
/// The NotificationSubscriberTicketSummary read model of a tenant.
/// </summary>
public class NotificationSubscriberTicketSummaryReadModelQueries(IEntityRepositoryCache<NotificationSubscriberTicketSummary, Guid> repositories, IOptions<TicketingAPIConfiguration> options)
    : INotificationSubscriberTicketSummaryQueries
{
    private IEntityRepository<NotificationSubscriberTicketSummary, Guid> Rows(string tenantCode) =>
        repositories.GetRepositoryForTenant(tenantCode, options.Value.ReadModelDataStoreConfigurationTag);

    public Task<ICollection<NotificationSubscriberTicketSummary>> GetAll(string tenantCode) =>
        Rows(tenantCode).GetBy(nameof(NotificationSubscriberTicketSummary.TenantCode), tenantCode);

    /// <summary>
    /// Runs one query per ID, in order, so three IDs mean three GetBy calls. Duplicate IDs repeat
    /// their rows, and an empty array gives an empty result.
    /// </summary>
    public async Task<NotificationSubscriberTicketSummary[]> GetByTicketIDs(string tenantCode, Guid[] ticketIDs)
    {
        var summaries = new List<NotificationSubscriberTicketSummary>();
        foreach (var ticketID in ticketIDs)
            summaries.AddRange(await Rows(tenantCode).GetBy(nameof(NotificationSubscriberTicketSummary.TicketAggregateID), ticketID));
        return summaries.ToArray();
    }
}
