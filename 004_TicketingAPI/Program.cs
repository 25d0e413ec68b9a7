/*
 * Serves the ticketing HTTP API. The service collection comes from AddTicketingService, and a
 * middleware placed first turns any failure into a logged 500. Routes are mapped under a
 * configurable prefix. Each ticket command type gets a POST route that reads the body as that type
 * and runs it through AggregateCommandHandler against the Ticket aggregate. GET routes read the
 * current-ticket read model, and further routes read and save hidden events, fetch subscriber
 * summaries and trigger the daily summary emails. Bodies are read through Body and replies written
 * through Json, so both directions use Newtonsoft.Json rather than the framework's serializer.
 */
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.CQRS.Core.Base;
using TELTATRO.CQRS.Core.CQRS;
using TELTATRO.Data.Core.Repositories;
using Ticketing.API;
using Ticketing.Core.ApplicationServices;
using Ticketing.Core.Configuration;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Commands.StatusUpdates;
using Ticketing.Core.Domain.Model;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;
using Ticketing.Core.Globalization;
using Ticketing.Core.Model;

// The ticketing service: the routes that the Ticketing.UI.DataAccess clients call, and the RTS jobs.
CultureSetter.ApplyEnUsCulture();

var builder = WebApplication.CreateBuilder(args);
// Services must be added before Build, because the service collection can no longer be changed
// once the app is built.
builder.Services.AddTicketingService(builder.Configuration);
var app = builder.Build();

// A failure answers 500 with its message as the body, and is logged.
app.Use(async (context, next) =>
{
    // This middleware is registered before any route, so an exception from any endpoint below
    // propagates up to this catch.
    try
    {
        await next(context);
    }
    catch (Exception ex)
    {
        // Only routes with a tenantCode segment supply one; for HiddenEventCommands/Save the log
        // entry has a null tenant code.
        context.RequestServices.GetRequiredService<IErrorLogger>().AddToErrorLog(ex, LogMetaData.Create(context.GetRouteValue("tenantCode")?.ToString()));
        // The BadHttpRequestException thrown by Body is also caught here, so it answers 500 too.
        context.Response.StatusCode = StatusCodes.Status500InternalServerError;
        await context.Response.WriteAsync(ex.GetBestRelevantMessage());
    }
});

// With the prefix "api", the cancel route becomes api/TicketCommands/acme/CancelTicket. A missing
// key gives "", which puts the routes at the root.
var api = app.MapGroup(app.Configuration[$"{nameof(TicketingAPIConfiguration)}:{nameof(TicketingAPIConfiguration.APIRoutePrefix)}"] ?? "");

// A command type not in this list gets no route. The type's Name becomes the last path segment.
foreach (var command in new[] { typeof(CreateTicket), typeof(CancelTicket), typeof(CompleteTicket), typeof(StartTicketInProgress),
             typeof(PlaceTicketOnHold), typeof(ReopenTicket), typeof(AssignPersonToTicket), typeof(UpdateTicketPriority) })
{
    // A foreach variable is fresh on each iteration, so each lambda deserializes its own command
    // type. The reply is the Ticket that Handle returns.
    api.MapPost($"TicketCommands/{{tenantCode}}/{command.Name}", async (string tenantCode, HttpRequest request, AggregateCommandHandler commands) =>
        Json(await commands.Handle<Ticket>((DomainCommand)await Body(request, command), tenantCode)));
}

api.MapGet("CurrentTicketQueries/{tenantCode}/Active", async (string tenantCode, ICurrentTicketQueries queries) => Json(await queries.GetActive(tenantCode)));
api.MapGet("CurrentTicketQueries/{tenantCode}/Closed", async (string tenantCode, ICurrentTicketQueries queries) => Json(await queries.GetClosed(tenantCode)));
// The guid constraint makes a segment such as "abc" match no route, which answers 404, instead of
// reaching GetByID.
api.MapGet("CurrentTicketQueries/{tenantCode}/{id:guid}", async (string tenantCode, Guid id, ICurrentTicketQueries queries) => Json(await queries.GetByID(tenantCode, id)));
// When no ticket has this friendly ID, GetByFriendlyID returns null, and Json writes the body
// "null".
api.MapGet("CurrentTicketQueries/{tenantCode}/GetByFriendlyID/{ticketFriendlyID}", async (string tenantCode, string ticketFriendlyID, ICurrentTicketQueries queries) =>
    Json(await queries.GetByFriendlyID(tenantCode, ticketFriendlyID)));
api.MapGet("CurrentTicketQueries/{tenantCode}/GetByRelatedRecord/{relatedRecordFriendlyID}", async (string tenantCode, string relatedRecordFriendlyID, ICurrentTicketQueries queries) =>
    Json(await queries.GetForRelatedRecordFriendlyID(tenantCode, relatedRecordFriendlyID)));

// Hidden events come from the tenant's repository for the read-model tag and are filtered by
// NoteStreamID.
api.MapGet("HiddenEventQueries/{tenantCode}/{noteStreamID:guid}", async (string tenantCode, Guid noteStreamID, IEntityRepositoryCache<HiddenEvent, Guid> hiddenEvents, IOptions<TicketingAPIConfiguration> options) =>
    Json(await hiddenEvents.GetRepositoryForTenant(tenantCode, options.Value.ReadModelDataStoreConfigurationTag).GetBy(nameof(HiddenEvent.NoteStreamID), noteStreamID)));
// The tenant is taken from the body's TenantCode, not from the route. The handler returns no
// value, so the reply is an empty 200.
api.MapPost("HiddenEventCommands/Save", async (HttpRequest request, IEntityRepositoryCache<HiddenEvent, Guid> hiddenEvents, IOptions<TicketingAPIConfiguration> options) =>
{
    var hiddenEvent = (HiddenEvent)await Body(request, typeof(HiddenEvent));
    await hiddenEvents.GetRepositoryForTenant(hiddenEvent.TenantCode, options.Value.ReadModelDataStoreConfigurationTag).Upsert(hiddenEvent);
});

// The body must be an object such as {"ticketIDs":[...]}. Newtonsoft matches property names
// without regard to case, so "TicketIDs" also binds.
api.MapPost("NotificationSubscriberTicketSummaryQueries/{tenantCode}/byTicketIDs", async (string tenantCode, HttpRequest request, NotificationSubscriberTicketSummaryReadModelQueries queries) =>
    Json(await queries.GetByTicketIDs(tenantCode, ((TicketIDs)await Body(request, typeof(TicketIDs))).ticketIDs)));

// Runs the same work as DailySummaryHostedService, on demand. The reply is plain text, such as "3
// daily summary emails sent.".
api.MapPost("NotificationCommands/{tenantCode}/SendDailySummaryEmails", async (string tenantCode, DailySummaryEmailSender sender) =>
    $"{await sender.SendDailySummaryEmails(tenantCode)} daily summary emails sent.");

app.Run();

// Reads the whole body as text and deserializes it into the given runtime type. A body that yields
// null, such as the JSON literal null, throws instead.
static async Task<object> Body(HttpRequest request, Type type) =>
    JsonConvert.DeserializeObject(await new StreamReader(request.Body).ReadToEndAsync(), type) ?? throw new BadHttpRequestException($"A {type.Name} is needed.");

// Writes the JSON text directly, so the framework's own serializer and its settings are bypassed.
static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

record TicketIDs(Guid[] ticketIDs);
