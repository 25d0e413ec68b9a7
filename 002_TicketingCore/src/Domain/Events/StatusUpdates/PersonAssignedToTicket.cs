using TELTATRO.CQRS.Core.EnrichedEvents;
using Ticketing.Core.Model;

namespace Ticketing.Core.Domain.Events.StatusUpdates;

/// <summary>
///     A domain event that indicates that a person has been assigned to a ticket.
/// </summary>
public class PersonAssignedToTicket : DomainEventWithNotification
{
    /// <summary>
    ///     The ticketing contact that has been assigned to the ticket.
    /// </summary>
    public TicketingContact TicketingContact { get; set; }
}
