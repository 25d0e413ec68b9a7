/*
 * Treats any ticket status whose numeric value is below 10 as active, and 10 or above as closed.
 */
using Ticketing.Core.Domain.Model.TicketParts;

namespace Ticketing.Core.Extensions;

public static class TicketStatusExtensions
{
    private const int START_OF_CLOSED_TICKET_STATUSES = 10;

    public static bool IsActive(this TicketStatus ticketStatus) => (int)ticketStatus < START_OF_CLOSED_TICKET_STATUSES;
}
