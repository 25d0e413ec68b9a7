/*
 * Renders the ticketing UI components with bUnit against recorded HTTP responses and checks both
 * their markup and the requests they send. Each test builds a RecordingHttpHandler whose callback
 * answers by URL, opens a context with NewContext, renders a component with its parameters and
 * drives it through DOM events. It then uses WaitForAssertion, because loading and saving finish
 * asynchronously after the event returns. Request bodies are deserialized back into command types
 * to check their fields. Tenant "T1" and the user "Casey Quinn" come from ComponentServices'
 * settings.
 */
using System.Net;
using Bunit;
using Microsoft.AspNetCore.Components;
using Newtonsoft.Json.Linq;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Model;
using Ticketing.Core.Domain.Model.TicketParts;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Model;
using Ticketing.UI.Components;
using Ticketing.UI.Components.CommandButtons;
using Ticketing.UI.DataAccess.NoteStream.Commands;
using static Ticketing.Tests.Components.ComponentServices;

namespace Ticketing.Tests.Components;

public class ComponentTests
{
    /// <summary>
    /// Gives a 200 response with the given body, which is empty by default.
    /// </summary>
    private static (HttpStatusCode, string) Ok(string body = "") => (HttpStatusCode.OK, body);

    [Fact]
    public async Task NewTicketDialogNeedsTitleAndCategoryThenCreatesTheTicketItsNoteStreamAndAssignmentNote()
    {
        // The ID route returns one id, "ABCDE". The CreateTicket route echoes a Ticket built from
        // the request's TicketIdentifier and TicketNoteStreamID, so the saved ticket's FriendlyID
        // is the id the dialog fetched. Any other URL gets an empty 200.
        var http = new RecordingHttpHandler((url, body) => url switch
        {
            _ when url.EndsWith("ids/ShortIDs/T1/5/1") => Ok("[\"ABCDE\"]"),
            _ when url.EndsWith("TicketCommands/T1/CreateTicket") => Ok(Newtonsoft.Json.JsonConvert.SerializeObject(new Ticket
                { FriendlyID = JObject.Parse(body)["TicketIdentifier"]!.ToString(), TicketNoteStreamID = (Guid)JObject.Parse(body)["TicketNoteStreamID"]! })),
            _ => Ok()
        });
        using var context = NewContext(http);
        Ticket? saved = null;
        var cut = context.Render<AddNewTicketDialog>(p => p
            .Add(x => x.TenantCode, Tenant)
            .Add(x => x.TicketSaved, EventCallback.Factory.Create<Ticket>(this, t => saved = t)));
        // Called through InvokeAsync so that it runs on the renderer's dispatcher. "R9" is the
        // related record that the create command is expected to carry.
        await cut.InvokeAsync(() => cut.Instance.OpenDialogAsync("R9"));

        // Saving an empty form must show both validation messages and send no request at all, not
        // even the ID fetch.
        cut.Find("button.btn-primary").Click();
        Assert.Contains("Ticket Category is required.  Title is required.", cut.Markup);
        Assert.Empty(http.Requests);

        cut.Find("#Title").Change("Leaking tap");
        cut.Find("#TicketCategoryDropDown").Change("Maintenance");
        // The assignee list is built from ContactList, which drops the inactive Dana Morgan; the
        // next line checks that she is absent.
        cut.Find("select.e-dropdownlist").Change("Alex Morgan");
        Assert.DoesNotContain("Dana Morgan", cut.Markup);
        cut.Find("button.btn-primary").Click();

        // The save chains several awaited requests, so the test waits until the TicketSaved
        // callback has fired.
        cut.WaitForAssertion(() => Assert.NotNull(saved));
        var requests = http.Requests.ToArray();
        // Compares the part of each URL after ".test/" (IndexOf plus its six characters). This
        // fixes the order: ID fetch, ticket creation, note stream creation, then the assignment
        // note.
        Assert.Equal(["ids/ShortIDs/T1/5/1", "TicketCommands/T1/CreateTicket", "notes/NoteStreamCommands/T1/CreateNoteStreamForRecord", "notes/NoteStreamCommands/T1/SaveNote"],
            requests.Select(x => x.Url.Substring(x.Url.IndexOf(".test/") + 6)));
        var create = Newtonsoft.Json.JsonConvert.DeserializeObject<CreateTicket>(requests[1].Body)!;
        // Priority stays Normal when none is picked, and CreatedBy is the display name from
        // Platform:CurrentUserDisplayName.
        Assert.Equal(("ABCDE", "Leaking tap", "Maintenance", TicketPriority.Normal, "R9", "Alex Morgan", "Casey Quinn"),
            (create.TicketIdentifier, create.Title, create.Category, create.TicketPriority, create.RelatedRecordFriendlyID, create.AssignedToTicketingContact?.FriendlyID, create.CreatedBy));
        var noteStream = Newtonsoft.Json.JsonConvert.DeserializeObject<CreateNoteStreamForRecord>(requests[2].Body)!;
        // The note stream takes the id the create command carried, and links back to the ticket's
        // aggregate id and friendly id.
        Assert.Equal((create.TicketNoteStreamID, create.AggregateID, "ABCDE"), (noteStream.AggregateID, noteStream.RelatedRecordID, noteStream.RelatedRecordFriendlyID));
        var note = Newtonsoft.Json.JsonConvert.DeserializeObject<SaveNote>(requests[3].Body)!;
        // The assignment note goes into that same stream and names the chosen contact.
        Assert.Equal((create.TicketNoteStreamID, "Ticket assigned to Alex Morgan"), (note.AggregateID, note.Note.Content));
        Assert.Equal("ABCDE", saved!.FriendlyID);
        // A successful save closes the dialog, leaving no .e-dialog element.
        Assert.Empty(cut.FindAll(".e-dialog"));
    }

