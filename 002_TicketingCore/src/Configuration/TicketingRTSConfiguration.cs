namespace Ticketing.Core.Configuration
{
    /// <summary>
    ///     This configuration settings object is used by the Ticketing RTS service in both Program.cs
    ///     and StartupExtensions.cs.
    /// </summary>
    public class TicketingRTSConfiguration
        : TicketingServiceConfiguration
    {
        /// <summary>
        ///     The web api that the RTS connects to send messages to the Ticketing service that that
        ///     this service controls.
        /// </summary>
        public string ServiceBusPublisher { get; set; }

        /// <summary>
        /// Must be greater than zero, or ValidateConfiguration throws.
        /// </summary>
        public int DelayBetweenJobExecutionsInMinutes { get; set; }

        /// <summary>
        ///     How many minutes are we going to look back to see if jobs have run recently?
        /// </summary>
        public int JobExecutionCheckMinutesWindow { get; set; }

        /// <summary>
        ///     Used to determine if the Daily Summary Hosted Service is enabled.
        /// </summary>
        public bool IsDailySummaryHostedServiceEnabled { get; set; }

        /// <summary>
        ///     Used to determine if the Ticket Notification Hosted Service is enabled.
        /// </summary>
        public bool IsTicketNotificationHostedServiceEnabled { get; set; }

        /// <summary>
        /// A time of day in UTC, with no date.
        /// </summary>
        public TimeOnly WhenToRunDailySummaryJobUTC { get; set; }

        /// <summary>
        /// Checks only ServiceBusPublisher and the delay; the other settings are not validated.
        /// </summary>
        public void ValidateConfiguration()
        {
            // We want to throw an exception if any of the configuration values are missing or invalid.
            if (string.IsNullOrWhiteSpace(ServiceBusPublisher) || DelayBetweenJobExecutionsInMinutes <= 0)
                throw new Exception("Error in configuration.  Please check TicketingRTSConfiguration");
        }
    }
}
