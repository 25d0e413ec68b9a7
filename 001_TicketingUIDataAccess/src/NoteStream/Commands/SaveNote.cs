using TELTATRO.CQRS.Core.Base;

namespace Ticketing.UI.DataAccess.NoteStream.Commands
{
    /// <summary>
    /// Sealed wrapper that carries one note model to the SaveNote endpoint.
    /// </summary>
    public sealed class SaveNote : DomainCommand
    {
        public Model.Note Note { get; set; }    //We are using the NoteStream Note model because that's what we're dealing with...
    }
}
