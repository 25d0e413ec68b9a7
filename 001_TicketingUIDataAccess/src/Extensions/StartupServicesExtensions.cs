/*
 * Registers the data-access layer with dependency injection: three settings classes are bound from
 * configuration and checked by data annotations, and typed HttpClients are added for the
 * ticketing, note stream and data generator services. The ticketing query and command clients all
 * go through AddTicketingHttpClient and share one client name and its settings. Each
 * Set...Defaults delegate runs when the factory creates a client, reads options through a fresh
 * scope, and throws if the URL is missing.
 */
using System.Diagnostics.CodeAnalysis;
using TELTATRO.Common.OtherExtensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Ticketing.Core.Configuration;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;
using Ticketing.UI.DataAccess.Commands;
using Ticketing.UI.DataAccess.DataGenerator;
using Ticketing.UI.DataAccess.NoteStream;
using UriExtensions = TELTATRO.Common.OtherExtensions.UriExtensions;
using Ticketing.UI.DataAccess.Queries;

namespace Ticketing.UI.DataAccess.Extensions
{
    public static class StartupServicesExtensions
    {
        /// <summary>
        /// Sections are named by nameof, so each settings class binds to the configuration key of
        /// its own name; renaming a class changes the key it reads.
        /// </summary>
        public static void AddTicketingDataAccess(this IServiceCollection services)
        {
            // Annotation checks run when an options value is first read, such as inside the client
            // delegates below, not when this line executes.
            services.AddOptions<TicketingClientAppConfiguration>()
                .BindConfiguration(nameof(TicketingClientAppConfiguration))
                .ValidateDataAnnotations();

            services.AddScoped<TicketingClientAppConfiguration>();
            services.AddOptions<NoteClientAppConfiguration>()
                .BindConfiguration(nameof(NoteClientAppConfiguration))
                .ValidateDataAnnotations();

            services.AddScoped<NoteClientAppConfiguration>();
            services.AddOptions<DataGeneratorClientConfiguration>()
                .BindConfiguration(nameof(DataGeneratorClientConfiguration))
                .ValidateDataAnnotations();

            services.AddScoped<DataGeneratorClientConfiguration>();

            //Business Rules API and Logic
            services.AddTicketingHttpClient<ITicketCommands, TicketCommands>();

            //Read Model API and Logic
            services.AddTicketingHttpClient<ICurrentTicketQueries,
                    CurrentTicketQueries>();

            services.AddTicketingHttpClient<IHiddenEventQueries,
                Queries.HiddenEventQueries>();
            services.AddTicketingHttpClient<IHiddenEventCommands,
                Commands.HiddenEventCommands>();
            services.AddTicketingHttpClient<INotificationSubscriberTicketSummaryAPIQueries,
                NotificationSubscriberTicketSummaryQueries>();

            
            //NoteStream API and Logic
            services.AddHttpClient<INoteStreamCommands, NoteStreamCommands>
                (GenerateTicketingRelatedServiceHttpClientName("NoteStream"), SetNoteStreamAPIHttpClientDefaults);

            // The data generator client has its own name, so its base address and timeout come
            // from DataGeneratorClientConfiguration.
            services.AddHttpClient<IDataGeneratorQueries, DataGeneratorQueries>(GenerateTicketingRelatedServiceHttpClientName("DataGenerator"),
                SetDataGeneratorAPIHttpClientDefaults);
        }

        /// <summary>
        /// For example, "NoteStream" gives "TicketingClientNoteStream"; the factory keys each
        /// client's settings by this name.
        /// </summary>
        private static string GenerateTicketingRelatedServiceHttpClientName(string clientNamePostfix)
                                => "TicketingClient" + clientNamePostfix;

        /// <summary>
        /// Adds a typed client under the shared name TicketingClientTicketing. The
        /// DynamicallyAccessedMembers annotation matches AddHttpClient's, so trimming keeps the
        /// public constructors the factory uses to create TImplementation.
        /// </summary>
        private static IHttpClientBuilder AddTicketingHttpClient<TClient, [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicConstructors)] TImplementation>(this IServiceCollection services)
            where TClient : class
            where TImplementation : class, TClient
        {
            var httpClientBuilder
                    = services.AddHttpClient<TClient, TImplementation>
                            (GenerateTicketingRelatedServiceHttpClientName("Ticketing"), SetTicketingAPIHttpClientDefaults);

            return httpClientBuilder;
        }

