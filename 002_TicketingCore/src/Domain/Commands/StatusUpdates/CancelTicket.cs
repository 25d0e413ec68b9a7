/*
 * Command whose ReasonNote becomes the ticket's LastStatusReason once it is cancelled.
 */
using TELTATRO.CQRS.Core.Base;

namespace Ticketing.Core.Domain.Commands.StatusUpdates;

public class CancelTicket : DomainCommand
{
    public string ReasonNote { get; set; }
}
