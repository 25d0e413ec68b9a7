/*
 * Applying it sets Status to Cancelled and LastStatusReason from ReasonNote.
 */
using TELTATRO.CQRS.Core.EnrichedEvents;

namespace Ticketing.Core.Domain.Events.StatusUpdates;

public class TicketCancelled : DomainEventWithNotification
{
    public string ReasonNote { get; set; }
}
