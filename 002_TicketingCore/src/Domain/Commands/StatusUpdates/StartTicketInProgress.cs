/*
 * Command whose Note becomes the ticket's LastStatusReason when work starts.
 */
using TELTATRO.CQRS.Core.Base;

namespace Ticketing.Core.Domain.Commands.StatusUpdates;

public class StartTicketInProgress : DomainCommand
{
    public string Note { get; set; }
}
