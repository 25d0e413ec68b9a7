/*
 * Maintains one NotificationSubscriberTicketSummary row per notification subscriber of each active
 * ticket. Every subscribed event runs the same Rebuild. Rebuild rehydrates the ticket from its
 * event stream and chooses the tenant's repository by the configured read-model tag. It then
 * deletes every row for the ticket's aggregate id and, only while the ticket's status is active,
 * writes one fresh row per subscriber. A ticket's rows are therefore replaced as a whole set on
 * each event rather than edited in place.
 */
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

public class NotificationSubscriberTicketSummaryWriteHandler
(
    IEntityRepositoryCache<NotificationSubscriberTicketSummary, Guid> notificationSubscriberTicketSummaryEntityRepositoryCache,
    IEventStore eventStore,
    IOptionsSnapshot<TicketingAPIConfiguration> ticketingAPIConfigurationOptions
) :
    ISubscribeToAsync<TicketCreated>,
    ISubscribeToAsync<TicketUpdated>,
    ISubscribeToAsync<TicketCompleted>,
    ISubscribeToAsync<TicketCancelled>,
    ISubscribeToAsync<TicketPlacedOnHold>,
    ISubscribeToAsync<TicketStartedInProgress>,
    ISubscribeToAsync<TicketReopened>,
    ISubscribeToAsync<PersonAssignedToTicket>,
    ISubscribeToAsync<TicketPriorityUpdated>,
    ISubscribeToAsync<ContactsSubscribedToTicket>
{
    private readonly IEntityRepositoryCache<NotificationSubscriberTicketSummary, Guid> _notificationSubscriberTicketSummaryEntityRepositoryCache = notificationSubscriberTicketSummaryEntityRepositoryCache;
    private readonly IEventStore _eventStore = eventStore;
    /// <summary>
    /// Throws at construction if the options argument is null. Rebuild reads the read-model tag
    /// from these options on every call.
    /// </summary>
    private readonly IOptionsSnapshot<TicketingAPIConfiguration> _ticketingApiConfigurationOptions = ticketingAPIConfigurationOptions ?? throw new ArgumentNullException(nameof(ticketingAPIConfigurationOptions));

    /// <summary>
    /// The empty-stream check runs before the delete, so an unknown ticket id throws and leaves any
    /// existing rows untouched.
    /// </summary>
    private async Task Rebuild(Guid ticketID, string tenantCode, string updatedBy)
    {
        // Unlike the CurrentTicket handler, hydration here has no debug-mode variant.
        var (ticket, lastEvent) = await AggregateFactory.GetHydratedAggregateWithLastEvent<Ticket>(ticketID, tenantCode, _eventStore);

        if (ticket.AggregateID == default)
            throw new Exception($"No active event stream found for ticket id '{ticketID}'.  You must use {nameof(CreateTicket)} command first.");

        // Get(null) returns the default-named options. The tag and the tenant code pick the store
        // holding these rows.
        var readModelDataStoreConfigurationTag = _ticketingApiConfigurationOptions.Get(null).ReadModelDataStoreConfigurationTag;
        var repository = _notificationSubscriberTicketSummaryEntityRepositoryCache.GetRepositoryForTenant(tenantCode, readModelDataStoreConfigurationTag);

        // Filled only when the aggregate has no tenant code. It then holds the first stored row
        // for the ticket, and the per-subscriber fallbacks below read from it.
        NotificationSubscriberTicketSummary existingNotificationSubscriberTicketSummary = null;

        /*
         * So long as we passed in the correct tenant code into the command, then the TenantCode should be present on the
         * ticket aggregate.  That said, we can't guarantee that is present when we're rebuilding the current ticket.
         * For this reason, we grab whatever value was last there.
         */
        if (string.IsNullOrEmpty(ticket.TenantCode))
        {
            // Rows use new ids, so the lookup goes by the ticket's aggregate id, before the delete below.
            existingNotificationSubscriberTicketSummary = (await repository.GetBy("TicketAggregateID", ticket.AggregateID))?.FirstOrDefault();
            // With no stored rows, the tenant code becomes the literal "missing", and every new
            // row carries that value.
            ticket.TenantCode = existingNotificationSubscriberTicketSummary?.TenantCode ?? "missing";
        }

        // Old rows are removed before the new ones are written so dropped subscribers and closed
        // tickets leave no rows; a failure after this leaves the ticket with none.
        await repository.DeleteBy("TicketAggregateID", ticket.AggregateID);

        // When IsActiveStatus is false, the ticket ends up with no rows, because the delete has
        // already run.
        if (ticket.IsActiveStatus)
        {
            // A ticket with no subscribers also ends with zero rows. Two subscribers give two
            // rows, each with its own new id.
            foreach (var ticketNotificationSubscriber in ticket.NotificationSubscribers)
            {
                // FriendlyID joins the ticket's id and the subscriber's name, for example
                // "T-100|<last>, <first>". TicketFriendlyID, Title and RelatedRecordFriendlyID
                // fall back to the stored row only when one was loaded; otherwise they become
                // "missing". Category falls back straight to "missing". AssignedToPersonFriendlyID
                // is replaced only when it is null, so an empty string is kept. Because each row
                // gets Guid.NewGuid(), the upsert always writes a new key.
                var notificationSummary = new NotificationSubscriberTicketSummary
                {
                    _id = Guid.NewGuid(),
                    FriendlyID = $"{ticket.FriendlyID}|{ticketNotificationSubscriber.LastName}, {ticketNotificationSubscriber.FirstName}",
                    TicketAggregateID = ticket.AggregateID,
                    TicketFriendlyID = string.IsNullOrEmpty(ticket.FriendlyID) ? existingNotificationSubscriberTicketSummary == null ? "missing" : existingNotificationSubscriberTicketSummary.TicketFriendlyID : ticket.FriendlyID,
                    TenantCode = ticket.TenantCode,
                    TicketStatus = ticket.Status.ToString(),
                    TicketPriority = ticket.TicketPriority,
                    Title = string.IsNullOrEmpty(ticket.Title) ? existingNotificationSubscriberTicketSummary == null ? "missing" : existingNotificationSubscriberTicketSummary.Title : ticket.Title,
                    Category = string.IsNullOrEmpty(ticket.Category) ? "missing" : ticket.Category,
                    RelatedRecordFriendlyID = string.IsNullOrEmpty(ticket.RelatedRecordFriendlyID) ? existingNotificationSubscriberTicketSummary == null ? "missing" : existingNotificationSubscriberTicketSummary.RelatedRecordFriendlyID : ticket.RelatedRecordFriendlyID,
                    AssignedToPersonFriendlyID = ticket.AssignedToPersonFriendlyID ?? "missing",
                    DateCreated = ticket.DateCreated,
                    SubscriberFirstName = ticketNotificationSubscriber.FirstName,
                    SubscriberLastName = ticketNotificationSubscriber.LastName,
                    SubscriberMobilePhone = ticketNotificationSubscriber.MobilePhone,
                    SubscriberEmailAddress = ticketNotificationSubscriber.EmailAddress
                };

                // Upserting will handle whether this is a new ticket or an existing
                // one that we are updating.

                await repository.Upsert(notificationSummary);
            }
        }
    }


    /// <summary>
    /// Each overload passes only the aggregate id to Rebuild. TicketNoteWasAdded is not subscribed
    /// here, so adding a note does not refresh these rows.
    /// </summary>
    public async Task Apply(TicketCreated e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketUpdated e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketCompleted e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketCancelled e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketPlacedOnHold e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketStartedInProgress e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketReopened e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(PersonAssignedToTicket e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(TicketPriorityUpdated e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);

    public async Task Apply(ContactsSubscribedToTicket e, string tenantCode) =>
        await Rebuild(e.AggregateID, tenantCode, e.CreatedBy);
}
