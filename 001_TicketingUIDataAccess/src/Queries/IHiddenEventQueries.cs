/*
 * Contract for reading a tenant's hidden events for a given note stream ID.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Ticketing.Core.Model;

namespace Ticketing.UI.DataAccess.Queries
{
    public interface IHiddenEventQueries
    {
        Task<ICollection<HiddenEvent>> GetHiddenEvents(string tenantCode, Guid forNoteStreamID);
    }
}
