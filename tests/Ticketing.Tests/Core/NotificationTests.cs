/*
 * Sends ticket commands through the AggregateCommandHandler of a full service provider and checks
 * the notification side effects. These are the per-ticket queue of pending notification events,
 * the sender that drains it into emails, the daily summary emails, and the text sent to a new
 * ticket's assignee. Emails and texts are read back from LoggingSagaPublisher and
 * LoggingQuickSMSSender, and log entries from ErrorLog. These are registered as singletons, so the
 * instances resolved in a test are the ones the handlers used. Each test builds its own provider
 * with Build and works in tenant Tenant under configuration tag Tag.
 */
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.Logging;
using TELTATRO.Communication.Core.ApplicationServices;
using TELTATRO.CQRS.Core.CQRS;
using TELTATRO.CQRS.Core.EnrichedEvents.Parts;
using TELTATRO.CQRS.Core.ReadModel;
using TELTATRO.Data.Core.Repositories;
using TELTATRO.Messaging.Core.ServiceBus;
using TELTATRO.Messaging.Core.Workflow;
using Ticketing.Core.ApplicationServices;
using Ticketing.Core.Configuration;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Commands.StatusUpdates;
using Ticketing.Core.Domain.Events.StatusUpdates;
using Ticketing.Core.Domain.Events.Ticket.Core.Domain.Events;
using Ticketing.Core.Domain.Model;
using Ticketing.Core.Domain.Model.TicketParts;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Model;
using static Ticketing.Tests.CoreServices;
using static Ticketing.Tests.Core.TicketTests;

namespace Ticketing.Tests.Core;

public class NotificationTests
{
    [Fact]
    public async Task QueueGathersTheEventsOfOneTicketInOneEntryAndDropsThoseThatDoNotAskToNotify()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        var commands = scope.ServiceProvider.GetRequiredService<AggregateCommandHandler>();
        // Pending notifications for the tenant, keyed by the ticket's aggregate id.
        var queue = scope.ServiceProvider.GetRequiredService<IEntityRepositoryCache<QueuedTicketNotification, Guid>>().GetRepositoryForTenant(Tenant, Tag);
        var create = NewTicket();

        await commands.Handle<Ticket>(create, Tenant);
        await commands.Handle<Ticket>(new PlaceTicketOnHold { AggregateID = create.AggregateID, CreatedBy = "Tester", HoldReasonNote = "Waiting for parts" }, Tenant);
        var entry = await queue.GetByID(create.AggregateID);
        // Both events of one ticket end up in a single entry in the order they happened, each with
        // its note; the hold event carries its hold reason.
        Assert.Equal([("TicketCreated", "Kitchen"), ("TicketPlacedOnHold", "Waiting for parts")], entry.Events.Select(x => (x.EventName, x.Note)));

