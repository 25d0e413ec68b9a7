/*
 * A persistable record that names one event, by id and name, within a tenant's note stream, along
 * with who created it and when.
 */
using TELTATRO.Data.Core;

namespace Ticketing.Core.Model
{
    public class HiddenEvent : PersistableEntity
    {
        public string TenantCode { get; set; }
        public Guid NoteStreamID { get; set; }
        public Guid EventID { get; set; }
        public string EventName { get; set; }
        public string CreatedBy { get; set; }
        public DateTime DateCreated { get; set; }
    }
}
