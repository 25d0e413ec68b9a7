/*
 * Saves a hidden event by posting it as JSON to the HiddenEventCommands/Save route through the
 * injected HttpClient. A success status ends the call with nothing returned. Any other status has
 * its body read and is logged with the event's tenant code. It then raises a
 * GeneralServiceException that names the event ID.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ticketing.Core.Model;

namespace Ticketing.UI.DataAccess.Commands
{
    //Note: for HiddenEventCommands, we are using HttpClient 
    //as the EntityFramework is in a separate project, and is not shared.



    public class HiddenEventCommands : IHiddenEventCommands
    {

        private readonly HttpClient _httpClient;
        private readonly IErrorLogger _errorLogger;

        //Constructor
        public HiddenEventCommands(HttpClient httpClient, IErrorLogger errorLogger)
        {
            _httpClient = httpClient;
            _errorLogger = errorLogger;
        }




        public async Task Save(HiddenEvent hiddenEvent)
        {

            // Serialized with Newtonsoft defaults; the same string is both the request body and
            // the FormData entry logged on failure.
            var jsonHiddenEvent = JsonConvert.SerializeObject(hiddenEvent);

            // Unlike the TicketCommands routes, this route has no tenant segment;
            // hiddenEvent.TenantCode is used only for the log metadata below.
            var httpResponse = await _httpClient.PostAsync($"HiddenEventCommands/Save", new StringContent(jsonHiddenEvent, Encoding.UTF8, "application/json"));
            if (!httpResponse.IsSuccessStatusCode)
            {
                var resultRaw = await httpResponse.Content.ReadAsStringAsync();

                var debuggingDictionary = new Dictionary<string, object>
                {
                    { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                    { "FormData", jsonHiddenEvent },
                    { "resultRaw", resultRaw },
                    { "ReasonPhrase", httpResponse.ReasonPhrase },
                };

                _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error saving hidden event", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(hiddenEvent.TenantCode));
                // The response, whose body is already read into resultRaw, is passed on as is
                // rather than copied into a new response as TicketCommands does.
                var gex = new GeneralServiceException(httpResponse, $"save the hidden event with ID '{hiddenEvent.EventID}'", "Please check the form and try again.");
                throw gex;
            }
        }

    }
}
