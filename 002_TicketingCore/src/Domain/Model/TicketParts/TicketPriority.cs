/*
 * Ticket priority levels, where a lower number means higher urgency.
 */
namespace Ticketing.Core.Domain.Model.TicketParts
{
    public enum TicketPriority
    {
        Urgent = 1,
        High = 2,
        Normal = 3,
        Low = 4,
    }
}
