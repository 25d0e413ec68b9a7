/*
 * Runs the ticketing service in-process and tests it end to end through the client interfaces a
 * host registers, all sending HTTP requests to the test server. xUnit creates the fixture once for
 * the class, with the daily-summary hosted service's enabled setting turned off. Each test
 * instance uses its own random tenant code, so tests sharing the server see only their own
 * tickets. That is why queries such as GetActive and GetClosed can expect a single row. Create
 * sends the command and checks the returned IDs before handing the aggregate ID to the rest of the
 * test.
 */
using System.Net;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Messaging.Core.ServiceBus;
using TELTATRO.Messaging.Core.Workflow;
using Ticketing.API;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Commands.StatusUpdates;
using Ticketing.Core.Domain.Model.TicketParts;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;
using Ticketing.Core.Model;
using Ticketing.Tests.Components;
using Ticketing.UI.DataAccess.Commands;
using Ticketing.UI.DataAccess.Queries;
using static Ticketing.Tests.Core.TicketTests;

namespace Ticketing.Tests.Service;

/// <summary>
/// The ticketing service in the test, and the 001 clients registered as a host registers them, calling it.
/// </summary>
public sealed class TicketingServiceFixture : IDisposable
{
    /// <summary>
    /// WebApplicationFactory uses the assembly of its type argument to find the service's entry
    /// point. The setting is applied to the host before it starts.
    /// </summary>
    public WebApplicationFactory<CurrentTicketReadModelQueries> Service { get; } = new WebApplicationFactory<CurrentTicketReadModelQueries>()
        .WithWebHostBuilder(host => host.UseSetting("TicketingRTSConfiguration:IsDailySummaryHostedServiceEnabled", "false"));

    public ServiceProvider Clients { get; }

    public TicketingServiceFixture()
    {
        var services = new ServiceCollection();
        // Default settings are used unchanged here, and the handler sends every client request to
        // the in-process server.
        ComponentServices.AddHostServices(services, ComponentServices.Settings(), Service.Server.CreateHandler());
        Clients = services.BuildServiceProvider();
    }

    public void Dispose()
    {
        Clients.Dispose();
        Service.Dispose();
    }
}

public class ServiceTests(TicketingServiceFixture fixture) : IClassFixture<TicketingServiceFixture>
{
    /// <summary>
    /// "S" plus the first eight hex digits of a new GUID, for example "S3f2a9c1b". xUnit creates a
    /// class instance per test, so every test gets its own tenant.
    /// </summary>
    private readonly string _tenant = "S" + Guid.NewGuid().ToString("N")[..8];
    private readonly ITicketCommands _commands = fixture.Clients.GetRequiredService<ITicketCommands>();
    private readonly ICurrentTicketQueries _tickets = fixture.Clients.GetRequiredService<ICurrentTicketQueries>();

    private async Task<Guid> Create(TicketingContact? assignee = null)
    {
        var create = NewTicket(assignee);
        // The builder sets the core tests' tenant, so it is replaced with the tenant this test
        // passes to the client.
        create.TenantCode = _tenant;
        var ticket = await _commands.SendCreateTicketCommand(_tenant, create);
        Assert.Equal((create.AggregateID, "ABCDE"), (ticket.AggregateID, ticket.FriendlyID));
        return create.AggregateID;
    }

    [Fact]
    public async Task ACreatedTicketComesBackFromEachQuery()
    {
        var id = await Create();
        // The default thread culture must be en-US once the server is up. The null-conditional
        // means an unset culture fails the check instead of throwing.
        Assert.Equal("en-US", System.Globalization.CultureInfo.DefaultThreadCurrentCulture?.Name);

        // Each query must find the one ticket: through the active list, by ID, by friendly ID and
        // by related record. The _id field holds the aggregate ID.
        Assert.Equal(id, Assert.Single(await _tickets.GetActive(_tenant))._id);
        Assert.Equal("Leaking tap", (await _tickets.GetByID(_tenant, id)).Title);
        Assert.Equal(id, (await _tickets.GetByFriendlyID(_tenant, "ABCDE"))._id);
        Assert.Equal(id, Assert.Single(await _tickets.GetForRelatedRecordFriendlyID(_tenant, "R9"))._id);
    }

