/*
 * Event built by Handle(UpdateTicket) from the command's fields; applying it overwrites
 * FriendlyID, Status, Description, reference, reporter contact and assignee, leaving Title,
 * Category and subscribers as they were.
 */
using TELTATRO.CQRS.Core.EnrichedEvents;
using Ticketing.Core.Domain.Model.TicketParts;

namespace Ticketing.Core.Domain.Events
{
    public class TicketUpdated
        : DomainEventWithNotification
    {
        public Guid ID { get; set; }
        public DateTime Created { get; set; }
        public string CreatedBy { get; set; }
        /// <summary>
        /// Becomes the ticket's FriendlyID when applied.
        /// </summary>
        public string Name { get; set; }
        public TicketStatus Status { get; set; }
        /// <summary>
        /// Stored as the ticket's Description when applied.
        /// </summary>
        public string Description { get; set; }
        public string Category { get; set; }
        public string ReferenceNumber { get; set; }
        /// <summary>
        /// Stored as ReportedByFriendlyID when applied.
        /// </summary>
        public string CustomerName { get; set; }
        public string MobilePhone { get; set; }
        public string EmailAddress { get; set; }
        public string AssignedToPersonFriendlyID { get; set; }
    }
}
