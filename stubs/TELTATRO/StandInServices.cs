// Stand-in for the maker's platform framework (TELTATRO/B3): its settings and the registration of its services.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Tenancy;
using TELTATRO.Communication.Core.ApplicationServices;
using TELTATRO.CQRS.Core.CQRS;
using TELTATRO.CQRS.Core.EventStore;
using TELTATRO.CRUD.DataAccess;
using TELTATRO.CRUD.DataAccess.Configuration;
using TELTATRO.Data.Core.Repositories;
using TELTATRO.IdentityClient.Basic.Queries;
using TELTATRO.Messaging.Core.ServiceBus;
using TELTATRO.Messaging.Core.Workflow;

namespace TELTATRO.StandIn
{
    /// <summary>
    /// The settings section "Platform": the tenants and the user that the stand-in signs in.
    /// </summary>
    public class PlatformSettings
    {
        public List<Tenant> Tenants { get; set; } = [];
        public string CurrentUserDisplayName { get; set; }
    }

    public static class StandInServiceCollectionExtensions
    {
        public static IServiceCollection AddPlatformStandIn(this IServiceCollection services, IConfiguration configuration)
        {
            services.Configure<PlatformSettings>(configuration.GetSection("Platform"));
            services.Configure<CRUDDataAccessConfiguration>(configuration.GetSection(nameof(CRUDDataAccessConfiguration)));

            services.AddSingleton<ErrorLog>();
            services.AddSingleton<IErrorLogger>(sp => sp.GetRequiredService<ErrorLog>());
            services.AddSingleton<IEventLogger>(sp => sp.GetRequiredService<ErrorLog>());
            services.AddSingleton<ITenantCatalog, SettingsTenantCatalog>();
            services.AddSingleton<ICurrentUserQueries, SettingsCurrentUserQueries>();
            services.AddSingleton<IDataListQuery, SettingsDataListQuery>();

            services.AddSingleton<IEventStore, InMemoryEventStore>();
            services.AddSingleton(typeof(IEntityRepositoryCache<,>), typeof(InMemoryEntityRepositoryCache<,>));
            services.AddScoped<AggregateCommandHandler>();
            services.AddSingleton<IServiceBusPublisherFactory<Saga>, LoggingSagaPublisher>();
            services.AddSingleton<IQuickSMSSender, LoggingQuickSMSSender>();
            return services;
        }
    }
}
