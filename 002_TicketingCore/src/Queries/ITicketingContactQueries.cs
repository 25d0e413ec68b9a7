/*
 * Declares an asynchronous ticketing-contact lookup for a tenant, taking role-name filters as an
 * array.
 */
using TELTATRO.Data.Core;
using Ticketing.Core.Model;

namespace Ticketing.Core.Queries;

public interface ITicketingContactQueries
{
    Task<ICollection<TicketingContact>> GetActiveTicketingContacts(string tenantCode, string[] roleNameFilters);
}
