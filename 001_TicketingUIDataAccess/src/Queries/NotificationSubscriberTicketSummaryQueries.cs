/*
 * Fetches notification subscriber summaries for a set of tickets by posting their IDs as JSON to a
 * tenant-scoped HTTP endpoint and deserializing the JSON array it returns. The relative path
 * resolves against the injected HttpClient's base address, and failed responses are logged before
 * an exception is raised.
 */
using TELTATRO.CQRS.Core;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using Newtonsoft.Json;
using Ticketing.Core.Domain.ReadModel;


namespace Ticketing.UI.DataAccess.Queries {
    public interface INotificationSubscriberTicketSummaryAPIQueries {
		Task<NotificationSubscriberTicketSummary[]> GetByTicketIDs(string tenantCode, Guid[] ticketAggregateIDs);
	}

	internal class NotificationSubscriberTicketSummaryQueries : INotificationSubscriberTicketSummaryAPIQueries {
		private readonly HttpClient _httpClient;
		private readonly IEventLogger _eventLogger;

		public NotificationSubscriberTicketSummaryQueries(HttpClient httpClient, IEventLogger eventLogger) {
			_httpClient = httpClient;
			_eventLogger = eventLogger;
		}

		public async Task<NotificationSubscriberTicketSummary[]> GetByTicketIDs(string tenantCode, Guid[] ticketIDs) {
			// An empty ID list returns an empty array without sending any request.
			if (ticketIDs.Length == 0)
				return Array.Empty<NotificationSubscriberTicketSummary>();

			using StringContent requestContent = new(new { ticketIDs }.ToJson(), System.Text.Encoding.UTF8, "application/json");
			// The tenant code forms a path segment, and the body wraps the IDs in a single
			// ticketIDs property.
			using var response = await _httpClient.PostAsync($"NotificationSubscriberTicketSummaryQueries/{tenantCode}/byTicketIDs", requestContent);

			if (!response.IsSuccessStatusCode) {
				var debuggingDictionary = new Dictionary<string, object?> {
					["requestURL"] = response.RequestMessage?.RequestUri?.ToString(),
					["ReasonPhrase"] = response.ReasonPhrase
				};
				// Logging before the throw keeps the request URL and reason phrase, since the
				// thrown exception carries only a fixed message.
				_eventLogger.AddToErrorLog(
					new SimpleFriendlyException("Error fetching ticket notification subscribers", "Check the request details", "", null, debuggingDictionary),
					LogMetaData.Create(tenantCode)
				);

				throw new HttpRequestException("NotificationSubscriberTicketSummaryQueries.GetByTicketIDs: Error fetching ticket notification subscribers.");
			}
			var resultRaw = await response.Content.ReadAsStringAsync();
			var result = JsonConvert.DeserializeObject<NotificationSubscriberTicketSummary[]>(resultRaw);
			return result;
		}
	}
}
