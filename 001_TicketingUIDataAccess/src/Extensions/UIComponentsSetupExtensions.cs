/*
 * Registers a caller-supplied factory in the service collection as the single source of
 * ITicketingContactQueries for consumers that resolve it.
 */
using Microsoft.Extensions.DependencyInjection;

using System;

using Ticketing.Core.Queries;

namespace Ticketing.UI.DataAccess.Extensions;

public static class UIComponentsSetupExtensions
{
    public static void SetupTicketingUIComponents(this IServiceCollection services, Func<IServiceProvider, ITicketingContactQueries> ticketingContactQueriesFactory)
    {
        // The factory runs once, on first resolution, and every later resolution reuses that same
        // instance.
        services.AddSingleton(ticketingContactQueriesFactory);
    }
}
