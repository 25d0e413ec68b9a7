/*
 * Texts the person a new ticket is assigned to, when the created event asks for notification.
 * Apply maps the assignee's display ID to a mobile number through a fixed lookup. If a named
 * assignee has no number, it logs an error and stops. Otherwise it sends one plain SMS with the
 * title, description and a link to the ticket.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using TELTATRO.CQRS.Core.Base;
using TELTATRO.CQRS.Core.ReadModel;
using TELTATRO.Common.Logging;
using Ticketing.Core.Domain.Events.Ticket.Core.Domain.Events;
using TELTATRO.Messaging.Core.ServiceBus;
using TELTATRO.Messaging.Core.Workflow;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Data.Core;
using TELTATRO.Communication.Core.ApplicationServices;

namespace Ticketing.Core.ApplicationServices;

public class TicketNotificationService : ISubscribeToAsync<TicketCreated>
{
    private readonly IServiceBusPublisherFactory<Saga> _serviceBusPublisherFactory;
    private readonly IEventLogger _eventLogger;
    private readonly IQuickSMSSender _quickSMSSender;

    public TicketNotificationService(IServiceBusPublisherFactory<Saga> serviceBusPublisherFactory, IEventLogger eventLogger, IQuickSMSSender quickSMSSender)
    {
        _serviceBusPublisherFactory = serviceBusPublisherFactory;
        _eventLogger = eventLogger;
        _quickSMSSender = quickSMSSender;
    }

    public async Task Apply(TicketCreated e, string tenantCode)
    {

        if (e.NotificationMetadata.ShouldNotify)
        {
            var friendlyName = e.AssignedToPersonFriendlyID;

            // A display ID that is not in the table maps to null, which makes the check below
            // return without sending.
            string? toMobile = friendlyName switch
            {
                "Alex Morgan" => "+15550100001",
                "Dana Morgan" => "+15550100002",
                "Taylor Reed" => "+15550100003",
                "Jordan Blake" => "+15550100004",
                _ => null
            };

            if (string.IsNullOrWhiteSpace(toMobile))
            {
                // An empty or "Unassigned" assignee exits quietly, so only a named assignee with
                // no number is logged as an error under the tenant code.
                if (!string.IsNullOrEmpty(e.AssignedToPersonFriendlyID) && e.AssignedToPersonFriendlyID != "Unassigned")
                    _eventLogger.AddToErrorLog(new SimpleFriendlyException($"For new ticket '{e.Title}', No mobile number found for user {e.AssignedToPersonFriendlyID}", "Make sure the user has a Phone Number on their record"), LogMetaData.Create(tenantCode));
                return;
            }

            // The body is the title and description, a blank line, then a link built from the
            // tenant code and the ticket's aggregate ID.
            await _quickSMSSender.SendPlainSMS(tenantCode, $"New Ticket: {e.Title} - {e.Description}{Environment.NewLine}{Environment.NewLine}https://ticketing.example/{tenantCode}/t/{e.AggregateID}", toMobile);
        }
    }
}
