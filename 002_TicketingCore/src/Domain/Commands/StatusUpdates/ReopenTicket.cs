using TELTATRO.CQRS.Core.Base;

namespace Ticketing.Core.Domain.Commands.StatusUpdates;

/// <summary>
/// Command to reopen a ticket; no prior status is required.
/// </summary>
public class ReopenTicket
    : DomainCommand
{
    /// <summary>
    ///     The reason why the ticket is being reopened.
    /// </summary>
    public string ReasonNote { get; set; }
}
