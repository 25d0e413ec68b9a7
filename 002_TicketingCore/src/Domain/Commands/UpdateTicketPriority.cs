using TELTATRO.CQRS.Core.Base;
using Ticketing.Core.Domain.Model.TicketParts;

namespace Ticketing.Core.Domain.Commands;

/// <summary>
///     Command used to update the priority of an existing ticket.
/// </summary>
public class UpdateTicketPriority
    : DomainCommand
{
    /// <summary>
    /// Becomes the ticket's new priority when the event is applied.
    /// </summary>
    public TicketPriority TicketPriority { get; set; }
}
