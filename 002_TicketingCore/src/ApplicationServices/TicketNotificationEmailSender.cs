/*
 * Drains the per-ticket notification queue for a tenant. Each queued record collects ticket
 * events, and every subscriber of that ticket is emailed an HTML table of those events through an
 * enqueued saga. ProcessNotifications reads queued records whose DateUpdated falls between seven
 * days and twenty seconds ago. For each record it finds subscriber rows by the ticket's aggregate
 * ID, calls SendSingleEmail once per subscriber, then deletes the record. SendSingleEmail renders
 * the event table, gathers ticket details as merge fields for a document template and enqueues a
 * single-task saga, reporting whether the enqueue succeeded. TicketNotificationServiceQueue writes
 * these records and this class consumes them, so the two share the queued notification store.
 */
using TELTATRO.Common.Logging;
using TELTATRO.Communication.Contracts.Parts;
using TELTATRO.CQRS.Core.Base;
using TELTATRO.CQRS.Core.EnrichedEvents;
using TELTATRO.CQRS.Core.ReadModel;
using TELTATRO.Data.Core.Repositories;
using TELTATRO.Messaging.Core.ServiceBus;
using TELTATRO.Messaging.Core.ServiceBus.Configuration;
using TELTATRO.Messaging.Core.Workflow;
using TELTATRO.Messaging.Core.Workflow.Parameters;
using Humanizer;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Ticketing.Core.Configuration;
using Ticketing.Core.Domain.Events;
using Ticketing.Core.Domain.Events.StatusUpdates;
using Ticketing.Core.Domain.ReadModel;
using Ticketing.Core.Model;
using static TELTATRO.Messaging.Core.Workflow.BuilderExtensions.CommunicationServiceTasks;
using DocumentBuilder.Contracts;

namespace Ticketing.Core.ApplicationServices
{
    public class TicketNotificationEmailSender
    {
        private const string TemplateFriendlyID = "TicketNotification";

        private readonly IServiceBusPublisherFactory<Saga> _sagaPublisherFactory;
        private readonly IEntityRepositoryCache<QueuedTicketNotification, Guid> _queuedTicketNotificationRepositoryCache;
        private readonly IEntityRepositoryCache<NotificationSubscriberTicketSummary, Guid> _notificationSubscriberTicketSummaryRepositoryCache;
        private readonly IErrorLogger _errorLogger;

        public TicketNotificationEmailSender(
            IServiceBusPublisherFactory<Saga> sagaPublisherFactory,
            IEntityRepositoryCache<QueuedTicketNotification, Guid> queuedTicketNotificationRepositoryCache,
            IEntityRepositoryCache<NotificationSubscriberTicketSummary, Guid> notificationSubscriberTicketSummaryRepositoryCache,
            IErrorLogger errorLogger)
        {
            _sagaPublisherFactory = sagaPublisherFactory;
            _queuedTicketNotificationRepositoryCache = queuedTicketNotificationRepositoryCache;
            _notificationSubscriberTicketSummaryRepositoryCache = notificationSubscriberTicketSummaryRepositoryCache;
            _errorLogger = errorLogger;
        }

        /// <summary>
        /// Returns the number of emails whose saga enqueue succeeded. A null query result returns
        /// 0. Each record is handled in its own try block, so an exception is logged and the loop
        /// moves on to the next record.
        /// </summary>
        public async Task<int> ProcessNotifications(string tenantCode, TicketingRTSConfiguration rtsConfiguration, CancellationToken stoppingToken)
        {
            var repository = _queuedTicketNotificationRepositoryCache.GetRepositoryForTenant(tenantCode, rtsConfiguration.ReadModelDataStoreConfigurationTag);

            // The upper bound of twenty seconds ago works with AddEventToQueue, which stamps
            // DateUpdated with the current time on every new event. A ticket that is still
            // receiving events is skipped until it has been quiet for twenty seconds, so a burst
            // of changes goes out as one email. Records last updated more than seven days ago fall
            // outside the window and are neither picked up nor deleted here.
            var fromDate = DateTime.UtcNow.Subtract(TimeSpan.FromDays(7));
            var toDate = DateTime.UtcNow.Subtract(TimeSpan.FromSeconds(20));

            var queuedTicketNotifications = await repository.GetBy(
                new Tuple<string, object>(nameof(QueuedTicketNotification.TenantCode), tenantCode),
                fromDate,
                toDate,
                nameof(QueuedTicketNotification.DateUpdated));

            if (queuedTicketNotifications is null)
                return 0;

            var numEmailsSent = 0;
            foreach (var queuedTicketNotification in queuedTicketNotifications)
            {
                try
                {
                    // The subscriber repository is resolved for each record, using the same tenant
                    // and data store tag as the queue repository.
                    var notificationSubscriberTicketSummaryRepository = _notificationSubscriberTicketSummaryRepositoryCache.GetRepositoryForTenant(tenantCode, rtsConfiguration.ReadModelDataStoreConfigurationTag);

                    // Subscriber rows are matched by ticket aggregate ID, which is also the queued
                    // record's key. A ticket with no subscribers sends nothing, but its record is
                    // still deleted.
                    var notificationSubscriberTicketSummaries = await notificationSubscriberTicketSummaryRepository.GetBy(nameof(NotificationSubscriberTicketSummary.TicketAggregateID), queuedTicketNotification.AggregateID);

                    if (notificationSubscriberTicketSummaries is not null)
                    {
                        foreach (var notificationSubscriberTicketSummary in notificationSubscriberTicketSummaries)
                        {
                            // The record's own TenantCode is passed; it equals tenantCode because
                            // the query filtered on it. A false result only leaves the count lower
                            // and does not prevent the delete.
                            var success = await SendSingleEmail(queuedTicketNotification.TenantCode, notificationSubscriberTicketSummary, queuedTicketNotification.Events);
                            if (success)
                                numEmailsSent++;
                        }
                    }

                    //clean up all notifications for ticket queued - they have been sent (or attempted to be sent) 
                    await repository.Delete(queuedTicketNotification._id);
                }
                catch (Exception ex)
                {
                    // An exception before the delete leaves the record queued, so it is picked up
                    // again on a later run while it stays inside the seven-day window, and every
                    // subscriber of that record is then processed again.
                    _errorLogger.AddToErrorLog(ex, LogMetaData.Create(tenantCode));
                }
            }

            return numEmailsSent;
        }

