/*
 * Contract for sending ticket commands on behalf of a tenant. Creating a ticket yields the
 * resulting Ticket, while status, assignment and priority changes yield no value. TicketCommands
 * implements it by posting each command to a remote service and throwing a GeneralServiceException
 * when the service reports failure.
 */
using System.Threading.Tasks;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Commands.StatusUpdates;
using Ticketing.Core.Domain.Model;

namespace Ticketing.UI.DataAccess.Commands
{
    public interface ITicketCommands
    {
        Task<Ticket> SendCreateTicketCommand(string tenantCode, CreateTicket createTicket);
        Task SendCancelTicketCommand(string tenantCode, CancelTicket cancelTicket);
        Task SendCompleteTicketCommand(string tenantCode, CompleteTicket completeTicket);
        Task SendInProgressTicketCommand(string tenantCode, StartTicketInProgress startTicketInProgress);
        Task SendOnHoldTicketCommand(string tenantCode, PlaceTicketOnHold placeTicketOnHold);
        Task SendReopenTicketCommand(string tenantCode, ReopenTicket reopenTicket);
        Task SendAssignPersonToTicket(string tenantCode, AssignPersonToTicket assignPersonToTicket);
        Task SendUpdateTicketPriorityCommand(string tenantCode, UpdateTicketPriority updateTicketPriority);
    }
}
