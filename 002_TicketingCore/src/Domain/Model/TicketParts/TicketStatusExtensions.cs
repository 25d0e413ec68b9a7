/*
 * Treats any ticket status whose integer value is below 10 as active.
 */
namespace Ticketing.Core.Domain.Model.TicketParts;

public static class TicketStatusExtensions
{
    public static bool IsActive(this TicketStatus ticketStatus) => (int)ticketStatus < 10;
}
