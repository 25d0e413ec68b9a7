/*
 * Sends ticket commands to a remote service over HTTP and turns failed responses into logged,
 * thrown exceptions. Every method serializes its command with ToJson and posts it to
 * TicketCommands/{tenantCode}/{action} relative to the injected HttpClient's base address. On a
 * non-success status each method reads the body and logs a SimpleFriendlyException carrying a
 * debugging dictionary and the tenant code. It then throws a GeneralServiceException built on a
 * copy of the response. Only the create command reads a success body, deserializing it into a
 * Ticket; the others simply complete.
 */
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.Logging;
using TELTATRO.Common.OtherExtensions;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ticketing.Core.Domain.Model;
using Ticketing.Core.Domain.Commands;
using Ticketing.Core.Domain.Commands.StatusUpdates;


namespace Ticketing.UI.DataAccess.Commands
{
    //Note: for TicketCommands, we are using HttpClient 
    //as the EntityFramework is in a separate project, and is not shared.

    public class TicketCommands : ITicketCommands
    {

        /// <summary>
        /// Shared by every command; its BaseAddress must be set for the relative routes below to
        /// resolve, since HttpClient does not accept a relative URI without one.
        /// </summary>
        private readonly HttpClient _httpClient;
        /// <summary>
        /// Receives one SimpleFriendlyException per failed command, always before the
        /// GeneralServiceException is thrown to the caller.
        /// </summary>
        private readonly IErrorLogger _errorLogger;

        //Constructor
        public TicketCommands(HttpClient httpClient, IErrorLogger errorLogger)
        {
            _httpClient = httpClient;
            _errorLogger = errorLogger;
        }
        #region SendCreateTicketCommand

