/*
 * Defines the four ticket categories, valued 0 to 3 in declaration order.
 */
namespace Ticketing.UI.Components.Model
{
    public enum TicketCategories
    {
        GeneralRequest,
        Maintenance,
        Issue,
        Urgent
    }
}
