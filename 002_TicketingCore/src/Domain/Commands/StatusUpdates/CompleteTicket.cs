using TELTATRO.CQRS.Core.Base;

namespace Ticketing.Core.Domain.Commands.StatusUpdates;

/// <summary>
///     A domain command that indicates that a ticket should be completed.
/// </summary>
public class CompleteTicket : DomainCommand
{
    /// <summary>
    ///     Any note that was entered when the ticket was completed that might describe the work that was completed.
    /// </summary>
    public string CompletionNote { get; set; }
}
