/*
 * Keeps one CurrentTicket read-model row per ticket in step with that ticket's event stream. Every
 * subscribed event leads to the same Rebuild. Rebuild rehydrates the Ticket aggregate from the
 * event store and picks the tenant's repository by the configured read-model tag. It then builds a
 * whole new row from the aggregate and upserts it under the ticket id. The row is never patched
 * from an event's own fields, so running a handler again against an unchanged stream writes the
 * same row.
 */
using TELTATRO.Common.Logging;
using TELTATRO.CQRS.Core.Base;
using TELTATRO.CQRS.Core.EventStore;
using TELTATRO.CQRS.Core.ReadModel;
using TELTATRO.Data.Core.Repositories;
using Microsoft.Extensions.Options;
using Ticketing.Core.Configuration;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Events;
using Ticketing.Core.Domain.Events.StatusUpdates;
using Ticketing.Core.Domain.Events.Ticket.Core.Domain.Events;
using Ticketing.Core.Domain.Model;

namespace Ticketing.Core.Domain.ReadModel.WriteHandlers;

public class CurrentTicketWriteHandler
(
    IEntityRepositoryCache<CurrentTicket, Guid> currentTicketEntityRepositoryCache,
    IEventStore eventStore,
    IOptionsSnapshot<TicketingAPIConfiguration> ticketingAPIConfigurationOptions,
    IErrorLogger errorLogger
) :
    ISubscribeToAsync<TicketCreated>,
    ISubscribeToAsync<TicketUpdated>,
    ISubscribeToAsync<TicketCompleted>,
    ISubscribeToAsync<TicketCancelled>,
    ISubscribeToAsync<TicketPlacedOnHold>,
    ISubscribeToAsync<TicketStartedInProgress>,
    ISubscribeToAsync<TicketReopened>,
    ISubscribeToAsync<TicketNoteWasAdded>,
    ISubscribeToAsync<PersonAssignedToTicket>,
    ISubscribeToAsync<TicketPriorityUpdated>,
    ISubscribeToAsync<ContactsSubscribedToTicket>
{
    private readonly IEntityRepositoryCache<CurrentTicket, Guid> _currentTicketEntityRepositoryCache = currentTicketEntityRepositoryCache;
    private readonly IEventStore _eventStore = eventStore;
    /// <summary>
    /// Field initializers run in the order written. A null options argument therefore throws here,
    /// before the next line reads .Value.
    /// </summary>
    private readonly IOptionsSnapshot<TicketingAPIConfiguration> _ticketingApiConfigurationOptions = ticketingAPIConfigurationOptions ?? throw new ArgumentNullException(nameof(ticketingAPIConfigurationOptions));
    /// <summary>
    /// Read once when the handler is built. It decides which hydration routine Rebuild calls.
    /// </summary>
    private readonly bool _isDebugMode = ticketingAPIConfigurationOptions.Value.DebugMode;
    private readonly IErrorLogger _errorLogger = errorLogger;

    /// <summary>
    /// Throws if nothing could be replayed for the ticket, so a CreateTicket command must have been
    /// handled first. Event-store and repository failures propagate to the caller.
    /// </summary>
    private async Task Rebuild(Guid ticketID, string tenantCode, string updatedBy)
    {
        var (ticket, lastEvent) = _isDebugMode
            ? await AggregateFactory.GetHydratedAggregateWithLastEventWithDebugging<Ticket>(ticketID, tenantCode, _eventStore, _errorLogger)
            : await AggregateFactory.GetHydratedAggregateWithLastEvent<Ticket>(ticketID, tenantCode, _eventStore);

        // A default (empty) aggregate id means the stream held no events for this ticket.
        if (ticket.AggregateID == default)
            throw new Exception($"No active event stream found for ticket id '{ticketID}'.  You must use {nameof(CreateTicket)} command first.");

        // Get(null) returns the default-named options. The tag and the tenant code together choose
        // which store the row is written to.
        var readModelDataStoreConfigurationTag = _ticketingApiConfigurationOptions.Get(null).ReadModelDataStoreConfigurationTag;
        var repository = _currentTicketEntityRepositoryCache.GetRepositoryForTenant(tenantCode, readModelDataStoreConfigurationTag);

        // Stays null unless the aggregate has no tenant code. The stored-row fallbacks for
        // FriendlyID and Title below therefore apply only in that case.
        CurrentTicket existingCurrentTicket = null;

        /*
         * So long as we passed in the correct tenant code into the command, then the TenantCode should be present on the
         * ticket aggregate.  That said, we can't guarantee that is present when we're rebuilding the current ticket.
         * For this reason, we grab whatever value was last there.
        */
        if (string.IsNullOrEmpty(ticket.TenantCode))
        {
            existingCurrentTicket = await repository.GetByID(ticketID);
            // If no stored row exists either, the row is written with the literal tenant code
            // "missing".
            ticket.TenantCode = existingCurrentTicket?.TenantCode ?? "missing";
        }

        // Worked cases for FriendlyID: with a tenant code present and an empty FriendlyID, the
        // result is ticketID.ToString(); with no tenant code and a stored row found, it is the
        // stored FriendlyID. An empty Title becomes the stored Title, or "missing" when no row was
        // loaded. Priority is saved as the enum's name, and the subscribers are copied into a new
        // list.
        var currentTicket = new CurrentTicket
        {
            _id = ticketID,
            FriendlyID = string.IsNullOrEmpty(ticket.FriendlyID) ? existingCurrentTicket == null ? ticketID.ToString() : existingCurrentTicket.FriendlyID : ticket.FriendlyID,
            TenantCode = ticket.TenantCode,
            TicketNoteStreamID = ticket.TicketNoteStreamID,
            Status = ticket.Status,
            LastStatusReason = ticket.LastStatusReason,
            Title = string.IsNullOrEmpty(ticket.Title) ? existingCurrentTicket == null ? "missing" : existingCurrentTicket.Title : ticket.Title,
            Description = ticket.Description,
            Category = ticket.Category,
            TicketPriority = ticket.TicketPriority.ToString(),
            RelatedRecordFriendlyID = ticket.RelatedRecordFriendlyID,
            ReportedByFriendlyID = ticket.ReportedByFriendlyID,
            AssignedToPersonFriendlyID = ticket.AssignedToPersonFriendlyID,
            NotificationSubscribers = [..ticket.NotificationSubscribers],
            DateCreated = ticket.DateCreated
        };

        // Upserting will handle whether this is a new ticket or an existing
        // one that we are updating.
        await repository.Upsert(currentTicket);
    }


    /// <summary>
    /// Every Apply overload uses only the event's AggregateID and forwards it to Rebuild. Handling
    /// a new event type needs both an ISubscribeToAsync entry and a matching overload.
    /// </summary>
    public async Task Apply(TicketCreated e, string tenantCode) => 
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketUpdated e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketCompleted e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketCancelled e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketNoteWasAdded e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketPlacedOnHold e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketStartedInProgress e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(PersonAssignedToTicket e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketReopened e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketPriorityUpdated e, string tenantCode) =>
    await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(ContactsSubscribedToTicket e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);
}
