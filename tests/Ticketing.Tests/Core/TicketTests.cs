/*
 * Drives the Ticket aggregate through the command handler and checks both the state each command
 * leaves and the events it appends. The static builders Contact and NewTicket are shared with the
 * read-model and service tests through static imports. Their fixed values, such as "ABCDE",
 * "Leaking tap", High and "R9", are therefore the values those tests assert. Each test awaits its
 * commands one after another, because each command acts on the state the previous one left.
 */
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CQRS.Core.CQRS;
using TELTATRO.CQRS.Core.EventStore;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Commands.StatusUpdates;
using Ticketing.Core.Domain.Events;
using Ticketing.Core.Domain.Events.StatusUpdates;
using Ticketing.Core.Domain.Events.Ticket.Core.Domain.Events;
using Ticketing.Core.Domain.Model;
using Ticketing.Core.Domain.Model.TicketParts;
using Ticketing.Core.Model;
using static Ticketing.Tests.CoreServices;

namespace Ticketing.Tests.Core;

public class TicketTests
{
    /// <summary>
    /// Builds an active contact in the test tenant whose friendly ID is also used as its first
    /// name. The email is optional, and several tests pass none.
    /// </summary>
    public static TicketingContact Contact(string friendlyID, string? email = null) =>
        new() { TenantCode = Tenant, FriendlyID = friendlyID, FirstName = friendlyID, EmailAddress = email, IsActive = true };

    /// <summary>
    /// A create command with new IDs for the command, the aggregate and the note stream on every
    /// call, so repeated calls never share an aggregate. The assignee is optional and defaults to
    /// none.
    /// </summary>
    public static CreateTicket NewTicket(TicketingContact? assignee = null) => new()
    {
        ID = Guid.NewGuid(), AggregateID = Guid.NewGuid(), CreatedBy = "Tester", TenantCode = Tenant, TicketIdentifier = "ABCDE",
        Title = "Leaking tap", Description = "Kitchen", Category = "Maintenance", TicketPriority = TicketPriority.High,
        RelatedRecordFriendlyID = "R9", TicketNoteStreamID = Guid.NewGuid(), AssignedToTicketingContact = assignee
    };

    [Fact]
    public async Task EachCommandGivesItsEventAndTheStateItLeaves()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        var commands = scope.ServiceProvider.GetRequiredService<AggregateCommandHandler>();
        var create = NewTicket();
        var id = create.AggregateID;

        var ticket = await commands.Handle<Ticket>(create, Tenant);
        // With no assignee, the ticket reports "Unassigned" as its assigned person.
        Assert.Equal((id, "ABCDE", TicketStatus.Created, "Unassigned", TicketPriority.High, "R9"),
            (ticket.AggregateID, ticket.FriendlyID, ticket.Status, ticket.AssignedToPersonFriendlyID, ticket.TicketPriority, ticket.RelatedRecordFriendlyID));

        // In UpdateTicket, Name sets the friendly ID and ReferenceNumber sets the related record
        // friendly ID. The title is not in the command, so it keeps its created value.
        ticket = await commands.Handle<Ticket>(new UpdateTicket { AggregateID = id, Name = "FGHIJ", Status = TicketStatus.InProgress, Description = "Burst pipe", ReferenceNumber = "R10", AssignedToPersonFriendlyID = "Dana Morgan" }, Tenant);
        Assert.Equal(("FGHIJ", TicketStatus.InProgress, "Leaking tap", "Burst pipe", "R10", "Dana Morgan"), (ticket.FriendlyID, ticket.Status, ticket.Title, ticket.Description, ticket.RelatedRecordFriendlyID, ticket.AssignedToPersonFriendlyID));

        ticket = await commands.Handle<Ticket>(new PlaceTicketOnHold { AggregateID = id, HoldReasonNote = "Waiting for parts" }, Tenant);
        // On hold still counts as an active status.
        Assert.Equal((TicketStatus.OnHold, "Waiting for parts", true), (ticket.Status, ticket.LastStatusReason, ticket.IsActiveStatus));

        ticket = await commands.Handle<Ticket>(new StartTicketInProgress { AggregateID = id, Note = "Parts came" }, Tenant);
        Assert.Equal((TicketStatus.InProgress, "Parts came"), (ticket.Status, ticket.LastStatusReason));

