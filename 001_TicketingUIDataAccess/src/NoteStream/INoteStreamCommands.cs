/*
 * Contract for sending note stream commands for a tenant: creating a note stream for a record and
 * saving a note.
 */
using Ticketing.UI.DataAccess.NoteStream.Commands;
using System.Threading.Tasks;

namespace Ticketing.UI.DataAccess.NoteStream
{
    public interface INoteStreamCommands
    {

        Task SendCreateNoteStreamForRecordCommand(string tenantCode, CreateNoteStreamForRecord createNoteStreamForRecord);
        Task SaveNote(string tenantCode, SaveNote saveNote);
    }
}
