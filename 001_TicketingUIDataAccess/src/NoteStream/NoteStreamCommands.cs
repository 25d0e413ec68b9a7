/*
 * Sends note stream commands over the TicketingClientNoteStream HttpClient: each method checks the
 * tenant code, serializes the command to JSON and POSTs it as UTF-8 application/json to a
 * tenant-scoped path under the configured base address. Only the status code is examined; no
 * response body is read. On a non-success status the response is wrapped in a
 * GeneralServiceException, written to the error log with the tenant code as metadata, then thrown,
 * so callers receive the same exception that was logged.
 */
using System.Text;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using Ticketing.UI.DataAccess.NoteStream.Commands;
using JsonExtensions = TELTATRO.Common.OtherExtensions.JsonExtensions;

namespace Ticketing.UI.DataAccess.NoteStream
{
    public class NoteStreamCommands : INoteStreamCommands
    {
        private readonly HttpClient _httpClient;
        private readonly IErrorLogger _errorLogger;

        public NoteStreamCommands(HttpClient httpClient, IErrorLogger errorLogger)
        {
            _httpClient = httpClient;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// An empty or null tenant code throws before anything is sent; tenant ABC posts to
        /// NoteStreamCommands/ABC/CreateNoteStreamForRecord.
        /// </summary>
        public async Task SendCreateNoteStreamForRecordCommand(string tenantCode, CreateNoteStreamForRecord createNoteStreamForRecord)
        {
            if (String.IsNullOrEmpty(tenantCode))
                throw new ArgumentException("NoteStreamCommands.SendCreateNoteStreamForRecordCommand(): Tenant Code must be something real.");
            
            var jsonCreateNoteStreamForRecord = createNoteStreamForRecord.ToJson();
            var httpResponse = await _httpClient.PostAsync($"NoteStreamCommands/{tenantCode}/CreateNoteStreamForRecord",
                new StringContent(jsonCreateNoteStreamForRecord, Encoding.UTF8, "application/json"));

            if (!httpResponse.IsSuccessStatusCode)
            {
                var gex = new GeneralServiceException(httpResponse,
                    "create a record note stream", "Please check the form and try again.");
                _errorLogger.AddToErrorLog(gex, LogMetaData.Create(tenantCode));

                throw gex;                
            }
        }

        /// <summary>
        /// Same flow as the create command; tenant ABC posts to NoteStreamCommands/ABC/SaveNote.
        /// </summary>
        public async Task SaveNote(string tenantCode, Commands.SaveNote saveNote)
        {
            if (String.IsNullOrEmpty(tenantCode))
                throw new ArgumentException("NoteStreamCommands.SaveNote(): Tenant Code must be something real.");
            
            var jsonSaveNote = saveNote.ToJson();
            var httpResponse = await _httpClient.PostAsync($"NoteStreamCommands/{tenantCode}/SaveNote",
                new StringContent(jsonSaveNote, Encoding.UTF8, "application/json"));

            if (!httpResponse.IsSuccessStatusCode)
            {
                var gex = new GeneralServiceException(httpResponse, "save a note", "Please check the form and try again.");
                _errorLogger.AddToErrorLog(gex, LogMetaData.Create(tenantCode));
                throw gex;
            }
        }
    }
}
