/*
 * Fetches one short code for a tenant from a remote short-ID service over HTTP. GetNextShortCode
 * builds a GET route from the tenant, the length and a fixed count of one. A failed status is
 * logged and thrown; otherwise it returns the first string of the JSON array in the body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Linq;
using System.Net.Http;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;

namespace Ticketing.UI.DataAccess.DataGenerator
{
    //For the GetNextShortCode functions below, we have to use an HTTPClient, as the ShortID service is outside of the domain for this solution.


    public class DataGeneratorQueries : IDataGeneratorQueries
    {

        private readonly HttpClient _httpClient;
        private readonly IEventLogger _eventLogger;

        //Constructor
        public DataGeneratorQueries(HttpClient httpClient, IEventLogger eventLogger)
        {
            _httpClient = httpClient;
            _eventLogger = eventLogger;
        }


        //This will always query for 1 short code at a time

        private const int NumStringsToGenerate = 1;

        /// <summary>
        /// Example: tenant "T01" and length 6 request ShortIDs/T01/6/1; a body of ["AB12CD"]
        /// returns "AB12CD". A null or empty array returns the literal "ERROR" instead of throwing.
        /// </summary>
        public async Task<string> GetNextShortCode(string tenantCode, int stringLength)
        {
            var response = await _httpClient.GetAsync($"ShortIDs/{tenantCode}/{stringLength}/{NumStringsToGenerate}");
            // Read before the status check so the body is available both for the error log and for
            // deserialization.
            var resultRaw = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                var debuggingDictionary = new Dictionary<string,object>
                {
                    {"requestURL", response.RequestMessage?.RequestUri?.ToString()},
                    {"resultRaw", resultRaw},
                    {"ReasonPhrase", response.ReasonPhrase},
                };
                
                _eventLogger.AddToErrorLog(new SimpleFriendlyException("Error fetching short code", "Check the request details", resultRaw,debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));
                
                // Throws HttpRequestException, unlike the GeneralServiceException of the command
                // classes, with the raw body in its message.
                throw new HttpRequestException("Error fetching short code. Raw Result: " + resultRaw);
            }
                

            var resultArray = JsonConvert.DeserializeObject<string[]>(resultRaw);

            return resultArray?.FirstOrDefault() ?? "ERROR";
        }
    }
}
