/*
 * Holds one event's name, note, creator and creation time. QueuedTicketNotification keeps a
 * collection of these.
 */
namespace Ticketing.Core.Model
{
    public class EventDetailForNotification
    {
        public string EventName { get; set; }
        public string Note { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