        var silentTicketID = Guid.NewGuid();
        // Picks the queue among all subscribers of TicketStartedInProgress and applies an event
        // with ShouldNotify false directly, so no command or ticket is needed. No entry must
        // appear for it.
        var notificationQueue = scope.ServiceProvider.GetServices<ISubscribeToAsync<TicketStartedInProgress>>().OfType<TicketNotificationServiceQueue>().Single();
        await notificationQueue.Apply(new TicketStartedInProgress { AggregateID = silentTicketID, NotificationMetadata = new NotificationMetadata { ShouldNotify = false } }, Tenant);
        Assert.Null(await queue.GetByID(silentTicketID));
    }

    [Fact]
    public async Task ProcessNotificationsEmailsEachSubscriberTheEventsAndDeletesTheEntryOnceItHasSettled()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        var commands = scope.ServiceProvider.GetRequiredService<AggregateCommandHandler>();
        var queue = scope.ServiceProvider.GetRequiredService<IEntityRepositoryCache<QueuedTicketNotification, Guid>>().GetRepositoryForTenant(Tenant, Tag);
        var publisher = (LoggingSagaPublisher)scope.ServiceProvider.GetRequiredService<IServiceBusPublisherFactory<Saga>>();
        var sender = scope.ServiceProvider.GetRequiredService<TicketNotificationEmailSender>();
        var rts = new TicketingRTSConfiguration { ReadModelDataStoreConfigurationTag = Tag };
        var create = NewTicket(Contact("Alex Morgan", "alex@mail.example"));
        await commands.Handle<Ticket>(create, Tenant);
        await commands.Handle<Ticket>(new SubscribeContactsToTicket { AggregateID = create.AggregateID, NotificationSubscribers = [Contact("Jordan Blake")] }, Tenant);

        // Right after the commands the entry is too recent to be sent. The call returns 0 and
        // leaves the entry in place.
        Assert.Equal(0, await sender.ProcessNotifications(Tenant, rts, CancellationToken.None));
        var entry = await queue.GetByID(create.AggregateID);
        Assert.NotNull(entry);

        // Moving DateUpdated back one minute and saving it makes the entry old enough to be
        // processed on the next call.
        entry.DateUpdated = DateTime.UtcNow.AddMinutes(-1);
        await queue.Upsert(entry);
        Assert.Equal(1, await sender.ProcessNotifications(Tenant, rts, CancellationToken.None));
        // Only one email is published, to Alex Morgan's address, the only contact created with
        // one.
        var email = Assert.Single(publisher.SentEmails);
        Assert.Equal(("alex@mail.example", "TicketNotification", "ABCDE"), (email.EmailParametersSource.ToAddress, email.DocumentParametersSource.TemplateFriendlyID, email.DocumentParametersSource.MergeFieldValues["TicketFriendlyID"]));
        Assert.Contains(">Ticket Created<", (string)email.DocumentParametersSource.MergeFieldValues["EventTable"]);
        // Once the entry has been sent it is deleted from the queue.
        Assert.Null(await queue.GetByID(create.AggregateID));
    }

    /// <summary>
    /// Builds one summary row for a subscriber and ticket, with a fixed first name and status. Only
    /// the address, ticket and priority vary.
    /// </summary>
    private static NotificationSubscriberTicketSummary Row(string email, string ticket, TicketPriority priority) =>
        new() { TenantCode = Tenant, SubscriberEmailAddress = email, SubscriberFirstName = "Sam", TicketFriendlyID = ticket, TicketPriority = priority, TicketStatus = "Created" };

    [Fact]
    public async Task DailySummarySendsOneEmailPerAddressWithItsTicketsByPriorityAndSkipsABlankAddress()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        var summaries = scope.ServiceProvider.GetRequiredService<IEntityRepositoryCache<NotificationSubscriberTicketSummary, Guid>>().GetRepositoryForTenant(Tenant, Tag);
        // Sam has two tickets, Kim one, and an address made only of a space has one. Two emails
        // are expected because the blank address is skipped.
        foreach (var row in new[] { Row("sam@mail.example", "LOW01", TicketPriority.Low), Row("kim@mail.example", "NRM01", TicketPriority.Normal),
                     Row("sam@mail.example", "URG01", TicketPriority.Urgent), Row(" ", "HGH01", TicketPriority.High) })
            await summaries.Upsert(row);
        var publisher = (LoggingSagaPublisher)scope.ServiceProvider.GetRequiredService<IServiceBusPublisherFactory<Saga>>();

        Assert.Equal(2, await scope.ServiceProvider.GetRequiredService<DailySummaryEmailSender>().SendDailySummaryEmails(Tenant));

        // Sorted before comparing, so the order in which the two emails were published does not
        // matter.
        Assert.Equal(["kim@mail.example", "sam@mail.example"], publisher.SentEmails.Select(x => x.EmailParametersSource.ToAddress).Order());
        var table = (string)publisher.SentEmails.Single(x => x.EmailParametersSource.ToAddress == "sam@mail.example").DocumentParametersSource.MergeFieldValues["TaskTable"];
        // Sam's table lists the urgent ticket before the low one and leaves out Kim's ticket.
        Assert.True(table.IndexOf("URG01") < table.IndexOf("LOW01"));
        Assert.DoesNotContain("NRM01", table);
    }

    [Fact]
    public async Task NewTicketTextsAListedAssigneeAndLogsAnUnlistedOne()
    {
        using var services = Build();
        using var scope = services.CreateScope();
        var commands = scope.ServiceProvider.GetRequiredService<AggregateCommandHandler>();
        var sms = (LoggingQuickSMSSender)scope.ServiceProvider.GetRequiredService<IQuickSMSSender>();
        var log = scope.ServiceProvider.GetRequiredService<ErrorLog>();

        var create = NewTicket(Contact("Alex Morgan"));
        await commands.Handle<Ticket>(create, Tenant);
        // Creating a ticket assigned to Alex Morgan sends exactly one text, to Alex's number.
        var (toMobile, message) = Assert.Single(sms.SentMessages);
        Assert.Equal("+15550100001", toMobile);
        // The message contains a link path built from the tenant and the ticket's aggregate id.
        Assert.Contains($"/{Tenant}/t/{create.AggregateID}", message);

        // A ticket without an assignee, and a TicketCreated event assigned to "Unassigned" applied
        // straight to the notification service, must send nothing and log nothing.
        await commands.Handle<Ticket>(NewTicket(), Tenant);
        await scope.ServiceProvider.GetServices<ISubscribeToAsync<TicketCreated>>().OfType<TicketNotificationService>().Single()
            .Apply(new TicketCreated { Title = "Quiet", AssignedToPersonFriendlyID = "Unassigned", NotificationMetadata = new NotificationMetadata { ShouldNotify = true } }, Tenant);
        Assert.Empty(log.Entries);

        // Sam Smith has no mobile number, so no second text goes out. Instead, a single log entry
        // names the user.
        await commands.Handle<Ticket>(NewTicket(Contact("Sam Smith")), Tenant);
        Assert.Single(sms.SentMessages);
        Assert.Contains("No mobile number found for user Sam Smith", Assert.Single(log.Entries));
    }
}
