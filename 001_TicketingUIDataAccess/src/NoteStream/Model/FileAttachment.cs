/*
 * Describes one file attached to a note, with paths and URLs for the file and an optional
 * thumbnail.
 */
namespace Ticketing.UI.DataAccess.NoteStream.Model
{
    public class FileAttachment
    {
        public string FileName { get; set; }

        public string ContentType { get; set; }

        public string RelativeFilePath { get; set; }

        public string AbsoluteFileURL { get; set; }

        public string? ThumbnailFileName { get; set; }

        public string? ThumbnailRelativeFilePath { get; set; }

        public string? ThumbnailAbsoluteFileURL { get; set; }

        /// <summary>
        /// Sets only name, content type and relative path; the URLs and thumbnail fields stay null
        /// until assigned.
        /// </summary>
        public FileAttachment(string fileName, string contentType, string relativeFilePath)
        {
            FileName = fileName;
            ContentType = contentType;
            RelativeFilePath = relativeFilePath;
        }

        public FileAttachment()
        {
        }
    }
}
