/*
 * Settings for the ticketing API: the shared service settings plus event store, route prefix and
 * environment values.
 */
namespace Ticketing.Core.Configuration;

public class TicketingAPIConfiguration
    : TicketingServiceConfiguration
{
    public string ServiceName => "ticketing-api";
    public string RunEnvironment { get; set; }
    public string EventStoreType { get; set; }
    public string APIRoutePrefix { get; set; }
    public string EventStoreConnectionString { get; set; }
}
