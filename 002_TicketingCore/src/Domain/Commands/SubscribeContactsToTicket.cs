/*
 * Command asking to subscribe known contacts, plus optional raw email addresses, to a ticket's
 * notifications.
 */
using TELTATRO.CQRS.Core.Base;
using Ticketing.Core.Model;

namespace Ticketing.Core.Domain.Commands
{
	public sealed class SubscribeContactsToTicket : DomainCommand
	{
		public required TicketingContact[] NotificationSubscribers { get; set; }
		public string[]? AdHocNotificationSubscriberEmails { get; set; }
	}
}
