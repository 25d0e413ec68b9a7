/*
 * Notifying domain event holding one note's text, author and creation time, with its own ID.
 */
using TELTATRO.CQRS.Core.EnrichedEvents;

namespace Ticketing.Core.Domain.Events;

public class TicketNoteWasAdded
    : DomainEventWithNotification
{
    public Guid ID { get; set; }
    public DateTime Created { get; set; }
    public string CreatedBy { get; set; }
    public string Note { get; set; }
}
