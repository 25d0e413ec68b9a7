/*
 * Event from Handle(UpdateTicketPriority); applying it replaces only TicketPriority, leaving
 * status unchanged.
 */
using TELTATRO.CQRS.Core.EnrichedEvents;
using Ticketing.Core.Domain.Model.TicketParts;

namespace Ticketing.Core.Domain.Events
{
    public class TicketPriorityUpdated
        : DomainEventWithNotification
    {
        public TicketPriority TicketPriority { get; set; }
    }
}
