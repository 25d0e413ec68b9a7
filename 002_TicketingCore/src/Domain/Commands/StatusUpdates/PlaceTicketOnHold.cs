using TELTATRO.CQRS.Core.Base;

namespace Ticketing.Core.Domain.Commands.StatusUpdates;

/// <summary>
///     A domain command that indicates that a ticket should be placed on hold.
/// </summary>
public class PlaceTicketOnHold : DomainCommand
{
    /// <summary>
    ///     The reason why the ticket should be placed on hold.
    /// </summary>
    public string HoldReasonNote { get; set; }
}
