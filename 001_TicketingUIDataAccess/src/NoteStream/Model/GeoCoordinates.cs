/*
 * Note model carried by the SaveNote command, with an optional coordinate pair.
 */
using System.ComponentModel.DataAnnotations;

namespace Ticketing.UI.DataAccess.NoteStream.Model
{
    /// <summary>
    /// Longitude comes first, so construct it as new GeoCoordinates(lon, lat).
    /// </summary>
    public record GeoCoordinates(decimal Longitude, decimal Latitude);

    public class Note
    {
        public Guid ID { get; set; }

        [Required]
        public string NoteType { get; set; }

        public string Subject { get; set; } = "";

        public string? Content { get; set; }

        public GeoCoordinates? GeoCoordinates { get; set; }

        /// <summary>
        /// Starts as an empty List, so attachments can be added without a null check.
        /// </summary>
        public IList<FileAttachment> FileAttachments { get; set; } = [];
        public bool IsHidden { get; set; }

        public string? TagsCSV { get; set; }
        public DateTime DateCreated { get; set; }
        
        [Required]
        public string CreatedBy { get; set; }
    }
}