        ticket = await commands.Handle<Ticket>(new CompleteTicket { AggregateID = id, CompletionNote = "Fixed" }, Tenant);
        Assert.Equal((TicketStatus.Completed, "Fixed", false), (ticket.Status, ticket.LastStatusReason, ticket.IsActiveStatus));

        ticket = await commands.Handle<Ticket>(new ReopenTicket { AggregateID = id, ReasonNote = "Leaks again" }, Tenant);
        Assert.Equal((TicketStatus.Reopened, "Leaks again", true), (ticket.Status, ticket.LastStatusReason, ticket.IsActiveStatus));

        ticket = await commands.Handle<Ticket>(new CancelTicket { AggregateID = id, ReasonNote = "Moved out" }, Tenant);
        // Cancelled, like Completed, is not an active status.
        Assert.Equal((TicketStatus.Cancelled, "Moved out", false), (ticket.Status, ticket.LastStatusReason, ticket.IsActiveStatus));

        // The priority can still change after cancellation, and changing it leaves the status as
        // Cancelled.
        ticket = await commands.Handle<Ticket>(new UpdateTicketPriority { AggregateID = id, TicketPriority = TicketPriority.Urgent }, Tenant);
        Assert.Equal((TicketPriority.Urgent, TicketStatus.Cancelled), (ticket.TicketPriority, ticket.Status));

        // Events are read back for this aggregate and tenant. The expected list is one event per
        // command, in the order the commands were sent.
        var events = await scope.ServiceProvider.GetRequiredService<IEventStore>().GetEvents(id, Tenant);
        Assert.Equal(new[] { typeof(TicketCreated), typeof(TicketUpdated), typeof(TicketPlacedOnHold), typeof(TicketStartedInProgress), typeof(TicketCompleted), typeof(TicketReopened), typeof(TicketCancelled), typeof(TicketPriorityUpdated) },
            events.Select(e => e.GetType()));
    }

    [Fact]
    public async Task AssigningASecondPersonDropsTheFirstFromTheSubscribers()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        var commands = scope.ServiceProvider.GetRequiredService<AggregateCommandHandler>();
        var create = NewTicket(Contact("Alex Morgan"));

        var ticket = await commands.Handle<Ticket>(create, Tenant);
        Assert.Equal("Alex Morgan", ticket.AssignedToPersonFriendlyID);
        // Creating a ticket with an assignee also subscribes that contact.
        Assert.Equal(["Alex Morgan"], ticket.NotificationSubscribers.Select(x => x.FriendlyID));

        ticket = await commands.Handle<Ticket>(new AssignPersonToTicket { AggregateID = create.AggregateID, TicketContact = Contact("Taylor Reed") }, Tenant);
        Assert.Equal("Taylor Reed", ticket.AssignedToPersonFriendlyID);
        // Assigning another contact replaces the earlier assignee in the subscriber list instead
        // of adding the new one beside it.
        Assert.Equal(["Taylor Reed"], ticket.NotificationSubscribers.Select(x => x.FriendlyID));
    }

    [Fact]
    public async Task SubscribingAddsEachContactOnceAndEachValidAdHocEmail()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        var commands = scope.ServiceProvider.GetRequiredService<AggregateCommandHandler>();
        var create = NewTicket(Contact("Alex Morgan"));
        await commands.Handle<Ticket>(create, Tenant);

        // The contacts repeat the current assignee and list a new contact twice. The ad hoc emails
        // hold a padded address, text that is not an address, and the same address unpadded.
        var ticket = await commands.Handle<Ticket>(new SubscribeContactsToTicket
        {
            AggregateID = create.AggregateID,
            NotificationSubscribers = [Contact("Alex Morgan"), Contact("Jordan Blake"), Contact("Jordan Blake")],
            AdHocNotificationSubscriberEmails = [" owner@mail.example ", "not an email", "owner@mail.example"]
        }, Tenant);

        // Contacts already present are skipped, so each friendly ID appears once. The padded
        // address is trimmed and kept only once, and the invalid text is dropped. An ad hoc email
        // becomes a subscriber whose friendly ID is the address itself, added after the contacts.
        Assert.Equal(["Alex Morgan", "Jordan Blake", "owner@mail.example"], ticket.NotificationSubscribers.Select(x => x.FriendlyID));
        Assert.Equal("owner@mail.example", ticket.NotificationSubscribers.Last().EmailAddress);
    }
}
