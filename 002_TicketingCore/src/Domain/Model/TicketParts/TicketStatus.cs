/*
 * Ticket lifecycle states with fixed, non-consecutive numeric values; Created is zero.
 */
namespace Ticketing.Core.Domain.Model.TicketParts
{
    public enum TicketStatus
    {
        Created,
        InProgress = 3,
        OnHold = 5,
        Reopened = 8,
        Cancelled = 10,
        Completed = 11,
    }
}
