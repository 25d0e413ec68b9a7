/*
 * Command that Ticket copies field for field into a TicketUpdated event, overwriting status,
 * description, reporter details and assignee.
 */
using TELTATRO.CQRS.Core.Base;
using Ticketing.Core.Domain.Model.TicketParts;

namespace Ticketing.Core.Domain.Commands
{
    public class UpdateTicket
        : DomainCommand
    {
        public Guid ID { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Replaces the ticket's FriendlyID once the resulting event is applied.
        /// </summary>
        public string Name { get; set; }
        public TicketStatus Status { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        /// <summary>
        /// Stored as RelatedRecordFriendlyID.
        /// </summary>
        public string ReferenceNumber { get; set; }
        public string CustomerName { get; set; }
        public string MobilePhone { get; set; }
        public string EmailAddress { get; set; }
        public string AssignedToPersonFriendlyID { get; set; }
    }
}
