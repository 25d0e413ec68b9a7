using Ticketing.Core.Model;
using Ticketing.Core.Queries;

namespace TicketingUI;

/// <summary>
/// The host's ticketing contacts: those listed under Example:Contacts in the settings.
/// </summary>
public class ContactsFromSettings(IConfiguration configuration) : ITicketingContactQueries
{
    public Task<ICollection<TicketingContact>> GetActiveTicketingContacts(string tenantCode, string[] roleNameFilters) =>
        Task.FromResult<ICollection<TicketingContact>>(configuration.GetSection("Example:Contacts").Get<List<TicketingContact>>()!
            .Where(x => x.TenantCode == tenantCode && x.IsActive).ToList());
}
