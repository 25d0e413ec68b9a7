/*
 * Renders a button that asks the Ticketing API to send daily summary emails for one tenant and
 * shows the result under it. A click clears old messages, disables the button and renders, then
 * posts to a tenant-specific NotificationCommands URL built from the configured API base. A
 * success shows the response body for about ten seconds before it is cleared. A failure shows
 * either the body or a status line and stays until the next click.
 */
using TELTATRO.Common.OtherExtensions;
using Humanizer;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Options;
using Microsoft.JSInterop;
using Ticketing.Core.Configuration;

namespace Ticketing.UI.Components.CommandButtons
{
    public class SendDailySummaryEmailsButton : ComponentBase
    {
        [Inject] private IJSRuntime JSRuntime { get; set; }
        [Inject] private HttpClient HttpClient { get; set; }
        [Inject] private IOptions<TicketingClientAppConfiguration> TicketingClientAppConfigurationOptions { get; set; }

        [EditorRequired]
        [Parameter] public string TenantCode { get; set; }

        private string _successMessage;
        private string _failureMessage;
        private bool _isButtonDisabled;
        private ElementReference _successMessageDiv;

        /// <summary>
        /// The label follows the disabled flag, so any render while a request is in flight shows
        /// the sending text.
        /// </summary>
        private string _buttonText => _isButtonDisabled ? "Sending Daily Summary Emails.." : "Send Daily Summary Emails";

        /// <summary>
        /// Builds markup by hand with fixed sequence numbers. The success alert is checked first,
        /// so at most one alert shows even if both messages were set.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "b3-command-button-container");

            builder.OpenElement(2, "button");
            builder.AddAttribute(3, "disabled", _isButtonDisabled);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnCommandExecute));
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "btn btn-secondary b3-command-button");
            builder.AddContent(7, _buttonText);
            builder.CloseElement();

            if (!string.IsNullOrEmpty(_successMessage))
            {
                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "alert alert-success");
                builder.AddAttribute(10, "style", "transition: opacity 1s;");
                builder.AddElementReferenceCapture(11, value => _successMessageDiv = value);
                builder.AddContent(12, _successMessage);
                builder.CloseElement();
            }
            else if (!string.IsNullOrEmpty(_failureMessage))
            {
                builder.OpenElement(13, "div");
                builder.AddAttribute(14, "class", "alert alert-danger");
                builder.AddContent(15, "ERROR: ");
                builder.AddContent(16, _failureMessage);
                builder.CloseElement();
            }

            builder.CloseElement();
        }

        protected override void OnInitialized()
        {
            _successMessage = null;
            _failureMessage = null;
            _isButtonDisabled = false;
        }

        private async Task OnCommandExecute()
        {
            _failureMessage = null;
            _successMessage = null;
            _isButtonDisabled = true;
            // Renders the disabled state and waits half a second before validating or calling the
            // API, so the busy label is visible even when the call fails at once.
            StateHasChanged();
            await Task.Delay(500);

            // A missing tenant code fails without sending a request. This path returns before the
            // finally block, so the re-render comes from the click callback completing.
            if (string.IsNullOrWhiteSpace(TenantCode))
            {
                _failureMessage = $"App Configuration Error: No TenantCode found";
                _isButtonDisabled = false;
                return;
            }

            try
            {
                // Use an API call to run the distribution of Ticket Daily Summary emails
                var requestURL = $"{TicketingClientAppConfigurationOptions.Value.TicketingAPIURL.EnsureNoLastSlash()}/NotificationCommands/{TenantCode}/SendDailySummaryEmails";
                var response = await HttpClient.PostAsync(requestURL, null);
                var responseContent = await response.Content.ReadAsStringAsync();

                if (response.IsSuccessStatusCode)
                {
                    _successMessage = responseContent;
                    // This is awaited inside the try, so the finally block that re-enables the
                    // button runs only after the ten-second display, and the button stays disabled
                    // until then.
                    await ClearMessagesAfterDelay();
                }
                else
                {
                    if (string.IsNullOrEmpty(responseContent))
                    {
                        // With an empty body the message is built from the status. For example, a
                        // 404 gives "404 'Not found' failure for request '<url>'".
                        _failureMessage = $"{(int)response.StatusCode} '{response.StatusCode.Humanize()}' failure for request '{requestURL}'";
                    }
                    else
                    {
                        _failureMessage = responseContent;
                    }
                }
            }
            catch (Exception ex)
            {
                // Network or read errors land here and show the helper's message in place of a
                // status line.
                _failureMessage = ex.GetBestRelevantMessage(false);
            }
            finally
            {
                _isButtonDisabled = false;
                StateHasChanged();
            }
        }

        /// <summary>
        /// Renders the message now, then clears both fields after ten seconds without rendering.
        /// The caller's finally block does the render that hides them.
        /// </summary>
        private async Task ClearMessagesAfterDelay()
        {
            StateHasChanged();
            await Task.Delay(10000);
            _failureMessage = null;
            _successMessage = null;
        }
    }
}
