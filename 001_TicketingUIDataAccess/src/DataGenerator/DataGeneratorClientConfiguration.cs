/*
 * Data generator client settings: a required, URL-validated API address plus an optional request
 * timeout.
 */
using System.ComponentModel.DataAnnotations;

namespace Ticketing.UI.DataAccess.DataGenerator
{
    public class DataGeneratorClientConfiguration
    {
        [Required]
        [Url]
        public string? DataGeneratorAPIURL { get; set; }

        public TimeSpan OperationTimeout { get; set; }
    }
}