    [Fact]
    public async Task NewTicketDialogShowsAFailedSaveAndLetsItBeTriedAgain()
    {
        // Every request fails with status 500 and the body "store is down".
        using var context = NewContext(new RecordingHttpHandler((_, _) => (HttpStatusCode.InternalServerError, "store is down")));
        var cut = context.Render<AddNewTicketDialog>(p => p.Add(x => x.TenantCode, Tenant));
        await cut.InvokeAsync(() => cut.Instance.OpenDialogAsync("R9"));
        cut.Find("#Title").Change("Leaking tap");
        cut.Find("#TicketCategoryDropDown").Change("Maintenance");
        cut.Find("button.btn-primary").Click();

        // The failure body is shown in the warning alert, and the save button is left enabled so
        // the save can be tried again.
        cut.WaitForAssertion(() => Assert.Contains("store is down", cut.Find(".alert-warning").TextContent));
        Assert.False(cut.Find("button.btn-primary").HasAttribute("disabled"));
    }

    [Fact]
    public void AllTicketsCountsActiveAndClosedTicketsInTheTabHeaders()
    {
        // The active query gets two tickets and every other URL, including the closed query, gets
        // one. This gives tab counts of 2 and 1.
        var http = new RecordingHttpHandler((url, _) => url switch
        {
            _ when url.EndsWith("/Active") => Ok($"[{TicketJson("A1", 0)},{TicketJson("A2", 3)}]"),
            _ => Ok($"[{TicketJson("C1", 11)}]")
        });
        using var context = NewContext(http);
        var cut = context.Render<AllTickets>(p => p.Add(x => x.TenantCode, Tenant)
            .Add(x => x.TicketRelatedRecordIdentifiers, [new TicketRelatedRecordIdentifier("Unit", "R9")]));

        cut.WaitForAssertion(() => Assert.Equal(["2 Active", "1 Closed"], cut.FindAll(".e-tab-header").Select(x => x.TextContent)));
        // Only the active tab's two rows are rendered at first.
        Assert.Equal(2, cut.FindAll("tr.e-row").Count);
        Assert.Contains("New Ticket", cut.Markup);

        // A second context answers every request with 204 and an empty body. The test waits until
        // the closed query has been sent, then checks that the empty answers raised no error
        // alert.
        var noContent = new RecordingHttpHandler((_, _) => (HttpStatusCode.NoContent, ""));
        using var emptyContext = NewContext(noContent);
        var empty = emptyContext.Render<AllTickets>(p => p.Add(x => x.TenantCode, Tenant));
        empty.WaitForAssertion(() => Assert.Contains(noContent.Requests, x => x.Url.EndsWith("/Closed")));
        Assert.Empty(empty.FindAll(".alert-danger"));
    }

    [Fact]
    public void AllTicketsShowsAFailingQuerysMessage()
    {
        var http = new RecordingHttpHandler((_, _) => (HttpStatusCode.InternalServerError, "store is down"));
        using var context = NewContext(http);
        var cut = context.Render<AllTickets>(p => p.Add(x => x.TenantCode, Tenant));

        cut.WaitForAssertion(() => Assert.Contains("Error fetching active tickets.  Raw Result: store is down", cut.Find(".alert-danger").TextContent));
        // After a failed query the tab headers show their "No ... Tickets" text instead of a
        // count.
        Assert.Equal(["No Active Tickets", "No Closed Tickets"], cut.FindAll(".e-tab-header").Select(x => x.TextContent));
    }

    [Fact]
    public void TicketsForRelatedRecordShowsAFailingQuerysMessage()
    {
        var http = new RecordingHttpHandler((_, _) => (HttpStatusCode.InternalServerError, "store is down"));
        using var context = NewContext(http);
        var cut = context.Render<TicketsForRelatedRecord>(p => p.Add(x => x.TenantCode, Tenant).Add(x => x.RelatedRecordFriendlyID, "R9"));

        cut.WaitForAssertion(() => Assert.Contains("Error fetching tickets by related record ID: store is down", cut.Find(".alert-danger").TextContent));
    }

