using System.ComponentModel.DataAnnotations;

namespace Ticketing.Core.Configuration;

public class TicketingClientAppConfiguration
{
    public string ServiceName => "ticketing";
    public string RunEnvironment { get; set; }
    public bool DemoMode { get; set; } = false;
    public bool DebugMode { get; set; } = true;
    public string BuildVersionInfo { get; set; }
    public bool DisableAuthentication { get; set; }
    /// <summary>
    /// No default is set here, so it stays TimeSpan.Zero unless configuration provides a value.
    /// </summary>
    public TimeSpan OperationTimeout { get; set; }

    /// <summary>
    /// Options validation rejects a value that is missing or not a URL.
    /// </summary>
    [Required]
    [Url]
    public string TicketingAPIURL { get; set; }

    /// <summary>
    ///     License Key for Synfusion software.
    /// </summary>
    public string SyncfusionLicenseKey { get; set; }

    /// <summary>
    ///     The name of the role we use to identify Ticketing Contacts that are also users.  Ticketing Contacts can be
    ///     anyone, and don't need to be system users, so we need a special user role to identify them.
    /// </summary>
    public string TicketingContactUserRoleName { get; set; }

    /// <summary>
    ///     The timezone for the application.  This is used to display dates and times in the correct timezone.
    /// </summary>
    public string TimeZoneName => "Pacific/Honolulu";
}
