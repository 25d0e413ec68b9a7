/*
 * Fetches the hidden events recorded for one note stream from the ticketing read API, following
 * the same GET, read-body, check-status, log-then-throw steps as the current ticket queries.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using Ticketing.Core.Model;
using Newtonsoft.Json;

namespace Ticketing.UI.DataAccess.Queries
{
    public class HiddenEventQueries : IHiddenEventQueries
    {
        private readonly HttpClient _httpClient;
        private readonly IEventLogger _eventLogger;

        public HiddenEventQueries(HttpClient httpClient, IEventLogger eventLogger)
        {
            _httpClient = httpClient;
            _eventLogger = eventLogger;
        }
        /// <summary>
        /// The tenant code is checked before the note stream ID, and Guid.Empty is rejected; tenant
        /// ABC requests HiddenEventQueries/ABC/ followed by the hyphenated GUID.
        /// </summary>
        public async Task<ICollection<HiddenEvent>> GetHiddenEvents(string tenantCode, Guid forNoteStreamID)
        {
            if (String.IsNullOrEmpty(tenantCode))
                throw new ArgumentException("HiddenEventQueries.GetHiddenEvents(): Tenant Code must be something real.");
            
            if (forNoteStreamID == Guid.Empty)
                throw new ArgumentException("HiddenEventQueries.GetHiddenEvents(): NoteStreamID must be something real.");
            
            // The using declaration disposes the response only when the method returns, after the
            // body has been read, logged or parsed.
            using var response = await _httpClient.GetAsync($"HiddenEventQueries/{tenantCode}/{forNoteStreamID}");
            
            var resultRaw = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                var debuggingDictionary = new Dictionary<string, object?>
                {
                    {"requestURL", response.RequestMessage?.RequestUri?.ToString()},
                    {"resultRaw", resultRaw},
                    {"ReasonPhrase", response.ReasonPhrase}
                };                 
                _eventLogger.AddToErrorLog(
                    new SimpleFriendlyException("Error fetching hidden events", "Check the request details", resultRaw, null,
                        debuggingDictionary)
                    , LogMetaData.Create(tenantCode));

                // Unlike GetActive, there is no 200 ms pause between logging and throwing.
                throw new HttpRequestException("Error fetching hidden events. Raw Result: " + resultRaw);
            }

            // No list is substituted here, so an empty or "null" body returns null despite the !.
            var result = JsonConvert.DeserializeObject<List<HiddenEvent>>(resultRaw)!;

            return result;
        }
    }
}
