/*
 * Runs the note-stream and short-code service in-process and reaches it through the client
 * registrations a host would add. The clients' HTTP calls are routed to the test server's handler.
 * xUnit creates the fixture once for the test class, shares it across the tests, and disposes it
 * after them, clients before the server. The tests check that short codes have the requested shape
 * and differ between calls, and that a saved note is refused under another tenant.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using PlatformServices;
using TELTATRO.Common.ErrorHandling.Exceptions;
using Ticketing.Tests.Components;
using Ticketing.UI.DataAccess.DataGenerator;
using Ticketing.UI.DataAccess.NoteStream;
using Ticketing.UI.DataAccess.NoteStream.Commands;
using Ticketing.UI.DataAccess.NoteStream.Model;

namespace Ticketing.Tests.Service;

/// <summary>
/// The note-stream and short-ID stand-in in the test, called by the 001 clients.
/// </summary>
public sealed class PlatformServicesFixture : IDisposable
{
    public WebApplicationFactory<NoteStream> Service { get; } = new();

    public ServiceProvider Clients { get; }

    public PlatformServicesFixture()
    {
        var settings = ComponentServices.Settings();
        // Both client base URLs get one shared address. The handler passed next sends every
        // request to the in-process server, whatever host the URL names.
        settings["NoteClientAppConfiguration:NoteStreamAPIURL"] = settings["DataGeneratorClientConfiguration:DataGeneratorAPIURL"] = "http://platform.test/";
        var services = new ServiceCollection();
        ComponentServices.AddHostServices(services, settings, Service.Server.CreateHandler());
        Clients = services.BuildServiceProvider();
    }

    public void Dispose()
    {
        // The client provider is disposed before the server it calls.
        Clients.Dispose();
        Service.Dispose();
    }
}

public class PlatformServicesTests(PlatformServicesFixture fixture) : IClassFixture<PlatformServicesFixture>
{
    /// <summary>
    /// Resolved from the shared client provider each time xUnit creates a class instance.
    /// </summary>
    private readonly INoteStreamCommands _noteStreams = fixture.Clients.GetRequiredService<INoteStreamCommands>();

    [Fact]
    public async Task GetNextShortCodeReturnsANewCodeOfTheAskedLength()
    {
        var shortCodes = fixture.Clients.GetRequiredService<IDataGeneratorQueries>();

        var first = await shortCodes.GetNextShortCode("T1", 5);
        // The code must be exactly five characters, each an uppercase letter or a digit.
        Assert.Matches("^[A-Z0-9]{5}$", first);
        // A second request for the same tenant and length must give a different code.
        Assert.NotEqual(first, await shortCodes.GetNextShortCode("T1", 5));
    }

    /// <summary>
    /// Builds a save-note command for the given stream, with new command and note IDs on each call.
    /// </summary>
    private static SaveNote Note(Guid noteStreamID) => new()
    {
        ID = Guid.NewGuid(), AggregateID = noteStreamID, CreatedBy = "Casey Quinn",
        Note = new Note { ID = Guid.NewGuid(), NoteType = "Assignment Change", Content = "Ticket assigned to Alex Morgan", CreatedBy = "Casey Quinn" }
    };

    [Fact]
    public async Task ANoteIsSavedToACreatedNoteStreamAndRefusedForAnUnknownOne()
    {
        var noteStreamID = Guid.NewGuid();
        await _noteStreams.SendCreateNoteStreamForRecordCommand("T1", new CreateNoteStreamForRecord
            { AggregateID = noteStreamID, TenantCode = "T1", RelatedRecordID = Guid.NewGuid(), RelatedRecordFriendlyID = "ABCDE", RelatedDataListName = "CurrentTicket" });
        await _noteStreams.SaveNote("T1", Note(noteStreamID));

        // Saving to the same stream under another tenant is not found. The client raises this as a
        // GeneralServiceException carrying a 404 status.
        var error = await Assert.ThrowsAsync<GeneralServiceException>(() => _noteStreams.SaveNote("T2", Note(noteStreamID)));
        Assert.Equal(HttpStatusCode.NotFound, error.StatusCode);
    }
}
