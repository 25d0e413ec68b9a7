/*
 * A persistable entry holding a tenant code, a last-update time and a collection of event details.
 * Its persisted key is also exposed as AggregateID.
 */
using TELTATRO.Data.Core;
using TELTATRO.Data.Core.DapperContrib;
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace Ticketing.Core.Model
{
    public class QueuedTicketNotification : PersistableEntity
    {
        /// <summary>
        /// A read-only alias of _id. The attributes keep it out of JSON and data-contract
        /// serialization, and [Computed] marks it as not a column to write.
        /// </summary>
        [JsonIgnore]
        [IgnoreDataMember]
        [Computed]
        public Guid AggregateID => _id;

        public string TenantCode { get; set; }

        public DateTime DateUpdated { get; set; }

        public ICollection<EventDetailForNotification> Events { get; set; }
    }
}
