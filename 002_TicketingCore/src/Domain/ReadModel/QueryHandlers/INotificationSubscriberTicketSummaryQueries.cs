/*
 * Declares one asynchronous query that returns notification subscriber ticket summaries for a
 * tenant code.
 */
namespace Ticketing.Core.Domain.ReadModel.QueryHandlers;

public interface INotificationSubscriberTicketSummaryQueries
{
    public Task<ICollection<NotificationSubscriberTicketSummary>> GetAll(string tenantCode);
}
