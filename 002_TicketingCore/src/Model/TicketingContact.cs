/*
 * A tenant-scoped contact record whose equality depends only on its tenant code and FriendlyID. A
 * small type pairing a record type with a FriendlyID sits alongside it. In hash-based collections,
 * two contacts with different names, phones or active flags but the same tenant and FriendlyID
 * count as one.
 */
using TELTATRO.Data.Core;

namespace Ticketing.Core.Model
{
    public class TicketingContact : PersistableEntity
    {
        public string TenantCode { get; set; }
        public bool IsActive { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string MobilePhone { get; set; }
        public string EmailAddress { get; set; }
        public DateTime DateCreated { get; set; }
        public string CreatedBy { get; set; }

        /// <summary>
        /// Compares only TenantCode and FriendlyID. Any other type, or null, is never equal.
        /// </summary>
        public override bool Equals(object? obj)
        {
            if (obj is TicketingContact compareTo)
            {
                return this.TenantCode == compareTo.TenantCode && this.FriendlyID == compareTo.FriendlyID;
            }
            return false;
        }

        /// <summary>
        /// Hashes the same two fields that Equals compares, so equal contacts always produce equal
        /// hash codes.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(this.TenantCode, this.FriendlyID);
        }
    }

    public class TicketRelatedRecordIdentifier
    {
        public string RecordType { get; set; }
        public string FriendlyID { get; set; }

        public TicketRelatedRecordIdentifier(string recordType, string friendlyID)
        {
            this.RecordType = recordType;
            this.FriendlyID = friendlyID;
        }

        /// <summary>
        /// Leaves both properties null.
        /// </summary>
        public TicketRelatedRecordIdentifier()
        {
        }
    }
}
