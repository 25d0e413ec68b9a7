// Stand-in for the platform's note-stream API (NoteStreamCommands) and short-ID service (ShortIDs), which the
// ticketing module calls but does not hold. It keeps its note streams and issued codes in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;
using PlatformServices;

var app = WebApplication.CreateBuilder(args).Build();
var noteStreams = new ConcurrentDictionary<(string, Guid), NoteStream>();
var issuedShortIDs = new ConcurrentDictionary<(string, string), bool>();

app.MapPost("NoteStreamCommands/{tenantCode}/CreateNoteStreamForRecord", async (string tenantCode, HttpRequest request, ILogger<NoteStream> logger) =>
{
    var command = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    var noteStream = new NoteStream((Guid)command["AggregateID"]!, (Guid?)command["RelatedRecordID"], (string?)command["RelatedRecordFriendlyID"], (string?)command["RelatedDataListName"]);
    noteStreams[(tenantCode, noteStream.AggregateID)] = noteStream;
    logger.LogInformation("Note stream {AggregateID} created for tenant {TenantCode}, record {RelatedRecordFriendlyID} of {RelatedDataListName}",
        noteStream.AggregateID, tenantCode, noteStream.RelatedRecordFriendlyID, noteStream.RelatedDataListName);
});

app.MapPost("NoteStreamCommands/{tenantCode}/SaveNote", async (string tenantCode, HttpRequest request, ILogger<NoteStream> logger) =>
{
    var command = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
    var aggregateID = (Guid)command["AggregateID"]!;
    if (!noteStreams.TryGetValue((tenantCode, aggregateID), out var noteStream))
        return Results.NotFound($"No note stream '{aggregateID}' for tenant '{tenantCode}'.");

    lock (noteStream.Notes)
        noteStream.Notes.Add((JObject)command["Note"]!);
    logger.LogInformation("Note saved to stream {AggregateID} of tenant {TenantCode}: {Note}", aggregateID, tenantCode, command["Note"]?["Content"]?.ToString());
    return Results.Ok();
});

app.MapGet("ShortIDs/{tenantCode}/{length:int}/{count:int}", (string tenantCode, int length, int count) =>
{
    const string characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";
    var shortIDs = new List<string>();
    while (shortIDs.Count < count)
    {
        var shortID = RandomNumberGenerator.GetString(characters, length);
        if (issuedShortIDs.TryAdd((tenantCode, shortID), true))
            shortIDs.Add(shortID);
    }
    return shortIDs;
});

app.Run();

namespace PlatformServices
{
    /// <summary>
    /// The notes of one record, kept under the stream's AggregateID.
    /// </summary>
    public record NoteStream(Guid AggregateID, Guid? RelatedRecordID, string? RelatedRecordFriendlyID, string? RelatedDataListName)
    {
        public List<JObject> Notes { get; } = [];
    }
}
