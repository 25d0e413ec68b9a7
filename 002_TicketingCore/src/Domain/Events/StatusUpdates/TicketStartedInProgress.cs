/*
 * Applying it sets Status to InProgress and LastStatusReason from Note.
 */
using TELTATRO.CQRS.Core.EnrichedEvents;

namespace Ticketing.Core.Domain.Events.StatusUpdates;

public class TicketStartedInProgress : DomainEventWithNotification
{
    public string Note { get; set; }
}