        /// <summary>
        /// IOptionsSnapshot is scoped, so it is resolved from a short-lived scope that is disposed
        /// once the values are copied onto the client. An unset OperationTimeout equals default
        /// (TimeSpan.Zero) and falls back to 5 minutes; a configured 00:00:30 gives 30 seconds.
        /// </summary>
        private static void SetTicketingAPIHttpClientDefaults(IServiceProvider serviceProvider, HttpClient c)
        {
            using var scope = serviceProvider.CreateScope();
            var apiConfiguration = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<TicketingClientAppConfiguration>>().Value;
            if (string.IsNullOrEmpty(apiConfiguration.TicketingAPIURL))
            {
                throw new Exception("TicketingAPIURL not found in TicketClientAppConfiguration");
            }

            // Relative paths such as CurrentTicketQueries/ABC/Active resolve against this base;
            // URI resolution drops a base's last segment when it lacks a trailing slash (api/v1
            // plus Foo gives api/Foo).
            c.BaseAddress = UriExtensions.ToAbsoluteUri(apiConfiguration.TicketingAPIURL.EnsureLastSlash());
            c.MaxResponseContentBufferSize = int.MaxValue;
            //Set timeout to 5 minutes
            c.Timeout = apiConfiguration.OperationTimeout == default
                    ? TimeSpan.FromMinutes(5)
                        : apiConfiguration.OperationTimeout;
        }

        /// <summary>
        /// Same steps as the ticketing defaults, for NoteClientAppConfiguration; with [Required]
        /// and [Url] on NoteStreamAPIURL, a missing, empty or non-http/https/ftp value throws
        /// OptionsValidationException when Value is read.
        /// </summary>
        private static void SetNoteStreamAPIHttpClientDefaults(IServiceProvider serviceProvider, HttpClient c)
        {
            using var scope = serviceProvider.CreateScope();
            var apiConfiguration = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<NoteClientAppConfiguration>>().Value;
            if (String.IsNullOrEmpty(apiConfiguration.NoteStreamAPIURL))
            {
                throw new Exception("NoteStreamAPIURL not found in NoteClientAppConfiguration");
            }

            c.BaseAddress = UriExtensions.ToAbsoluteUri(apiConfiguration.NoteStreamAPIURL.EnsureLastSlash());
            c.MaxResponseContentBufferSize = int.MaxValue;
            //Set timeout to 5 minutes
            c.Timeout = apiConfiguration.OperationTimeout == default
                ? TimeSpan.FromMinutes(5)
                : apiConfiguration.OperationTimeout;
        }

        /// <summary>
        /// Same pattern for the data generator; the URL is nullable in the class, yet [Required]
        /// still rejects null or empty when Value is read.
        /// </summary>
        private static void SetDataGeneratorAPIHttpClientDefaults(IServiceProvider serviceProvider, HttpClient c)
        {
            using var scope = serviceProvider.CreateScope();
            var apiConfiguration = scope.ServiceProvider.GetRequiredService<IOptionsSnapshot<DataGeneratorClientConfiguration>>().Value;
            if (String.IsNullOrEmpty(apiConfiguration.DataGeneratorAPIURL))
            {
                throw new Exception("DataGeneratorAPIURL not found in DataGeneratorClientConfiguration");
            }

            c.BaseAddress = UriExtensions.ToAbsoluteUri(apiConfiguration.DataGeneratorAPIURL.EnsureLastSlash());
            c.MaxResponseContentBufferSize =
                int.MaxValue;
            //Set timeout to 5 minutes
            c.Timeout = apiConfiguration.OperationTimeout == default
                ? TimeSpan.FromMinutes(5)
                : apiConfiguration.OperationTimeout;

            c.DefaultRequestHeaders.Add("Access-Control-Allow-Origin", "*"); 
            c.DefaultRequestHeaders.Add("Access-Control-Allow-Methods", "GET, POST, PUT, DELETE, OPTIONS");
            c.DefaultRequestHeaders.Add("Access-Control-Allow-Headers", "Content-Type, Authorization");
        }
    }
}
