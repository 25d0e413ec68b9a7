/*
 * Builds one HTML summary email per distinct subscriber address for a tenant and hands each one to
 * the messaging layer as a saga instead of sending it directly. SendDailySummaryEmails loads every
 * subscriber/ticket summary row for the tenant and groups the rows by email address. It renders
 * each subscriber's tickets into a styled HTML table and puts that table, with the subscriber's
 * name, into the merge fields of a document template. Each saga is enqueued through a publisher
 * from the injected factory, and the returned count covers successful enqueues only, not delivered
 * mail. HtmlEncode is the shared helper that escapes cell text before it goes into the table
 * markup.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Communication.Contracts.Parts;
using TELTATRO.Messaging.Core.ServiceBus;
using TELTATRO.Messaging.Core.ServiceBus.Configuration;
using TELTATRO.Messaging.Core.Workflow.Parameters;
using TELTATRO.Messaging.Core.Workflow;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Ticketing.Core.Configuration;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;
using static TELTATRO.Messaging.Core.Workflow.BuilderExtensions.CommunicationServiceTasks;
using Humanizer;
using DocumentBuilder.Contracts;

namespace Ticketing.Core.ApplicationServices
{
    public class DailySummaryEmailSender
    {
        /// <summary>
        /// Template identifier passed to the document builder; the merge fields built below are the
        /// values supplied for it.
        /// </summary>
        private const string TemplateFriendlyID = "TaskingDailySummary";

        private readonly IServiceBusPublisherFactory<Saga> _sagaPublisherFactory;
        private readonly INotificationSubscriberTicketSummaryQueries _notificationSubscriberTicketSummaryQueries;
        private readonly IOptions<TicketingServiceConfiguration> _ticketingServiceConfigurationOptions;
        private readonly IErrorLogger _errorLogger;

        public DailySummaryEmailSender(
            IServiceBusPublisherFactory<Saga> sagaPublisherFactory,
            INotificationSubscriberTicketSummaryQueries notificationSubscriberTicketSummaryQueries,
            IOptions<TicketingServiceConfiguration> ticketingServiceConfigurationOptions,
            IErrorLogger errorLogger)
        {
            _sagaPublisherFactory = sagaPublisherFactory;
            _notificationSubscriberTicketSummaryQueries = notificationSubscriberTicketSummaryQueries;
            _ticketingServiceConfigurationOptions = ticketingServiceConfigurationOptions;
            _errorLogger = errorLogger;
        }


        /// <summary>
        /// Returns how many sagas were enqueued successfully for tenantCode. A null query result
        /// returns 0 at once, and an empty result also gives 0 because the loop has nothing to do.
        /// No exception handling is done here, so a throwing query or publisher reaches the caller
        /// and the remaining subscribers are not processed.
        /// </summary>
        public async Task<int> SendDailySummaryEmails(string tenantCode)
        {
            var numEmailsSent = 0;
            var configuration = _ticketingServiceConfigurationOptions.Value;

            var subscriberTickets = await _notificationSubscriberTicketSummaryQueries.GetAll(tenantCode);
            if (subscriberTickets == null)
            {
                // The warning is written only when DebugMode is on, so in normal runs a null
                // result returns 0 silently.
                if (configuration.DebugMode)
                    _errorLogger.AddWarningToErrorLog($"{nameof(SendDailySummaryEmails)}: No records found for query '{nameof(INotificationSubscriberTicketSummaryQueries)}.{nameof(INotificationSubscriberTicketSummaryQueries.GetAll)}({tenantCode})'", LogMetaData.Create(tenantCode));
                return 0;
            }

            // Distinct uses ordinary case-sensitive string equality, so addresses that differ only
            // in letter case count as different subscribers and each gets its own email.
            var subscriberEmails = subscriberTickets.Select(x => x.SubscriberEmailAddress).Distinct();
            foreach (var subscriberEmail in subscriberEmails)
            {
                // Rows with a null, empty or whitespace address are skipped and are not counted.
                if (string.IsNullOrWhiteSpace(subscriberEmail)) continue;

                // Lazy query that re-runs over the full list each time it is enumerated (the sort
                // and both FirstOrDefault calls); it always yields at least one row because
                // subscriberEmail came from the same list.
                var ticketsForSubscriber = subscriberTickets.Where(x => x.SubscriberEmailAddress == subscriberEmail);
                var sb = new System.Text.StringBuilder();

                sb.Append("<table style='table-layout: fixed; border-collapse: collapse;'>");

                sb.Append("<tr>");
                sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Date</th>");
                sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Ticket ID</th>");
                sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Status</th>");
                sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Priority</th>");
                sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Title</th>");
                sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Category</th>");
                sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Record</th>");
                sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Assigned To</th>");
                sb.Append( "</tr>");

                var i = 0;
                // Sorted ascending by priority value, then oldest creation date first; for
                // example, a priority 1 ticket created today comes before a priority 3 ticket
                // created last week, and two priority 2 tickets appear oldest first.
                foreach (var ticketSummary in ticketsForSubscriber.OrderBy(x => x.TicketPriority).ThenBy(x => x.DateCreated))
                {
                    // Zebra striping: rows 0, 2 and 4 have no background, and rows 1, 3 and 5 are
                    // light gray.
                    var trStyle = (i % 2 == 0) ? "" : "background-color:#D9D9D9";

                    sb.Append($"<tr style='{trStyle}' class='b3db-tr'>");
                    // The "d" format is the short date pattern of the current culture, so the
                    // printed date depends on the culture of the running thread.
                    sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{ticketSummary.DateCreated.ToString("d")}</td>");
                    // Text cells pass through HtmlEncode so that characters such as < and & in
                    // ticket data are shown as text and not read as markup.
                    sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{HtmlEncode(ticketSummary.TicketFriendlyID)}</td>");
                    sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{HtmlEncode(ticketSummary.TicketStatus.Titleize())}</td>");
                    sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{ticketSummary.TicketPriority.ToString().Titleize()}</td>");
                    sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{HtmlEncode(ticketSummary.Title)}</td>");
                    sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{HtmlEncode(ticketSummary.Category)}</td>");
                    sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{HtmlEncode(ticketSummary.RelatedRecordFriendlyID)}</td>");
                    sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{HtmlEncode(ticketSummary.AssignedToPersonFriendlyID)}</td>");
                    sb.Append("</tr>");

                    i++;
                }
                sb.Append("</table>");

                var tableHTMLContent = sb.ToString();

                // The name comes from the first matching row, so if rows for the same address
                // carry different names, only the first one is used.
                var firstName = ticketsForSubscriber.FirstOrDefault().SubscriberFirstName;
                var lastName = ticketsForSubscriber.FirstOrDefault().SubscriberLastName;


                // LastName becomes an empty string when it is null. ToName below joins the raw
                // value, so a null last name gives the first name followed by a single space.
                var mergeFieldValues = new Dictionary<string, object>()
                {
                    { "FirstName", firstName},
                    { "LastName", lastName ?? "" },
                    { "TaskTable", tableHTMLContent }
                };

                // A new Guid gives each email's task its own ID; both Group and TenantCode are set
                // to the tenant code.
                var buildDocumentAndSendEmailTaskParameters = new BuildDocumentAndSendEmailTaskParameters()
                {
                    ID = Guid.NewGuid(),
                    TenantCode = tenantCode,
                    DocumentParametersSource = new()
                    {
                        Group = tenantCode,
                        TemplateFriendlyID = TemplateFriendlyID,
                        MergeFieldValues = mergeFieldValues,
                    },
                    EmailParametersSource = new()
                    {
                        Subject = "",
                        ToAddress = subscriberEmail,
                        ToName = firstName + ' ' + lastName,
                        BCCEmail = "notifications@mail.example"
                    }
                };

                // Each subscriber gets a separate single-task saga named
                // BuildDocumentAndSendEmail, which carries the document and email parameters
                // together.
                var saga = new SagaBuilder()
                    .CreateSaga("BuildDocumentAndSendEmail", buildDocumentAndSendEmailTaskParameters.TenantCode)
                    .AddBuildDocumentAndSendEmailTask(buildDocumentAndSendEmailTaskParameters)
                    .Build();

                // A publisher is created for each subscriber inside the loop. TypeNameHandling.All
                // is the Newtonsoft setting for writing .NET type names into serialized JSON.
                var sagaPublisher = _sagaPublisherFactory.CreateMessagePublisher(KnownService.Tickets);
                var enqueueTaskResponse = await sagaPublisher.EnqueueMessage(saga, TypeNameHandling.All);

                if (enqueueTaskResponse.WasSuccessful)
                    numEmailsSent++;
            }

            return numEmailsSent;
        }

        /// <summary>
        /// Convert.ToString turns null into an empty string, so null cells render empty;
        /// WebUtility.HtmlEncode then escapes the HTML-special characters.
        /// </summary>
        private static string HtmlEncode(object value)
        {
            return System.Net.WebUtility.HtmlEncode(Convert.ToString(value));
        }
    }
}