    [Fact]
    public async Task ATicketsLifeShowsOnTheReadModelsAndMovesItBetweenActiveAndClosed()
    {
        var id = await Create();

        await _commands.SendInProgressTicketCommand(_tenant, new StartTicketInProgress { AggregateID = id, Note = "On it" });
        // StatusOf reads the row again, so each check sees the state after that command.
        Assert.Equal((TicketStatus.InProgress, "On it"), await StatusOf(id));
        await _commands.SendOnHoldTicketCommand(_tenant, new PlaceTicketOnHold { AggregateID = id, HoldReasonNote = "Parts" });
        Assert.Equal((TicketStatus.OnHold, "Parts"), await StatusOf(id));
        await _commands.SendAssignPersonToTicket(_tenant, new AssignPersonToTicket { AggregateID = id, TicketContact = Contact("Jordan Blake", "jordan@mail.example") });
        await _commands.SendUpdateTicketPriorityCommand(_tenant, new UpdateTicketPriority { AggregateID = id, TicketPriority = TicketPriority.Urgent });
        var row = await _tickets.GetByID(_tenant, id);
        Assert.Equal(("Jordan Blake", "Urgent"), (row.AssignedToPersonFriendlyID, row.TicketPriority));
        // The ticket was created with no assignee, so after assigning a contact with an email
        // there is exactly one summary row. That row already carries the priority set afterwards.
        var subscriber = Assert.Single(await fixture.Clients.GetRequiredService<INotificationSubscriberTicketSummaryAPIQueries>().GetByTicketIDs(_tenant, [id]));
        Assert.Equal(("jordan@mail.example", TicketPriority.Urgent), (subscriber.SubscriberEmailAddress, subscriber.TicketPriority));

        await _commands.SendCompleteTicketCommand(_tenant, new CompleteTicket { AggregateID = id, CompletionNote = "Done" });
        // Completing the ticket moves it from the active list to the closed list, and reopening it
        // moves it back.
        Assert.Empty(await _tickets.GetActive(_tenant));
        Assert.Equal(id, Assert.Single(await _tickets.GetClosed(_tenant))._id);
        await _commands.SendReopenTicketCommand(_tenant, new ReopenTicket { AggregateID = id, ReasonNote = "Again" });
        Assert.Equal(id, Assert.Single(await _tickets.GetActive(_tenant))._id);
        await _commands.SendCancelTicketCommand(_tenant, new CancelTicket { AggregateID = id, ReasonNote = "Gone" });
        Assert.Equal((TicketStatus.Cancelled, "Gone"), await StatusOf(id));
        // A cancelled ticket is counted in the closed list too.
        Assert.Single(await _tickets.GetClosed(_tenant));
    }

    private async Task<(TicketStatus, string)> StatusOf(Guid id)
    {
        var row = await _tickets.GetByID(_tenant, id);
        return (row.Status, row.LastStatusReason);
    }

    [Fact]
    public async Task ASavedHiddenEventComesBackForItsNoteStream()
    {
        var noteStreamID = Guid.NewGuid();
        // Hidden events are stored per tenant and note stream.
        await fixture.Clients.GetRequiredService<IHiddenEventCommands>().Save(new HiddenEvent { TenantCode = _tenant, NoteStreamID = noteStreamID, EventID = Guid.NewGuid(), EventName = "NoteAdded" });

        Assert.Equal("NoteAdded", Assert.Single(await fixture.Clients.GetRequiredService<IHiddenEventQueries>().GetHiddenEvents(_tenant, noteStreamID)).EventName);
        // An unknown stream ID returns an empty list instead of failing.
        Assert.Empty(await fixture.Clients.GetRequiredService<IHiddenEventQueries>().GetHiddenEvents(_tenant, Guid.NewGuid()));
    }

    [Fact]
    public async Task SendDailySummaryEmailsAnswersTheCountThatThePublisherHolds()
    {
        // Two tickets, each with an assignee who has an email address, give one subscriber each.
        await Create(Contact("Alex Morgan", "alex@mail.example"));
        await Create(Contact("Taylor Reed", "taylor@mail.example"));

        // The endpoint is posted with a plain HttpClient and no body, and the reply text states
        // how many emails were sent.
        var response = await fixture.Clients.GetRequiredService<HttpClient>().PostAsync($"{ComponentServices.TicketingAPIURL}NotificationCommands/{_tenant}/SendDailySummaryEmails", null);

        Assert.Equal("2 daily summary emails sent.", await response.Content.ReadAsStringAsync());
        // The cast throws unless the service registered LoggingSagaPublisher as its saga publisher
        // factory. Its SentEmails are filtered to this tenant because other tests share the
        // server.
        var publisher = (LoggingSagaPublisher)fixture.Service.Services.GetRequiredService<IServiceBusPublisherFactory<Saga>>();
        // One email goes to each subscriber address. The addresses are sorted because the send
        // order is not asserted.
        Assert.Equal(["alex@mail.example", "taylor@mail.example"], publisher.SentEmails.Where(x => x.TenantCode == _tenant).Select(x => x.EmailParametersSource.ToAddress).Order());
    }

    [Fact]
    public async Task ACommandForATicketNeverCreatedFailsAndAnEmptyTenantIsRefused()
    {
        // Completing a ticket that was never created comes back as a 500 status, and the response
        // body carries the handler's message.
        var error = await Assert.ThrowsAsync<GeneralServiceException>(() => _commands.SendCompleteTicketCommand(_tenant, new CompleteTicket { AggregateID = Guid.NewGuid() }));
        Assert.Equal(HttpStatusCode.InternalServerError, error.StatusCode);
        Assert.Contains("You must use CreateTicket command first", error.ResponseBody);

        // An empty tenant code makes the client throw ArgumentException.
        await Assert.ThrowsAsync<ArgumentException>(() => _tickets.GetActive(""));
    }
}