    [Fact]
    public void TicketsForRelatedRecordSplitsItsTicketsBetweenTheTabsByStatus()
    {
        // Only the related-record query gets data; any other URL gets 404. The test expects
        // statuses 0 and 8 to count as active and 10 as closed.
        var http = new RecordingHttpHandler((url, _) => url.EndsWith("CurrentTicketQueries/T1/GetByRelatedRecord/R9")
            ? Ok($"[{TicketJson("A1", 0)},{TicketJson("C1", 10)},{TicketJson("A2", 8)}]")
            : (HttpStatusCode.NotFound, ""));
        using var context = NewContext(http);
        var cut = context.Render<TicketsForRelatedRecord>(p => p.Add(x => x.TenantCode, Tenant).Add(x => x.RelatedRecordFriendlyID, "R9"));

        cut.WaitForAssertion(() => Assert.Equal(["2 Active", "1 Closed"], cut.FindAll(".e-tab-header").Select(x => x.TextContent)));
        // Each row's summary reads "#FriendlyID | RelatedRecord |", here with the "R9" default of
        // TicketJson.
        Assert.Equal(["#A1 | R9 |", "#A2 | R9 |"], cut.FindAll("tr.e-row small").Select(x => x.TextContent));

        // Clicking the second header switches to the closed tab. Its rows are expected to offer no
        // command buttons.
        cut.FindAll(".e-tab-header")[1].Click();
        cut.WaitForAssertion(() => Assert.Equal(["#C1 | R9 |"], cut.FindAll("tr.e-row small").Select(x => x.TextContent)));
        Assert.Empty(cut.FindAll("tr.e-row button"));
    }

    [Fact]
    public void TicketsGridRowCommandSendsItsCommandAsTheCurrentUserAndReloads()
    {
        var http = new RecordingHttpHandler((_, _) => Ok());
        using var context = NewContext(http);
        // Priority "Urgent" is expected to give the badge the colour #ff4d4d.
        var ticket = new CurrentTicket { _id = Guid.NewGuid(), FriendlyID = "A1", Title = "Leaking tap", TicketPriority = "Urgent" };
        var loads = 0;
        // TicketsQuery counts its calls: 1 after the first render and 2 once the command has made
        // the grid reload.
        var cut = context.Render<TicketsGrid>(p => p.Add(x => x.TenantCode, Tenant).Add(x => x.IsReadOnly, false)
            .Add(x => x.TicketsQuery, () => { loads++; return Task.FromResult<ICollection<CurrentTicket>>([ticket]); }));

        Assert.Contains("background-color:#ff4d4d", cut.Find("span.badge").GetAttribute("style"));
        cut.FindAll("tr.e-row button").Single(x => x.TextContent == "Complete").Click();

        cut.WaitForAssertion(() => Assert.Equal(2, loads));
        // The Complete button must cause exactly one request, to the CompleteTicket command.
        var (url, body) = Assert.Single(http.Requests);
        Assert.Equal(TicketingAPIURL + "TicketCommands/T1/CompleteTicket", url);
        // The command carries the ticket's _id as AggregateID and the current user's display name
        // as CreatedBy.
        Assert.Equal((ticket._id, "Casey Quinn"), ((Guid)JObject.Parse(body)["AggregateID"]!, JObject.Parse(body)["CreatedBy"]!.ToString()));
    }

    [Fact]
    public void SendDailySummaryEmailsButtonShowsAMissingTenantAndTheStatusOfAFailureWithNoBody()
    {
        var http = new RecordingHttpHandler((_, _) => (HttpStatusCode.InternalServerError, ""));
        using var context = NewContext(http);

        // With an empty tenant code the button reports a configuration error without sending any
        // request.
        var cut = context.Render<SendDailySummaryEmailsButton>(p => p.Add(x => x.TenantCode, ""));
        cut.Find("button").Click();
        cut.WaitForAssertion(() => Assert.Equal("ERROR: App Configuration Error: No TenantCode found", cut.Find(".alert-danger").TextContent), TimeSpan.FromSeconds(5));
        Assert.Empty(http.Requests);

        cut = context.Render<SendDailySummaryEmailsButton>(p => p.Add(x => x.TenantCode, Tenant));
        cut.Find("button").Click();
        // With a 500 and an empty body, the message falls back to the status code, the reason
        // phrase and the request URL. The URL comes from the RequestMessage set by
        // RecordingHttpHandler.
        cut.WaitForAssertion(() => Assert.Equal($"ERROR: 500 'Internal server error' failure for request '{TicketingAPIURL}NotificationCommands/T1/SendDailySummaryEmails'",
            cut.Find(".alert-danger").TextContent), TimeSpan.FromSeconds(5));
    }
}
