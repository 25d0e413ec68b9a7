/*
 * Holds an aggregate ID, when it was last updated and its domain events carrying notifications.
 */
using TELTATRO.CQRS.Core.EnrichedEvents;

namespace Ticketing.Core.Model;

public class QueuedTicket
{
    public Guid AggregateID { get; set; }

    public DateTime  DateUpdated { get; set; }

    /// <summary>
    /// This has no initializer, so it stays null until assigned.
    /// </summary>
    public ICollection<DomainEventWithNotification> Events { get; set; } 
}
