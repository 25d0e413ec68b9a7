using TELTATRO.CQRS.Core.EnrichedEvents;
using Ticketing.Core.Domain.Model.TicketParts;

namespace Ticketing.Core.Domain.Events.Ticket.Core.Domain.Events;

/// <summary>
/// First event of a ticket stream; it sets the initial state.
/// </summary>
public class TicketCreated
    : DomainEventWithNotification
{
    /// <summary>
    /// Becomes the ticket's FriendlyID.
    /// </summary>
    public string TicketIdentifier { get; set; }
    public string TenantCode { get; set; }
    public string Title { get; set; }
    public string Description { get; set; }
    public string Category { get; set; }
    /// <summary>
    /// Starting priority, until a TicketPriorityUpdated event changes it.
    /// </summary>
    public TicketPriority TicketPriority { get; set; }
    public string? RelatedRecordFriendlyID { get; set; }
    public string? ReportedByFriendlyID { get; set; }
    public string? ReportedByEmailAddress { get; set; }
    public string? ReportedByMobilePhone { get; set; }
    /// <summary>
    /// The FriendlyID of the contact that the creating command assigned, if any.
    /// </summary>
    public string? AssignedToPersonFriendlyID { get; set; }

    /// <summary>
    ///     An ID that will be used to create an event stream for each ticket note that is
    ///     created for this ticket.
    /// </summary>
    public Guid TicketNoteStreamID { get; set; }
}
