/*
 * Plain data holder that pairs a ticket note stream ID with a record's friendly ID and type name.
 * The parameterless constructor leaves all three at their defaults.
 */
namespace Ticketing.UI.Components.Model
{
    public class TicketTimelineIdentifier
    {
        public Guid TicketNoteStreamID { get; set; }
        public string RecordFriendlyID { get; set; }
        public string RecordTypeName { get; set; }
        public TicketTimelineIdentifier()
        {

        }

        public TicketTimelineIdentifier(Guid ticketNoteStreamID, string recordFriendlyID, string recordTypeName)
        {
            TicketNoteStreamID = ticketNoteStreamID;
            RecordFriendlyID = recordFriendlyID;
            RecordTypeName = recordTypeName;
        }
    }
}
