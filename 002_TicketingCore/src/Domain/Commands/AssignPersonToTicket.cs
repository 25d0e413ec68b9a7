using TELTATRO.CQRS.Core.Base;
using Ticketing.Core.Model;

namespace Ticketing.Core.Domain.Commands;

/// <summary>
///     Command used to assign a person to a ticket.
/// </summary>
public class AssignPersonToTicket
    : DomainCommand
{
    /// <summary>
    /// Must be non-null. Applying the event reads its FriendlyID, and the contact is added to the
    /// ticket's notification subscribers.
    /// </summary>
    public TicketingContact TicketContact { get; set; }
}
