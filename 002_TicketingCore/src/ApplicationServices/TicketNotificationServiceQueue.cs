/*
 * Collects ticket domain events into one queued notification record per ticket, so that
 * TicketNotificationEmailSender can later email subscribers a combined list. Each Apply handler
 * maps its event to an EventDetailForNotification holding the type name, a note taken from the
 * event, the author and the creation time, then passes it to AddEventToQueue. AddEventToQueue
 * ignores events whose notification metadata is missing or says not to notify. Otherwise it loads
 * or creates the record keyed by the ticket's aggregate ID, appends the detail, refreshes
 * DateUpdated and upserts the record. Refreshing DateUpdated keeps an active ticket out of the
 * sender's twenty-second quiet window.
 */
using TELTATRO.CQRS.Core.ReadModel;
using Microsoft.Extensions.Options;
using Ticketing.Core.Configuration;
using Ticketing.Core.Model;
using Humanizer;
using TELTATRO.CQRS.Core.Base;
using Ticketing.Core.Domain.Events;
using Ticketing.Core.Domain.Events.StatusUpdates;
using EventNames = Ticketing.Core.Domain.Events.Ticket.Core.Domain.Events;
using TELTATRO.CQRS.Core.EnrichedEvents;
using TELTATRO.Data.Core.Repositories;

namespace Ticketing.Core.ApplicationServices
{
    public class TicketNotificationServiceQueue :
        ISubscribeToAsync<EventNames.TicketCreated>,
        ISubscribeToAsync<TicketNoteWasAdded>,
        ISubscribeToAsync<TicketPriorityUpdated>,
        ISubscribeToAsync<TicketUpdated>,
        ISubscribeToAsync<PersonAssignedToTicket>,
        ISubscribeToAsync<TicketCancelled>,
        ISubscribeToAsync<TicketCompleted>,
        ISubscribeToAsync<TicketPlacedOnHold>,
        ISubscribeToAsync<TicketReopened>,
        ISubscribeToAsync<TicketStartedInProgress>
    {
        /// <summary>
        /// Per-tenant repository source. The data store tag comes from the API configuration here,
        /// while the sender resolves the same entity type using its RTS configuration tag.
        /// </summary>
        private readonly IEntityRepositoryCache<QueuedTicketNotification, Guid> _queuedTicketNotificationRepositoryCache;
        private readonly IOptions<TicketingAPIConfiguration> _ticketingApiConfigurationOptions;

        public TicketNotificationServiceQueue(
            IEntityRepositoryCache<QueuedTicketNotification, Guid> queuedTicketNotificationRepositoryCache,
            IOptions<TicketingAPIConfiguration> ticketingAPIConfigurationOptions)
        {
            _queuedTicketNotificationRepositoryCache = queuedTicketNotificationRepositoryCache;
            _ticketingApiConfigurationOptions = ticketingAPIConfigurationOptions;
        }

        private void SendSMSForTicket(QueuedTicketNotification queuedTicket)
        {
            return;
        }

        /// <summary>
        /// Read-modify-write on the record: it is fetched, changed in memory and written back with
        /// Upsert, so events build up across calls until the sender deletes the record. A new
        /// record uses the aggregate ID as its key and, converted to a string, as its FriendlyID.
        /// </summary>
        private async Task AddEventToQueue<T>(T e, string tenantCode, EventDetailForNotification eventDetailForNotification) where T : DomainEventWithNotification
        {
            // Both checks are needed: a null NotificationMetadata is skipped instead of throwing,
            // and an event with ShouldNotify false is dropped entirely, so it never appears in any
            // email.
            if (e.NotificationMetadata is not null && e.NotificationMetadata.ShouldNotify)
            {
                var repository = _queuedTicketNotificationRepositoryCache.GetRepositoryForTenant(tenantCode, _ticketingApiConfigurationOptions.Value.ReadModelDataStoreConfigurationTag);

                var queuedTicketNotification = await repository.GetByID(e.AggregateID);
                if (queuedTicketNotification is null)
                    queuedTicketNotification = new QueuedTicketNotification()
                    {
                        _id = e.AggregateID,
                        FriendlyID = e.AggregateID.ToString(),
                        TenantCode = tenantCode,
                        Events = new List<EventDetailForNotification>()
                    };

                // Refreshed on every event, which restarts the sender's twenty-second wait; for
                // example, events at 0s and 15s make the record eligible only after 35s.
                queuedTicketNotification.DateUpdated = DateTime.UtcNow; 
                queuedTicketNotification.Events.Add(eventDetailForNotification);

                await repository.Upsert(queuedTicketNotification);
            }
        }

        /// <summary>
        /// EventName is the runtime type name; the sender titleizes it later for display.
        /// </summary>
        public async Task Apply(EventNames.TicketCreated e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.Description,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }

        public async Task Apply(TicketNoteWasAdded e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.Note,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }

        /// <summary>
        /// The note carries the new priority's name run through Humanizer rather than free text;
        /// the previous priority is not recorded.
        /// </summary>
        public async Task Apply(TicketPriorityUpdated e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.TicketPriority.ToString().Humanize(),
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }
        public async Task Apply(TicketUpdated e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.Description,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }
        public async Task Apply(PersonAssignedToTicket e, string tenantCode)
        {
            //for security purposes, only provide the PERSON's FRIENDLY ID and not the internal GUID 
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.TicketingContact.FriendlyID,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }
        /// <summary>
        /// The cancellation's ReasonNote becomes the note, so the email shows the stated reason.
        /// </summary>
        public async Task Apply(TicketCancelled e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.ReasonNote,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }
        /// <summary>
        /// The completion note becomes the event's note column text.
        /// </summary>
        public async Task Apply(TicketCompleted e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.CompletionNote,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }
        /// <summary>
        /// The hold reason becomes the note, so subscribers see why the ticket was paused.
        /// </summary>
        public async Task Apply(TicketPlacedOnHold e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.HoldReasonNote,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }
        public async Task Apply(TicketReopened e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.ReasonNote,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }
        public async Task Apply(TicketStartedInProgress e, string tenantCode)
        {
            await AddEventToQueue(e, tenantCode, new EventDetailForNotification()
            {
                EventName = e.GetType().Name,
                Note = e.Note,
                CreatedBy = e.CreatedBy,
                DateCreated = e.Created,
            });
        }
    }
}
