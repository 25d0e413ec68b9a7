/*
 * Checks that the read-model write handlers keep tenant-scoped rows in step with a ticket's
 * events. Each test builds a provider, sends commands through the aggregate command handler, and
 * reads the rows back from the repository for the test tenant and tag. Rows are read straight
 * after each awaited command, so the assertions rely on the rows having been written by the time
 * the command returns. One test calls a write handler directly, to check how it fails when no
 * creation event came first.
 */
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.CQRS.Core.CQRS;
using TELTATRO.CQRS.Core.ReadModel;
using TELTATRO.Data.Core.Repositories;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Commands.StatusUpdates;
using Ticketing.Core.Domain.Events.StatusUpdates;
using Ticketing.Core.Domain.Model;
using Ticketing.Core.Domain.Model.TicketParts;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Domain.ReadModel.WriteHandlers;
using static Ticketing.Tests.CoreServices;
using static Ticketing.Tests.Core.TicketTests;

namespace Ticketing.Tests.Core;

public class ReadModelTests
{
    [Fact]
    public async Task CurrentTicketRowFollowsTheTicketsEvents()
    {
        // The provider and its scope are disposed when the test ends. Services are resolved from
        // the scope, so scoped registrations resolve.
        using var services = Build();
        using var scope = services.CreateScope();
        var commands = scope.ServiceProvider.GetRequiredService<AggregateCommandHandler>();
        // The repository is picked per tenant and per configuration tag. Tag is the value
        // CoreServices configures as the read-model data store tag.
        var rows = scope.ServiceProvider.GetRequiredService<IEntityRepositoryCache<CurrentTicket, Guid>>().GetRepositoryForTenant(Tenant, Tag);
        var create = NewTicket(Contact("Alex Morgan"));

        await commands.Handle<Ticket>(create, Tenant);
        var row = await rows.GetByID(create.AggregateID);
        // After creation, the row holds the identifier, the title, the priority as text, the
        // assignee's friendly ID and an active status. It also holds one subscriber, the assignee,
        // who is added on creation.
        Assert.Equal(("ABCDE", "Leaking tap", "High", "Alex Morgan", true, 1), (row.FriendlyID, row.Title, row.TicketPriority, row.AssignedToPersonFriendlyID, row.IsActiveStatus, row.NotificationSubscribers.Count));

        await commands.Handle<Ticket>(new CompleteTicket { AggregateID = create.AggregateID, CompletionNote = "Fixed" }, Tenant);
        row = await rows.GetByID(create.AggregateID);
        // Completing the ticket sets the Completed status, stores the completion note as the last
        // status reason, and clears the active flag.
        Assert.Equal((TicketStatus.Completed, "Fixed", false), (row.Status, row.LastStatusReason, row.IsActiveStatus));
    }

    [Fact]
    public async Task CurrentTicketWriteHandlerThrowsForATicketThatWasNeverCreated()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        // More than one service subscribes to TicketCompleted. OfType picks the current-ticket
        // handler, and Single fails unless exactly one such handler is registered.
        var handler = scope.ServiceProvider.GetServices<ISubscribeToAsync<TicketCompleted>>().OfType<CurrentTicketWriteHandler>().Single();

        // No row exists for a new random ID, so the handler throws a plain Exception whose message
        // names the CreateTicket command.
        var error = await Assert.ThrowsAsync<Exception>(() => handler.Apply(new TicketCompleted { AggregateID = Guid.NewGuid() }, Tenant));
        Assert.Contains("CreateTicket", error.Message);
    }

    [Fact]
    public async Task SubscriberSummaryHasOneRowPerSubscriberOfAnActiveTicketAndNoneOnceCompleted()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        var commands = scope.ServiceProvider.GetRequiredService<AggregateCommandHandler>();
        var rows = scope.ServiceProvider.GetRequiredService<IEntityRepositoryCache<NotificationSubscriberTicketSummary, Guid>>().GetRepositoryForTenant(Tenant, Tag);
        var create = NewTicket(Contact("Alex Morgan", "alex@mail.example"));

        await commands.Handle<Ticket>(create, Tenant);
        await commands.Handle<Ticket>(new SubscribeContactsToTicket { AggregateID = create.AggregateID, NotificationSubscribers = [Contact("Jordan Blake", "jordan@mail.example")] }, Tenant);
        // Summaries are looked up by the ticket aggregate ID column, with one row per subscriber.
        // The assignee added on creation and the subscribed contact give two rows.
        var summaries = await rows.GetBy(nameof(NotificationSubscriberTicketSummary.TicketAggregateID), create.AggregateID);
        // The addresses are sorted because the order of rows from the query is not asserted.
        Assert.Equal(["alex@mail.example", "jordan@mail.example"], summaries.Select(x => x.SubscriberEmailAddress).Order());
        // Each row copies the ticket's identifier, its status as text and its assignee.
        Assert.All(summaries, x => Assert.Equal(("ABCDE", "Created", "Alex Morgan"), (x.TicketFriendlyID, x.TicketStatus, x.AssignedToPersonFriendlyID)));

        await commands.Handle<Ticket>(new CompleteTicket { AggregateID = create.AggregateID }, Tenant);
        // Completing the ticket removes every summary row for it.
        Assert.Empty(await rows.GetBy(nameof(NotificationSubscriberTicketSummary.TicketAggregateID), create.AggregateID));

        // The ticket is created with its tenant code cleared, and a summary row carrying the test
        // tenant is then seeded by hand.
        var noTenant = NewTicket();
        noTenant.TenantCode = null;
        await commands.Handle<Ticket>(noTenant, Tenant);
        await rows.Upsert(new NotificationSubscriberTicketSummary { TicketAggregateID = noTenant.AggregateID, TenantCode = Tenant });
        await commands.Handle<Ticket>(new SubscribeContactsToTicket { AggregateID = noTenant.AggregateID, NotificationSubscribers = [Contact("Jordan Blake")] }, Tenant);
        // After a contact with no email address is subscribed, exactly one summary row exists for
        // the ticket, and it carries the test tenant even though the ticket has no tenant code.
        Assert.Equal(Tenant, Assert.Single(await rows.GetBy(nameof(NotificationSubscriberTicketSummary.TicketAggregateID), noTenant.AggregateID)).TenantCode);
    }
}
