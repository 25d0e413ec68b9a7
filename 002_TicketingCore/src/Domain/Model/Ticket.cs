using TELTATRO.CQRS.Core.Base;
using TELTATRO.CQRS.Core.CQRS;
using TELTATRO.CQRS.Core.EnrichedEvents.Parts;
using Ticketing.Core.ApplicationServices;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Commands.StatusUpdates;
using Ticketing.Core.Domain.Events;
using Ticketing.Core.Domain.Events.StatusUpdates;
using Ticketing.Core.Domain.Events.Ticket.Core.Domain.Events;
using Ticketing.Core.Domain.Model.TicketParts;
using Ticketing.Core.Extensions;
using Ticketing.Core.Model;

namespace Ticketing.Core.Domain.Model;

/// <summary>
///     A ticket is a record of a problem that needs to be addressed.  It can be created by anyone, and is assigned to a
///     person.
/// </summary>
public class Ticket : Aggregate<Ticket>,
    IHandleCommand<CreateTicket>,
    IHandleCommand<UpdateTicket>,
    IHandleCommand<PlaceTicketOnHold>,
    IHandleCommand<StartTicketInProgress>,
    IHandleCommand<CompleteTicket>,
    IHandleCommand<CancelTicket>,
    IHandleCommand<AssignPersonToTicket>,
    IHandleCommand<ReopenTicket>,
    IHandleCommand<UpdateTicketPriority>,
    IHandleCommand<SubscribeContactsToTicket>,
    IApplyEvent<TicketCreated>,
    IApplyEvent<TicketUpdated>,
    IApplyEvent<TicketPlacedOnHold>,
    IApplyEvent<TicketStartedInProgress>,
    IApplyEvent<TicketCompleted>,
    IApplyEvent<TicketCancelled>,
    IApplyEvent<PersonAssignedToTicket>,
    IApplyEvent<TicketReopened>,
    IApplyEvent<TicketPriorityUpdated>,
    IApplyEvent<ContactsSubscribedToTicket>
{
    /// <summary>
    /// Subscribers start empty so Apply(PersonAssignedToTicket) can search and add before any
    /// assignment exists.
    /// </summary>
    public Ticket()
    {
        NotificationSubscribers = new List<TicketingContact>();
        // A fixed placeholder date stands in until TicketCreated is applied; Apply(TicketCreated)
        // uses the same value when the event carries no creation time.
        DateCreated = DateTime.Parse("1900-01-01");
    }

    /// <summary>
    ///     The unique identifier for the ticket, typically displayed to the users for reference.
    /// </summary>
    public string FriendlyID { get; set; }

    /// <summary>
    /// Copied from the creating command through TicketCreated; no later event changes it.
    /// </summary>
    public string TenantCode { get; set; }

    /// <summary>
    ///     The unique identifier for the ticket note stream that will be created as the event stream for all
    ///     the notes associated with this ticket.  This is the aggregate root recorded in the event store.  When a note
    ///     is added to a ticket, then a TicketNoteCreated event is recorded in this stream.
    /// </summary>
    public Guid TicketNoteStreamID { get; set; }

    /// <summary>
    ///     The current status of the ticket, such as pending, in progress, completed, or closed.
    /// </summary>
    public TicketStatus Status { get; set; }

    /// <summary>
    ///     The priority level of the ticket, such as low, medium, or high.
    /// </summary>
    public TicketPriority TicketPriority { get; set; }

    /// <summary>
    ///     Any reason for the change in the tickets' status, such as "Customer requested cancellation" or "Went ahead and
    ///     started this project on my own".
    /// </summary>
    public string? LastStatusReason { get; set; }

    /// <summary>
    ///     A brief summary or title of the ticket, to provide a quick overview of the issue.
    /// </summary>
    public string Title { get; set; }

    /// <summary>
    ///     A detailed description of the ticket, including all relevant information about the issue.
    /// </summary>
    public string? Description { get; set; }

    /// <summary>
    ///     The category of the ticket, if relevant.  Should help to identify the type of issue.
    /// </summary>
    public string? Category { get; set; }

    /// <summary>
    ///     An external record reference number that may be linked to this ticket.
    /// </summary>
    public string? RelatedRecordFriendlyID { get; set; }

    /// <summary>
    ///     The person who initially reported the issue, typically the customer or client.
    /// </summary>
    public string? ReportedByFriendlyID { get; set; }

    /// <summary>
    ///     Contact information for the person who reported the issue.
    /// </summary>
    public string? ReportedByEmailAddress { get; set; }

    /// <summary>
    ///     Contact information for the person who reported the issue.
    /// </summary>
    public string? ReportedByMobilePhone { get; set; }

    /// <summary>
    ///     The person who is assigned to address the ticket, typically an employee or team member.
    /// </summary>
    public string AssignedToPersonFriendlyID { get; set; }

    /// <summary>
    ///     Contacts that should be notified when the status of the ticket changes,
    ///     or other significant events happen.
    /// </summary>
    public IList<TicketingContact> NotificationSubscribers { get; set; }

    /// <summary>
    ///     The date and time when the ticket was initially created.
    /// </summary>
    public DateTime DateCreated { get; set; }

    /// <summary>
    ///     Returns true if the ticket is in an active state, such as New, InProgress, or OnHold.
    ///     Returns false if the ticket is in a completed, cancelled, or deferred state.
    /// </summary>
    public bool IsActiveStatus => Extensions.TicketStatusExtensions.IsActive(Status);

    /// <summary>
    ///     Creates a new ticket with the specified details.
    /// </summary>
    /// <param name="c">The command containing the information about the ticket to create.</param>
    /// <returns>Various ticket created events are returned to indicate what was created.</returns>
    public IEnumerable<DomainEvent> Handle(CreateTicket c)
    {
        // Handle only builds events; the ticket's state changes when each event is applied.
        // Because this is an iterator, nothing is built until the caller enumerates the result.
        yield return new TicketCreated
        {
            ID = Guid.NewGuid(),
            AggregateID = c.AggregateID,
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,

            TenantCode = c.TenantCode,
            TicketNoteStreamID = c.TicketNoteStreamID,
            TicketIdentifier = c.TicketIdentifier,
            Title = c.Title,
            Description = c.Description,
            Category = c.Category,
            TicketPriority = c.TicketPriority,
            RelatedRecordFriendlyID = c.RelatedRecordFriendlyID,
            ReportedByFriendlyID = c.ReportedByFriendlyID,
            ReportedByMobilePhone = c.ReportedByMobilePhone,
            ReportedByEmailAddress = c.ReportedByEmailAddress,
            AssignedToPersonFriendlyID = c.AssignedToTicketingContact?.FriendlyID,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };

        // Assignment at creation is a separate second event, so the assignee is subscribed through
        // the same Apply path used for later reassignments.
        if (c.AssignedToTicketingContact != null)
        {
            // Shares the command's AggregateID with TicketCreated, so both events belong to the
            // same ticket stream.
            yield return new PersonAssignedToTicket
            {
                ID = Guid.NewGuid(),
                Created = DateTime.UtcNow,
                CreatedBy = c.CreatedBy,
                AggregateID = c.AggregateID,
                TicketingContact = c.AssignedToTicketingContact,
                NotificationMetadata = new NotificationMetadata()
                {
                    ShouldNotify = true,
                    CommunicationChannelType = CommunicationChannelType.Email
                }
            };
        }
    }

    /// <summary>
    /// Rebuilds the starting state from the first event. Every ticket begins in Created status and
    /// "Unassigned", whatever the command held.
    /// </summary>
    public void Apply(TicketCreated e)
    {
        // AggregateID is taken from the event so that replaying the stream restores the identity.
        AggregateID = e.AggregateID;
        FriendlyID = e.TicketIdentifier;
        TicketNoteStreamID = e.TicketNoteStreamID;
        Status = TicketStatus.Created;
        TenantCode = e.TenantCode;
        Title = e.Title;
        Description = e.Description;
        Category = e.Category;
        TicketPriority = e.TicketPriority;
        // A default (all-zero) Created value is replaced by the same placeholder date the
        // constructor uses.
        DateCreated = e.Created == default ? DateTime.Parse("1900-01-01") : e.Created;
        RelatedRecordFriendlyID = e.RelatedRecordFriendlyID;
        ReportedByFriendlyID = e.ReportedByFriendlyID;
        ReportedByEmailAddress = e.ReportedByEmailAddress;
        ReportedByMobilePhone = e.ReportedByMobilePhone;
        // The assignee stays "Unassigned" until a PersonAssignedToTicket event is applied, even
        // when CreateTicket named a contact.
        AssignedToPersonFriendlyID = "Unassigned";
    }

    /// <summary>
    ///     Updates the ticket with new information such as identifier, status, title, description, category, and more.
    /// </summary>
    /// <param name="c">The command containing the updated information for the ticket.</param>
    /// <returns>A series of domain events representing the changes made to the ticket.</returns>
    public IEnumerable<DomainEvent> Handle(UpdateTicket c)
    {
        // The command's fields are carried over as they are, with no check against the current
        // status, so any status can be set here.
        yield return new TicketUpdated
        {
            ID = Guid.NewGuid(),
            AggregateID = c.AggregateID,
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,

            Name = c.Name,
            Status = c.Status,
            Description = c.Description,
            Category = c.Category,
            ReferenceNumber = c.ReferenceNumber,
            CustomerName = c.CustomerName,
            MobilePhone = c.MobilePhone,
            EmailAddress = c.EmailAddress,
            AssignedToPersonFriendlyID = c.AssignedToPersonFriendlyID,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };
    }

    /// <summary>
    ///     Applies the event to the ticket aggregate, updating the state of the ticket based on the event data.
    /// </summary>
    /// <param name="e">The TicketUpdated event containing the id</param>
    public void Apply(TicketUpdated e)
    {
        // The friendly ID is overwritten with the event's Name.
        FriendlyID = e.Name;
        Status = e.Status;
        // The stored Description takes the event's Description; Title and Category are not touched
        // by this event.
        Description = e.Description;
        RelatedRecordFriendlyID = e.ReferenceNumber;
        ReportedByFriendlyID = e.CustomerName;
        ReportedByMobilePhone = e.MobilePhone;
        ReportedByEmailAddress = e.EmailAddress;
        // Setting the assignee here leaves NotificationSubscribers unchanged, unlike
        // Apply(PersonAssignedToTicket).
        AssignedToPersonFriendlyID = e.AssignedToPersonFriendlyID;
    }

    /// <summary>
    ///     Completes the ticket, indicating that the issue has been resolved and no further action is needed.
    /// </summary>
    /// <param name="c">The command containing the information needed to complete the ticket.</param>
    /// <returns>An event indicating that the ticket has been completed.</returns>
    public IEnumerable<DomainEvent> Handle(CompleteTicket c)
    {
        // No status precondition is checked, so a ticket in any state can be completed.
        yield return new TicketCompleted
        {
            ID = Guid.NewGuid(),
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,
            AggregateID = c.AggregateID,
            CompletionNote = c.CompletionNote,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };
    }

    /// <summary>
    ///     Finalizes the completion of a ticket and updates its status to completed.
    /// </summary>
    /// <param name="e">The event containing details about the ticket completion.</param>
    public void Apply(TicketCompleted e)
    {
        // The completion note becomes LastStatusReason and replaces any earlier reason.
        Status = TicketStatus.Completed;
        LastStatusReason = e.CompletionNote;
    }

    /// <summary>
    ///     Cancels the ticket, indicating that the issue will no longer be worked on.
    /// </summary>
    /// <param name="c">The command containing the information needed to cancel the ticket.</param>
    /// <returns>An event indicating that the ticket has been cancelled.</returns>
    public IEnumerable<DomainEvent> Handle(CancelTicket c)
    {
        // No status precondition is checked, so a ticket in any state can be cancelled.
        yield return new TicketCancelled
        {
            ID = Guid.NewGuid(),
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,
            AggregateID = c.AggregateID,
            ReasonNote = c.ReasonNote,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };
    }

    /// <summary>
    ///     Completes the cancellation of a ticket and updates its status to cancelled.
    /// </summary>
    /// <param name="e">The event containing details about the ticket cancellation.</param>
    public void Apply(TicketCancelled e)
    {
        // The cancel reason replaces the previous LastStatusReason.
        Status = TicketStatus.Cancelled;
        LastStatusReason = e.ReasonNote;
    }

    /// <summary>
    ///     Places the ticket on hold, indicating that it will not be worked on until a hold is removed.
    ///     A ticket can be placed on hold if it is in any state, including New, InProgress, OnHold, Completed, Cancelled, or
    ///     Deferred.
    /// </summary>
    /// <param name="c">The command containing the information needed to place the ticket on hold.</param>
    /// <returns>An event indicating that the ticket has been placed on hold.</returns>
    public IEnumerable<DomainEvent> Handle(PlaceTicketOnHold c)
    {
        // No precondition is checked, which matches the summary that any state may be put on hold.
        yield return new TicketPlacedOnHold
        {
            ID = Guid.NewGuid(),
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,
            AggregateID = c.AggregateID,
            HoldReasonNote = c.HoldReasonNote,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };
    }

    /// <summary>
    ///     Completes the placement of a ticket on hold, updating its status to OnHold.
    /// </summary>
    /// <param name="e">The event containing details about the ticket being placed on hold.</param>
    public void Apply(TicketPlacedOnHold e)
    {
        // The hold reason replaces the previous LastStatusReason.
        Status = TicketStatus.OnHold;
        LastStatusReason = e.HoldReasonNote;
    }

    /// <summary>
    ///     Starts working on the ticket, indicating that it is now in progress.
    /// </summary>
    /// <param name="c">The command containing the information needed to start working on the ticket.</param>
    /// <returns>An event indicating that the ticket has been started in progress.</returns>
    public IEnumerable<DomainEvent> Handle(StartTicketInProgress c)
    {
        // No status precondition is checked, so any state can move to InProgress.
        yield return new TicketStartedInProgress
        {
            ID = Guid.NewGuid(),
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,
            AggregateID = c.AggregateID,
            Note = c.Note,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };
    }

    /// <summary>
    ///     Completes the action of starting work on a ticket, updating its status to InProgress.
    /// </summary>
    /// <param name="e">The event containing details about the ticket being started in progress.</param>
    public void Apply(TicketStartedInProgress e)
    {
        // The start note replaces the previous LastStatusReason.
        Status = TicketStatus.InProgress;
        LastStatusReason = e.Note;
    }

    /// <summary>
    ///     Reopens a completed, cancelled, or deferred ticket, and puts it back into a Reopen status.
    /// </summary>
    /// <param name="c">The command containing the ticket ID of the ticket to be reopened.</param>
    /// <returns>A series of domain events representing the actions taken to reopen a ticket.</returns>
    public IEnumerable<DomainEvent> Handle(ReopenTicket c)
    {
        // The current status is not checked, so even an active ticket can be reopened.
        yield return new TicketReopened
        {
            ID = Guid.NewGuid(),
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,
            AggregateID = c.AggregateID,
            ReasonNote = c.ReasonNote,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };
    }

    /// <summary>
    ///     Applies the event to the ticket aggregate, updating the status and reason for the ticket being reopened.
    /// </summary>
    /// <param name="e">The event indicating that the ticket has been reopened.</param>
    public void Apply(TicketReopened e)
    {
        // The reopen reason replaces the previous LastStatusReason.
        Status = TicketStatus.Reopened;
        LastStatusReason = e.ReasonNote;
    }

    /// <summary>
    ///     Assigns a person to the ticket, indicating who is responsible for addressing the issue.
    /// </summary>
    /// <param name="c">The command containing the information needed to assign a person to the ticket.</param>
    /// <returns>An event indicating that the person has been assigned to the ticket.</returns>
    public IEnumerable<DomainEvent> Handle(AssignPersonToTicket c)
    {
        // The contact is passed on without a null check. Apply reads its FriendlyID, so a null
        // contact fails when the event is applied.
        yield return new PersonAssignedToTicket
        {
            ID = Guid.NewGuid(),
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,
            AggregateID = c.AggregateID,
            TicketingContact = c.TicketContact,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };
    }

    /// <summary>
    ///     Completes the assignment of a person to the ticket, updating the ticket's assignment information.
    /// </summary>
    /// <param name="e">The event containing details about the person assigned to the ticket.</param>
    public void Apply(PersonAssignedToTicket e)
    {
        // Get the existing notification subscriber that matches the current person assigned to the ticket
        var existingSubscriber =
            NotificationSubscribers.FirstOrDefault(x => x.FriendlyID == AssignedToPersonFriendlyID);

        // If the existing subscriber exists, then remove them from the list of subscribers.
        if (existingSubscriber != null)
        {
            // Only the first subscriber whose FriendlyID matches the previous assignee is removed,
            // so the old assignee stops receiving notifications.
            NotificationSubscribers.Remove(existingSubscriber);
        }

        // This must come after the lookup above, because that lookup matches on the previous
        // assignee's ID.
        AssignedToPersonFriendlyID = e.TicketingContact.FriendlyID;

        // If the new assigned person is not already in the list of subscribers, add them.
        if (!NotificationSubscribers.Contains(e.TicketingContact))
        {
            // Contains uses TicketingContact's equality, so a duplicate is skipped only if that
            // type treats the two contacts as equal.
            NotificationSubscribers.Add(e.TicketingContact);
        }
    }

    /// <summary>
    ///     Updates and applies the new ticket priority.
    /// </summary>
    /// <param name="c">The command containing the new priority.</param>
    /// <returns>An event indicating that the ticket priority has been updated.</returns>
    public IEnumerable<DomainEvent> Handle(UpdateTicketPriority c)
    {
        // The priority is passed on as given, with no comparison to the current value, so repeats
        // still raise a notification.
        yield return new TicketPriorityUpdated
        {
            ID = Guid.NewGuid(),
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,
            AggregateID = c.AggregateID,
            TicketPriority = c.TicketPriority,
            NotificationMetadata = new NotificationMetadata()
            {
                ShouldNotify = true,
                CommunicationChannelType = CommunicationChannelType.Email
            }
        };
    }

    /// <summary>
    /// Changes only the priority; the status and LastStatusReason stay as they were.
    /// </summary>
    public void Apply(TicketPriorityUpdated e)
    {
        // Overwrites the priority set at creation or by an earlier update.
        TicketPriority = e.TicketPriority;
    }

    /// <summary>
    ///     Subscribes contacts, and people known only by an email address, to the ticket's notifications.
    /// </summary>
    /// <param name="c">The command naming the contacts and the ad-hoc email addresses.</param>
    /// <returns>An event naming the contacts and addresses to subscribe.</returns>
    public IEnumerable<DomainEvent> Handle(SubscribeContactsToTicket c)
    {
        yield return new ContactsSubscribedToTicket
        {
            ID = Guid.NewGuid(),
            Created = DateTime.UtcNow,
            CreatedBy = c.CreatedBy,
            AggregateID = c.AggregateID,
            NotificationSubscribers = c.NotificationSubscribers,
            AdHocNotificationSubscriberEmails = c.AdHocNotificationSubscriberEmails
        };
    }

    /// <summary>
    /// Adds each contact once. An ad-hoc address that SimpleEmailAddressValidator accepts becomes a
    /// contact of its own, named by the address; others are skipped.
    /// </summary>
    public void Apply(ContactsSubscribedToTicket e)
    {
        var adHocContacts = (e.AdHocNotificationSubscriberEmails ?? [])
            .Where(SimpleEmailAddressValidator.TestIfEmailIsValid)
            .Select(email => new TicketingContact { TenantCode = TenantCode, IsActive = true, FriendlyID = email.Trim(), EmailAddress = email.Trim() });

        foreach (var contact in (e.NotificationSubscribers ?? []).Concat(adHocContacts))
        {
            if (!NotificationSubscribers.Contains(contact))
                NotificationSubscribers.Add(contact);
        }
    }
}
