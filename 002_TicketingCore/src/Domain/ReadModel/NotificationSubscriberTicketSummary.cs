/*
 * A flat read-model row that joins one ticket's summary fields with one notification subscriber's
 * name, phone and email. A ticket with several subscribers therefore has several rows, all sharing
 * the same TicketAggregateID.
 */
using TELTATRO.Data.Core;
using TELTATRO.Data.Core.DapperContrib;
using Ticketing.Core.Domain.Model.TicketParts;

namespace Ticketing.Core.Domain.ReadModel;

public class NotificationSubscriberTicketSummary : PersistableEntity
{
    /// <summary>
    /// The key is not the ticket id. The write handler gives each row its own new Guid and finds a
    /// ticket's rows through TicketAggregateID.
    /// </summary>
    [ExplicitKey]
    public override Guid _id { get; set; }

    public Guid TicketAggregateID { get; set; }
    public string TicketFriendlyID { get; set; }
    public string TenantCode { get; set; }
    public string TicketStatus { get; set; }
    public TicketPriority TicketPriority { get; set; }
    public string Title { get; set; }
    public string Category { get; set; }
    public string RelatedRecordFriendlyID { get; set; }
    public string AssignedToPersonFriendlyID { get; set; }
    public DateTime DateCreated { get; set; }

    // Subscriber Record Details
    public string SubscriberFirstName { get; set; }
    public string SubscriberLastName { get; set; }
    public string SubscriberMobilePhone { get; set; }
    public string SubscriberEmailAddress { get; set; }
}