        /// <summary>
        /// Returns the Ticket read from the response body, not one built from createTicket, so the
        /// caller sees the service's version of the record.
        /// </summary>
        public async Task<Ticket> SendCreateTicketCommand(string tenantCode, CreateTicket createTicket)
        {
            var jsonCreateTicket = createTicket.ToJson();


            // Example: tenantCode "T01" posts to TicketCommands/T01/CreateTicket; the tenant code
            // is placed into the path as given, without URL escaping.
            var httpResponse = await _httpClient.PostAsync($"TicketCommands/{tenantCode}/CreateTicket", new StringContent(jsonCreateTicket, Encoding.UTF8, "application/json"));
            // Any status outside 200–299 takes this branch; transport failures such as timeouts
            // throw from PostAsync instead and never reach the logging below.
            if (!httpResponse.IsSuccessStatusCode)
            {

                // The body is read once here so the same text feeds the log entry, the dictionary
                // and the copied response.
                var resultRaw = await httpResponse.Content.ReadAsStringAsync();

                // RequestMessage and RequestUri are null-guarded, so a response without a request
                // gives a null requestURL value rather than an exception while building the log
                // data.
                var debuggingDictionary = new Dictionary<string, object>
                {
                    { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                    { "FormData", createTicket.ToJson() },
                    { "resultRaw", resultRaw },
                    { "ReasonPhrase", httpResponse.ReasonPhrase },
                };

                // Logging comes before the throw, so the failure is recorded against the tenant
                // even if a caller catches and ignores the exception.
                _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error sending command 'SendCreateTicketCommand'", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));

                // A new response with the same status code and reason phrase, and with the
                // already-read body as fresh UTF-8 JSON content, is handed to the exception so it
                // carries the error text independently of the original response object.
                var responseClone = new HttpResponseMessage(httpResponse.StatusCode)
                {
                    ReasonPhrase = httpResponse.ReasonPhrase,
                    Content = new StringContent(resultRaw, Encoding.UTF8, "application/json")
                };

                // The second argument reads as the action that failed, for example "save the
                // ticket record with ID '42'", and the third is the guidance shown alongside it.
                var gex = new GeneralServiceException(
                    responseClone,
                    $"save the ticket record with ID '{createTicket?.AggregateID}'",
                    "Please check the form and try again.");
                
                throw gex;
            }

            // Reached only on a 2xx status.
            var responseContentJson = await httpResponse.Content.ReadAsStringAsync();
            // A body of "null" yields a null Ticket, and malformed JSON makes Newtonsoft throw a
            // JsonReaderException, which this method does not log.
            var ticket = JsonConvert.DeserializeObject<Ticket>(responseContentJson);

            return ticket;

        }
        #endregion

        #region SendCancelTicketCommand
        /// <summary>
        /// Posts to the CancelTicket route and completes with no value on success; a failure goes
        /// through the same read, log, copy and throw sequence as SendCreateTicketCommand.
        /// </summary>
        public async Task SendCancelTicketCommand(string tenantCode, CancelTicket cancelTicket)
        {
            var jsonCancelTicket = cancelTicket.ToJson();


            var httpResponse = await _httpClient.PostAsync($"TicketCommands/{tenantCode}/CancelTicket", new StringContent(jsonCancelTicket, Encoding.UTF8, "application/json"));
            if (!httpResponse.IsSuccessStatusCode)
            {

                var resultRaw = await httpResponse.Content.ReadAsStringAsync();


                var debuggingDictionary = new Dictionary<string, object>
                {
                    { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                    { "FormData", cancelTicket.ToJson() },
                    { "resultRaw", resultRaw },
                    { "ReasonPhrase", httpResponse.ReasonPhrase },
                };

                // The logged message names the interface method rather than the route action, so
                // searching the error log means looking for 'SendCancelTicketCommand'.
                _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error sending command 'SendCancelTicketCommand'", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));

                var responseClone = new HttpResponseMessage(httpResponse.StatusCode)
                {
                    ReasonPhrase = httpResponse.ReasonPhrase,
                    Content = new StringContent(resultRaw, Encoding.UTF8, "application/json")
                };

                // Example message text: "cancel the ticket '42'"; the null-conditional leaves the
                // ID blank if the command is null at this point.
                var gex = new GeneralServiceException(
                    responseClone,
                    $"cancel the ticket '{cancelTicket?.AggregateID}'",
                    "Please check the form and try again.");

                throw gex;
            }
        }
        #endregion


        #region SendCompleteTicketCommand
        /// <summary>
        /// Posts to the CompleteTicket route; on failure it logs under 'SendCompleteTicketCommand'
        /// and throws with "complete the ticket '&lt;AggregateID&gt;'".
        /// </summary>
        public async Task SendCompleteTicketCommand(string tenantCode, CompleteTicket completeTicket)
        {
            var jsonCompleteTicket = completeTicket.ToJson();

            var httpResponse = await _httpClient.PostAsync($"TicketCommands/{tenantCode}/CompleteTicket", new StringContent(jsonCompleteTicket, Encoding.UTF8, "application/json"));
            if (!httpResponse.IsSuccessStatusCode)
            {

                var resultRaw = await httpResponse.Content.ReadAsStringAsync();
                var debuggingDictionary = new Dictionary<string, object>
                {
                    { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                    { "FormData", completeTicket.ToJson() },
                    { "resultRaw", resultRaw },
                    { "ReasonPhrase", httpResponse.ReasonPhrase },
                };

                // Same ordering as the other commands: the log entry is written first, and only
                // then is the exception built and thrown.
                _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error sending command 'SendCompleteTicketCommand'", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));
                
                var responseClone = new HttpResponseMessage(httpResponse.StatusCode)
                {
                    ReasonPhrase = httpResponse.ReasonPhrase,
                    Content = new StringContent(resultRaw, Encoding.UTF8, "application/json")
                };

                var gex = new GeneralServiceException(
                    responseClone,
                    $"complete the ticket '{completeTicket?.AggregateID}'",
                    "Please check the form and try again.");

                throw gex;
            }
        }
        #endregion


        #region SendInProgressTicketCommand
        /// <summary>
        /// The route action is StartTicketInProgress while the method and log entry use InProgress
        /// naming, so a route change must be made here and not inferred from the method name.
        /// </summary>
        public async Task SendInProgressTicketCommand(string tenantCode, StartTicketInProgress startTicketInProgress)
        {
            var jsonStartTicketInProgress = startTicketInProgress.ToJson();


            var httpResponse = await _httpClient.PostAsync($"TicketCommands/{tenantCode}/StartTicketInProgress", new StringContent(jsonStartTicketInProgress, Encoding.UTF8, "application/json"));
            if (!httpResponse.IsSuccessStatusCode)
            {
                {

                    // The extra brace pair only scopes these locals; the read, log, copy and throw
                    // steps match SendCreateTicketCommand.
                    var resultRaw = await httpResponse.Content.ReadAsStringAsync();
                    var debuggingDictionary = new Dictionary<string, object>
                    {
                        { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                        { "FormData", startTicketInProgress.ToJson() },
                        { "resultRaw", resultRaw },
                        { "ReasonPhrase", httpResponse.ReasonPhrase },
                    };

                    _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error sending command 'SendInProgressTicketCommand'", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));
                    
                    var responseClone = new HttpResponseMessage(httpResponse.StatusCode)
                    {
                        ReasonPhrase = httpResponse.ReasonPhrase,
                        Content = new StringContent(resultRaw,Encoding.UTF8, "application/json")
                    };

                    // Example message text: "start the ticket '42' in progress".
                    var gex = new GeneralServiceException(
                        responseClone,
                        $"start the ticket '{startTicketInProgress?.AggregateID}' in progress",
                        "Please check the form and try again.");
                    throw gex;
                }
            }
        }
        #endregion

        #region SendOnHoldTicketCommand
        /// <summary>
        /// Posts to the PlaceTicketOnHold route; failures are logged under
        /// 'SendOnHoldTicketCommand', which differs from the route action name.
        /// </summary>
        public async Task SendOnHoldTicketCommand(string tenantCode, PlaceTicketOnHold placeTicketOnHold)
        {
            var jsonPlaceTicketOnHold = placeTicketOnHold.ToJson();


            var httpResponse = await _httpClient.PostAsync($"TicketCommands/{tenantCode}/PlaceTicketOnHold", new StringContent(jsonPlaceTicketOnHold, Encoding.UTF8, "application/json"));
            if (!httpResponse.IsSuccessStatusCode)
            {

                var resultRaw = await httpResponse.Content.ReadAsStringAsync();

                var debuggingDictionary = new Dictionary<string, object>
                {
                    { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                    { "FormData", placeTicketOnHold.ToJson() },
                    { "resultRaw", resultRaw },
                    { "ReasonPhrase", httpResponse.ReasonPhrase },
                };

                _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error sending command 'SendOnHoldTicketCommand'", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));
                
                var responseClone = new HttpResponseMessage(httpResponse.StatusCode)
                {
                    ReasonPhrase = httpResponse.ReasonPhrase,
                    Content = new StringContent(resultRaw, Encoding.UTF8, "application/json")
                };

                // Example message text: "place the ticket '42' on hold".
                var gex = new GeneralServiceException(
                    responseClone,
                    $"place the ticket '{placeTicketOnHold?.AggregateID}' on hold",
                    "Please check the form and try again.");
                throw gex;
            }
        }
        #endregion

        #region SendReopenTicketCommand
        /// <summary>
        /// Posts to the ReopenTicket route and completes with no value on success; the failure path
        /// logs under 'SendReopenTicketCommand'.
        /// </summary>
        public async Task SendReopenTicketCommand(string tenantCode, ReopenTicket reopenTicket)
        {
            var jsonReopenTicket = reopenTicket.ToJson();


            var httpResponse = await _httpClient.PostAsync($"TicketCommands/{tenantCode}/ReopenTicket", new StringContent(jsonReopenTicket, Encoding.UTF8, "application/json"));
            if (!httpResponse.IsSuccessStatusCode)
            {
                {

                    var resultRaw = await httpResponse.Content.ReadAsStringAsync();


                    var debuggingDictionary = new Dictionary<string, object>
                    {
                        { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                        { "FormData", reopenTicket.ToJson() },
                        { "resultRaw", resultRaw },
                        { "ReasonPhrase", httpResponse.ReasonPhrase },
                    };

                    _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error sending command 'SendReopenTicketCommand'", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));
                    
                    var responseClone = new HttpResponseMessage(httpResponse.StatusCode)
                    {
                        ReasonPhrase = httpResponse.ReasonPhrase,
                        Content = new StringContent(resultRaw, Encoding.UTF8, "application/json")
                    };

                    // Example message text: "reopen the ticket '42'".
                    var gex = new GeneralServiceException(
                        responseClone,
                        $"reopen the ticket '{reopenTicket?.AggregateID}'",
                        "Please check the form and try again.");
                    throw gex;

                }
            }
        }
        #endregion

        #region SendAssignPersonToTicket
        /// <summary>
        /// Posts to the AssignPersonToTicket route; unlike the other commands, its failure message
        /// identifies the person rather than the ticket.
        /// </summary>
        public async Task SendAssignPersonToTicket(string tenantCode, AssignPersonToTicket assignPersonToTicket)
        {
            var jsonAssignPersonToTicket = assignPersonToTicket.ToJson();


            var httpResponse = await _httpClient.PostAsync($"TicketCommands/{tenantCode}/AssignPersonToTicket", new StringContent(jsonAssignPersonToTicket, Encoding.UTF8, "application/json"));
            if (!httpResponse.IsSuccessStatusCode)
            {
                {

                    var resultRaw = await httpResponse.Content.ReadAsStringAsync();

                    var debuggingDictionary = new Dictionary<string, object>
                    {
                        { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                        { "FormData", assignPersonToTicket.ToJson() },
                        { "resultRaw", resultRaw },
                        { "ReasonPhrase", httpResponse.ReasonPhrase },
                    };

                    _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error sending command 'SendAssignPersonToTicket'", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));

                    var responseClone = new HttpResponseMessage(httpResponse.StatusCode)
                    {
                        ReasonPhrase = httpResponse.ReasonPhrase,
                        Content = new StringContent(resultRaw, Encoding.UTF8, "application/json")
                    };

                    // Uses TicketContact.FriendlyID instead of AggregateID, so a missing contact
                    // gives empty quotes in "assign person '' to the ticket"; the guidance also
                    // differs from the other commands.
                    var gex = new GeneralServiceException(
                        responseClone,
                        $"assign person '{assignPersonToTicket?.TicketContact?.FriendlyID}' to the ticket",
                        "Please check the person exists, has a unique ID, and try again.");

                    throw gex;

                }
            }
        }
        #endregion



        #region SendUpdateTicketPriorityCommand
        /// <summary>
        /// Posts to the UpdateTicketPriority route; failures are logged under
        /// 'SendUpdateTicketPriorityCommand' and thrown with the ticket's AggregateID in the
        /// message.
        /// </summary>
        public async Task SendUpdateTicketPriorityCommand(string tenantCode, UpdateTicketPriority updateTicketPriority)
        {
            var jsonUpdateTicketPriority = updateTicketPriority.ToJson();


            var httpResponse = await _httpClient.PostAsync($"TicketCommands/{tenantCode}/UpdateTicketPriority", new StringContent(jsonUpdateTicketPriority, Encoding.UTF8, "application/json"));
            if (!httpResponse.IsSuccessStatusCode)
            {
                {

                    var resultRaw = await httpResponse.Content.ReadAsStringAsync();


                    var debuggingDictionary = new Dictionary<string, object>
                    {
                        { "requestURL", httpResponse.RequestMessage?.RequestUri?.ToString() },
                        { "FormData", updateTicketPriority.ToJson() },
                        { "resultRaw", resultRaw },
                        { "ReasonPhrase", httpResponse.ReasonPhrase },
                    };

                    _errorLogger.AddToErrorLog(new SimpleFriendlyException("Error sending command 'SendUpdateTicketPriorityCommand'", "Check the request details", resultRaw, debuggingDictionary: debuggingDictionary), LogMetaData.Create(tenantCode));

                    var responseClone = new HttpResponseMessage(httpResponse.StatusCode)
                    {
                        ReasonPhrase = httpResponse.ReasonPhrase,
                        Content = new StringContent(resultRaw, Encoding.UTF8, "application/json")
                    };

                    var gex = new GeneralServiceException(
                        responseClone,
                        $"update the ticket priority for ticket '{updateTicketPriority?.AggregateID}'",
                        "Please check the form and try again.");
                    throw gex;
                }
            }
        }
        #endregion
    }
}
