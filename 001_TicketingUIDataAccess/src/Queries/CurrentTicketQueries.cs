/*
 * Read-side client for current tickets: each method validates its arguments, sends a GET to a
 * tenant-scoped path under the ticketing base address, reads the whole body as a string and
 * deserializes it with Newtonsoft.Json. The body is read before the status check so that, on
 * failure, the raw text reaches both the error log entry and the HttpRequestException message.
 * Each failure is logged through IEventLogger as a SimpleFriendlyException carrying the request
 * URL, raw body and reason phrase, tagged with the tenant code, and only then thrown.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;
using Newtonsoft.Json;

namespace Ticketing.UI.DataAccess.Queries
{
    /// <summary>
    /// Registered through AddTicketingHttpClient, so its HttpClient comes with the ticketing base
    /// address and timeout already set.
    /// </summary>
    public class CurrentTicketQueries : ICurrentTicketQueries
    {
        private readonly HttpClient _httpClient;
        private readonly IEventLogger _eventLogger;

        public CurrentTicketQueries(HttpClient httpClient, IEventLogger eventLogger)
        {
            _httpClient = httpClient;
            _eventLogger = eventLogger;
        }

        /// <summary>
        /// A null or empty tenant code throws before any request; tenant ABC requests
        /// CurrentTicketQueries/ABC/Active relative to the base address.
        /// </summary>
        public async Task<ICollection<CurrentTicket>> GetActive(string tenantCode)
        {
            if (String.IsNullOrEmpty(tenantCode))
                throw new ArgumentException("CurrentTicketQueries.GetActive(): Tenant Code must be something real.");

            var response = await _httpClient.GetAsync($"CurrentTicketQueries/{tenantCode}/Active");

            // Read regardless of status so the failure branch can log and quote it; a successful
            // body is parsed only after the check.
            var resultRaw = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
            {
                // An empty or whitespace body is replaced by the reason phrase, so the log entry
                // and the exception text carry something readable.
                if (String.IsNullOrWhiteSpace(resultRaw))
                    resultRaw = response.ReasonPhrase;

                // The null-conditional chain lets logging proceed even when the response carries
                // no request message or URI.
                var debuggingDictionary = new Dictionary<string, object?>
                {
                    {"requestURL", response.RequestMessage?.RequestUri?.ToString()},
                    {"resultRaw", resultRaw},
                    {"ReasonPhrase", response.ReasonPhrase}
                };
                _eventLogger.AddToErrorLog(
                    new SimpleFriendlyException("Error fetching active tickets", "Check the request details", resultRaw, null,
                        debuggingDictionary)
                    , LogMetaData.Create(tenantCode));
                // Only GetActive and GetClosed wait 200 ms between logging and throwing; the
                // single-record and related-record queries throw at once.
                await Task.Delay(200);

                // The message carries the raw body, or the reason phrase when the body was blank.
                throw new HttpRequestException("CurrentTicketQueries.GetActive(): Error fetching active tickets.  Raw Result: " + resultRaw);
            }

            // An empty body or a body of "null" gives an empty list.
            var result = JsonConvert.DeserializeObject<List<CurrentTicket>>(resultRaw) ?? new List<CurrentTicket>();
            return result;
        }

        /// <summary>
        /// Same flow as GetActive but without the reason-phrase substitution, so a blank error body
        /// leaves both the log entry and the message with an empty raw result.
        /// </summary>
        public async Task<ICollection<CurrentTicket>> GetClosed(string tenantCode)
        {
            if (String.IsNullOrEmpty(tenantCode))
                throw new ArgumentException("CurrentTicketQueries.GetClosed(): Tenant Code must be something real.");

            var response = await _httpClient.GetAsync($"CurrentTicketQueries/{tenantCode}/Closed");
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
                    new SimpleFriendlyException("CurrentTicketQueries.GetClosed(): Error fetching closed tickets", "Check the request details", resultRaw, null,
                        debuggingDictionary)
                    , LogMetaData.Create(tenantCode));
                
                await Task.Delay(200);                

                throw new HttpRequestException("Error fetching closed tickets.  Raw Result: " + resultRaw);
            }
            // No empty-list fallback here; the ! only silences the nullable warning, so an empty
            // or "null" body reaches the caller as null.
            var result = JsonConvert.DeserializeObject<List<CurrentTicket>>(resultRaw)!;
            return result;
        }

        /// <summary>
        /// The ID is checked before the tenant code, so when both are invalid the ID error is the
        /// one thrown; Guid.Empty counts as invalid. The GUID enters the path in its hyphenated
        /// 36-character form.
        /// </summary>
        public async Task<CurrentTicket?> GetByID(string tenantCode, Guid id)
        {
            if (id == default)
                throw new ArgumentException("Ticket ID must be something real.");
            
            if (String.IsNullOrEmpty(tenantCode))
                throw new ArgumentException("CurrentTicketQueries.GetByID(): Tenant Code must be something real.");

            var response = await _httpClient.GetAsync($"CurrentTicketQueries/{tenantCode}/{id}");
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
                    new SimpleFriendlyException("Error fetching ticket by ID", "Check the request details", resultRaw, null,
                        debuggingDictionary)
                    , LogMetaData.Create(tenantCode));

                throw new HttpRequestException("Error fetching ticket by ID. Raw Result: " + resultRaw);
            }

            // An empty or "null" body deserializes to null, which is returned as is through the
            // nullable result type.
            var result = JsonConvert.DeserializeObject<CurrentTicket>(resultRaw);

            return result;
        }

        /// <summary>
        /// The friendly ID is checked first, then the tenant code; the ID follows a GetByFriendlyID
        /// segment, e.g. CurrentTicketQueries/ABC/GetByFriendlyID/T-100.
        /// </summary>
        public async Task<CurrentTicket?> GetByFriendlyID(string tenantCode, string ticketFriendlyID)
        {
            if (string.IsNullOrEmpty(ticketFriendlyID))
                throw new ArgumentException("Ticket Friendly ID must be something real.");
            
            if (String.IsNullOrEmpty(tenantCode))
                throw new ArgumentException("CurrentTicketQueries.GetByFriendlyID(): Tenant Code must be something real.");

            var response = await _httpClient.GetAsync($"CurrentTicketQueries/{tenantCode}/GetByFriendlyID/{ticketFriendlyID}");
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
                    new SimpleFriendlyException("Error fetching ticket by Friendly ID", "Check the request details", resultRaw, null,
                        debuggingDictionary)
                    , LogMetaData.Create(tenantCode));

                throw new HttpRequestException("Error fetching ticket by Friendly ID: " + resultRaw);
            }

            // As in GetByID, an empty or "null" body yields a null ticket.
            var result = JsonConvert.DeserializeObject<CurrentTicket>(resultRaw);

            return result;
        }

        /// <summary>
        /// Fetches the tickets linked to a record through the GetByRelatedRecord path segment,
        /// validating the related record ID before the tenant code.
        /// </summary>
        public async Task<ICollection<CurrentTicket>> GetForRelatedRecordFriendlyID(string tenantCode, string relatedRecordFriendlyID)
        {
            if (String.IsNullOrEmpty(relatedRecordFriendlyID))
                throw new ArgumentException("Related Record ID must be something real.");
            
            if (String.IsNullOrEmpty(tenantCode))
                throw new ArgumentException("CurrentTicketQueries.GetForRelatedRecordFriendlyID(): Tenant Code must be something real.");

            var response = await _httpClient.GetAsync($"CurrentTicketQueries/{tenantCode}/GetByRelatedRecord/{relatedRecordFriendlyID}");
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
                    new SimpleFriendlyException("Error fetching tickets by related record ID", "Check the request details", resultRaw, null,
                        debuggingDictionary)
                    , LogMetaData.Create(tenantCode));

                throw new HttpRequestException("Error fetching tickets by related record ID: " + resultRaw);
            }

            // As in GetClosed, an empty or "null" body comes back as null rather than an empty
            // list.
            var result = JsonConvert.DeserializeObject<List<CurrentTicket>>(resultRaw)!;

            return result;
        }        
    }
}
