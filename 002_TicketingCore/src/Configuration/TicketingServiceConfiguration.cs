namespace Ticketing.Core.Configuration
{
    /// <summary>
    /// Base settings shared by the API and background-job configurations.
    /// </summary>
    public class TicketingServiceConfiguration
    {
        /// <summary>
        /// Defaults to false, so authorization stays required unless configuration turns it off.
        /// </summary>
        public bool DisableAuthorizationRequirement { get; set; }
        public bool DebugMode { get; set; }
        public string ReadModelDatabaseType { get; set; }
        public string ReadModelDataStoreConfigurationTag { get; set; }

        /// <summary>
        ///     The name of the role we use to identify Ticketing Contacts that are also users.  Ticketing Contacts can be
        ///     anyone, and don't need to be system users, so we need a special user role to identify them.
        /// </summary>
        public string TicketingContactUserRoleName { get; set; }
    }
}
