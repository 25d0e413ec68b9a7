using TELTATRO.CQRS.Core.EnrichedEvents;

namespace Ticketing.Core.Domain.Events.StatusUpdates;

/// <summary>
///     A domain event that indicates that a ticket has been placed on hold.
/// </summary>
public class TicketPlacedOnHold : DomainEventWithNotification
{
    /// <summary>
    ///     The reason why the ticket was placed on hold.
    /// </summary>
    public string HoldReasonNote { get; set; }
}
