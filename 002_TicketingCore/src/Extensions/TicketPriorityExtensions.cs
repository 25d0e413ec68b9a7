/*
 * Maps a ticket priority to a hex colour string. The priority can be given as the enum value or as
 * its name in text, which is parsed and then mapped the same way.
 */
using Ticketing.Core.Domain.Model.TicketParts;

namespace Ticketing.Core.Extensions;

public static class TicketPriorityExtensions
{
    /// <summary>
    /// Any value outside the four listed, such as an undefined number cast to TicketPriority, gets
    /// white, "#ffffff".
    /// </summary>
    public static string GetTicketPriorityColor(this TicketPriority priority)
    {
        switch (priority)
        {
            case TicketPriority.Urgent: return "#ff4d4d";
            case TicketPriority.High: return "#ffcc00";
            case TicketPriority.Normal: return "#66ff66";
            case TicketPriority.Low: return "#00cc00";
            default: return "#ffffff";
        }
    }

    /// <summary>
    /// Enum.Parse is case-sensitive and also accepts numeric text. "High" gives "#ffcc00", while
    /// "high" or null throws, and the failure is rewrapped with the input quoted in the message.
    /// </summary>
    public static string GetTicketPriorityColor(this string ticketPriorityAsString)
    {
        try
        {
            var priority = Enum.Parse<TicketPriority>(ticketPriorityAsString);

            return GetTicketPriorityColor(priority);
        }
        catch (Exception x)
        {
            throw new Exception($"Could not get ticket priority for '{ticketPriorityAsString}'.  Check it's parsable", x);
        }
    }
}
