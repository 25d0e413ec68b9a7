/*
 * Command payload that NoteStreamCommands serializes to JSON and posts to create a note stream for
 * one record.
 */
using TELTATRO.CQRS.Core.Base;

namespace Ticketing.UI.DataAccess.NoteStream.Commands
{
    public class CreateNoteStreamForRecord : DomainCommand
    {
        public string TenantCode { get; set; }

        public Guid RelatedRecordID { get; set; }

        public string RelatedRecordFriendlyID { get; set; }

        public string? RelatedDataListName { get; set; }
    }
}
