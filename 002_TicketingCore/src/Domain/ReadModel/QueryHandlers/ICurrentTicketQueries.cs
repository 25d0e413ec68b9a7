/*
 * Declares asynchronous lookups of current tickets from the read model, each scoped by a tenant
 * code, returning either a collection of tickets or a single ticket.
 */
namespace Ticketing.Core.Domain.ReadModel.QueryHandlers;

public interface ICurrentTicketQueries
{
    public Task<ICollection<CurrentTicket>> GetActive(string tenantCode);

    public Task<ICollection<CurrentTicket>> GetClosed(string tenantCode);
        
    public Task<CurrentTicket> GetByID(string tenantCode, Guid id);
        
    public Task<CurrentTicket> GetByFriendlyID(string tenantCode, string ticketFriendlyID);

    public Task<ICollection<CurrentTicket>> GetForRelatedRecordFriendlyID(string tenantCode,
        string relatedRecordFriendlyID);
}
