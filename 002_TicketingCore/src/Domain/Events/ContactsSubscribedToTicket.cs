/*
 * Event recording contacts subscribed to a ticket; unlike the command, both subscriber lists may
 * be null.
 */
using TELTATRO.CQRS.Core.Base;
using Ticketing.Core.Model;

namespace Ticketing.Core.Domain.Events
{
	public sealed class ContactsSubscribedToTicket : DomainEvent
	{
		public TicketingContact[]? NotificationSubscribers { get; set; }
		public string[]? AdHocNotificationSubscriberEmails { get; set; }
	}
}
