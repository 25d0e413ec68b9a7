/*
 * Note stream client settings bound from configuration; TimeZoneName is fixed in code, so
 * configuration cannot change it.
 */
using System.ComponentModel.DataAnnotations;

namespace Ticketing.UI.DataAccess.NoteStream
{
    public class NoteClientAppConfiguration
    {
        public bool NoteAuthDisableAuthentication { get; set; }

        [Required]
        [Url]
        public string NoteStreamAPIURL { get; set; }

        public string TimeZoneName => "Pacific/Honolulu";
        public TimeSpan OperationTimeout { get; set; }
    }
}