        /// <summary>
        /// Returns false without sending when the subscriber has no usable address. Otherwise it
        /// returns whether the saga was enqueued, not whether the mail was delivered.
        /// </summary>
        private async Task<bool> SendSingleEmail(string tenantCode, NotificationSubscriberTicketSummary notificationSubscriberTicketSummary, ICollection<EventDetailForNotification> eventDetails)
        {
            if (string.IsNullOrWhiteSpace(notificationSubscriberTicketSummary.SubscriberEmailAddress))
                return false;

            var sb = new System.Text.StringBuilder();

            sb.Append("<table style='table-layout: fixed; border-collapse: collapse;'>");

            sb.Append("<tr>");
            sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Date</th>");
            sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Event</th>");
            sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>By</th>");
            sb.Append($"<th style='border: 1px solid gray; text-align: left; padding-left: 5px;'>Note</th>");
            sb.Append("</tr>");

            var i = 0;
            // Events are listed oldest first, and rows alternate between plain and light gray
            // starting with plain at index 0.
            foreach (var domainEvent in eventDetails.OrderBy(x => x.DateCreated))
            {
                var trStyle = (i % 2 == 0) ? "" : "background-color:#D9D9D9";

                sb.Append($"<tr style='{trStyle}'>");
                // The event date is written with no format string, unlike the "d" short date used
                // for the ticket's DateCreated merge field below.
                sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{domainEvent.DateCreated}</td>");
                // EventName holds the event's type name, set by TicketNotificationServiceQueue;
                // Titleize splits it into words, so TicketNoteWasAdded becomes Ticket Note Was
                // Added.
                sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{HtmlEncode(domainEvent.EventName.Titleize())}</td>");
                sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray;'>{HtmlEncode(domainEvent.CreatedBy)}</td>");
                // The note column is fixed at 150 pixels wide inside the fixed-layout table, so
                // long notes wrap instead of widening the column.
                sb.Append($"<td style='padding-left: 5px; padding-right: 5px; border: 1px solid gray; min-width: 150px; width: 150px;'>{HtmlEncode(domainEvent.Note)}</td>");
                sb.Append("</tr>");

                i++;
            }
            sb.Append("</table>");

            var tableHTMLContent = sb.ToString();


            var firstName = notificationSubscriberTicketSummary.SubscriberFirstName;
            var lastName = notificationSubscriberTicketSummary.SubscriberLastName;

            // Ticket details come from the subscriber's summary row, so they show the read model
            // at processing time, not at the time of the reported events. Only the names and the
            // two friendly IDs are null-coalesced; Title, Category and AssignedToPersonFriendlyID
            // pass through unchanged.
            var mergeFieldValues = new Dictionary<string, object>()
            {
                { "FirstName", firstName},
                { "LastName", lastName ?? "" },
                { "RelatedRecordFriendlyID", notificationSubscriberTicketSummary.RelatedRecordFriendlyID  ?? ""},
                { "TicketFriendlyID", notificationSubscriberTicketSummary.TicketFriendlyID ?? "" },
                { "EventTable", tableHTMLContent },

                { "TicketStatus", notificationSubscriberTicketSummary.TicketStatus.Titleize() },
                { "TicketPriority", notificationSubscriberTicketSummary.TicketPriority.ToString().Titleize() },
                { "Title", notificationSubscriberTicketSummary.Title },
                { "Category", notificationSubscriberTicketSummary.Category },
                { "AssignedToPersonFriendlyID", notificationSubscriberTicketSummary.AssignedToPersonFriendlyID },
                { "DateCreated", notificationSubscriberTicketSummary.DateCreated.ToString("d") }
            };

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
                    ToAddress = notificationSubscriberTicketSummary.SubscriberEmailAddress,
                    ToName = firstName + ' ' + lastName,
                    BCCEmail = "notifications@mail.example"
                }
            };

            var saga = new SagaBuilder()
                .CreateSaga("BuildDocumentAndSendEmail", buildDocumentAndSendEmailTaskParameters.TenantCode)
                .AddBuildDocumentAndSendEmailTask(buildDocumentAndSendEmailTaskParameters)
                .Build();

            // As in DailySummaryEmailSender, a publisher is created for each email, and the saga
            // is enqueued with Newtonsoft type-name handling.
            var sagaPublisher = _sagaPublisherFactory.CreateMessagePublisher(KnownService.Tickets);
            var enqueueTaskResponse = await sagaPublisher.EnqueueMessage(saga, TypeNameHandling.All);
            
            return enqueueTaskResponse.WasSuccessful;
        }

        /// <summary>
        /// Same helper as in DailySummaryEmailSender: null becomes an empty string before HTML
        /// escaping.
        /// </summary>
        private static string HtmlEncode(object value)
        {
            return System.Net.WebUtility.HtmlEncode(Convert.ToString(value));
        }
    }
}
