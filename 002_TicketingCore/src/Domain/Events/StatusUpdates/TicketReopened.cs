using TELTATRO.CQRS.Core.EnrichedEvents;

namespace Ticketing.Core.Domain.Events.StatusUpdates;

/// <summary>
/// Event that sets a ticket's status to Reopened.
/// </summary>
public class TicketReopened
    : DomainEventWithNotification
{
    /// <summary>
    ///     The reason why the ticket is being reopened.
    /// </summary>
    public string ReasonNote { get; set; }
}
