using TELTATRO.CQRS.Core.EnrichedEvents;

namespace Ticketing.Core.Domain.Events.StatusUpdates;

/// <summary>
///     A domain event that indicates that a ticket has been completed.
/// </summary>
public class TicketCompleted : DomainEventWithNotification
{
    /// <summary>
    ///     Any note that was entered when the ticket was completed that might describe the work that was completed.
    /// </summary>
    public string CompletionNote { get; set; }
}
