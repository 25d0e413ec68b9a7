using TELTATRO.CQRS.Core.Base;
using Ticketing.Core.Domain.Model;
using Ticketing.Core.Domain.Model.TicketParts;
using Ticketing.Core.Model;

namespace Ticketing.Core.Domain.Commands;

/// <summary>
///     A command to create a new ticket.
/// </summary>
public class CreateTicket
    : DomainCommand
{
    /// <summary>
    ///     The identifier of the ticket
    /// </summary>
    public string TicketIdentifier { get; set; }

    /// <summary>
    /// Copied into TicketCreated and kept on the ticket. No later command changes it.
    /// </summary>
    public string TenantCode { get; set; }

    /// <summary>
    ///     The name or summary of the ticket.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    ///     A more detailed explanation of the ticket.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    ///     An optional category that describes the overall nature of the ticket.
    /// </summary>
    public string? Category { get; set; }

    /// <summary>
    ///     The current priority given to the ticket, for example, Low, Medium, High, or Urgent.
    /// </summary>
    public TicketPriority TicketPriority { get; set; }

    /// <summary>
    ///     An external platform reference that may be directly related to the ticket, such as a customer record
    ///     number, or a loan number.
    /// </summary>
    public string? RelatedRecordFriendlyID { get; set; }

    /// <summary>
    ///     The name of the person that reported the ticket.  This could be a customer, like "John Doe", or the
    ///     name of an employee, like "Mary Smith".  In many cases, this is a free-form field that can be populated by the
    ///     system or person creating the ticket.
    /// </summary>
    public string? ReportedByFriendlyID { get; set; }

    /// <summary>
    ///     The email address of the person that reported the ticket.  This may be used to identify the person in the system
    ///     or to send notifications related to the ticket.
    /// </summary>
    public string? ReportedByEmailAddress { get; set; }

    /// <summary>
    ///     The mobile phone number of the person that reported the ticket.  This may be used to identify the person in the
    ///     system or to send notifications related to the ticket.
    /// </summary>
    public string? ReportedByMobilePhone { get; set; }

    /// <summary>
    ///     An ID that will be used to create an event stream for each ticket note that is
    ///     created for this ticket.
    /// </summary>
    public Guid TicketNoteStreamID { get; set; }

    /// <summary>
    ///     This information will be used to assign the ticket to someone.  Usually this is a system user, as people (aka
    ///     customers) are not always going to have a login.
    /// </summary>
    public TicketingContact? AssignedToTicketingContact { get; set; }
}
