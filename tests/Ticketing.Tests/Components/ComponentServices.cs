using System.Collections.Concurrent;
using System.Net;
using Bunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using TELTATRO.StandIn;
using Ticketing.Core.Model;
using Ticketing.Core.Queries;
using Ticketing.UI.DataAccess.Extensions;

namespace Ticketing.Tests.Components;

/// <summary>
/// Answers the 001 clients' requests from a table of routes and records each request.
/// </summary>
public class RecordingHttpHandler(Func<string, string, (HttpStatusCode, string)> answer) : HttpMessageHandler
{
    /// <summary>
    /// Entries are added in the order SendAsync runs. A ConcurrentQueue lets requests made from
    /// different threads be recorded without locking.
    /// </summary>
    public ConcurrentQueue<(string Url, string Body)> Requests { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A request without content is recorded with an empty body, so the answer callback always
        // receives a non-null string.
        var body = request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken);
        // The callback matches against the full absolute URL, which is why the tests use EndsWith
        // on it.
        var url = request.RequestUri!.ToString();
        Requests.Enqueue((url, body));
        var (status, content) = answer(url, body);
        // Setting RequestMessage lets a caller that reports a failed response name the request
        // URL. The daily summary test's expected error text depends on this.
        return new HttpResponseMessage(status) { RequestMessage = request, Content = new StringContent(content) };
    }
}

public class ContactList(params TicketingContact[] contacts) : ITicketingContactQueries
{
    /// <summary>
    /// Filters on exact tenant code and IsActive and ignores roleNameFilters. With the two contacts
    /// registered in AddHostServices, tenant "T1" yields only Alex Morgan, because Dana Morgan is
    /// inactive.
    /// </summary>
    public Task<ICollection<TicketingContact>> GetActiveTicketingContacts(string tenantCode, string[] roleNameFilters) =>
        Task.FromResult<ICollection<TicketingContact>>(contacts.Where(x => x.TenantCode == tenantCode && x.IsActive).ToList());
}

/// <summary>
/// A bUnit context holding what a host registers: the framework stand-in, AddTicketingDataAccess with its
/// clients answered by the given handler, SetupTicketingUIComponents and an HttpClient.
/// </summary>
public static class ComponentServices
{
    public const string Tenant = "T1";
    public const string TicketingAPIURL = "http://ticketing.test/";

    /// <summary>
    /// Each call returns a new dictionary, so a test can remove a key without affecting other
    /// tests. Colon paths bind list items by index: Platform:Tenants:0 is the first tenant, and its
    /// DataStoreName "Store1" is the key under which the two TicketCategory values are listed.
    /// </summary>
    public static Dictionary<string, string?> Settings() => new()
    {
        ["TicketingClientAppConfiguration:TicketingAPIURL"] = TicketingAPIURL,
        ["TicketingClientAppConfiguration:TicketingContactUserRoleName"] = "TicketingContact",
        ["NoteClientAppConfiguration:NoteStreamAPIURL"] = "http://platform.test/notes",
        ["DataGeneratorClientConfiguration:DataGeneratorAPIURL"] = "http://platform.test/ids",
        ["Platform:Tenants:0:Code"] = Tenant,
        ["Platform:Tenants:0:DataStoreName"] = "Store1",
        ["Platform:CurrentUserDisplayName"] = "Casey Quinn",
        ["CRUDDataAccessConfiguration:DefinedLists:Store1:TicketCategory:0"] = "Maintenance",
        ["CRUDDataAccessConfiguration:DefinedLists:Store1:TicketCategory:1"] = "Issue",
    };

    /// <summary>
    /// The configuration is built and registered before AddPlatformStandIn, which binds its
    /// sections from it.
    /// </summary>
    public static void AddHostServices(IServiceCollection services, IDictionary<string, string?> settings, HttpMessageHandler handler)
    {
        var configuration = new ConfigurationBuilder().AddInMemoryCollection(settings).Build();
        services.AddSingleton<IConfiguration>(configuration);
        services.AddLogging();
        services.AddPlatformStandIn(configuration);
        services.AddTicketingDataAccess();
        // ConfigureHttpClientDefaults applies to every client made by IHttpClientFactory,
        // including the named ones that AddTicketingDataAccess registers. As a result, every
        // factory-made request reaches the recording handler.
        services.ConfigureHttpClientDefaults(builder => builder.ConfigurePrimaryHttpMessageHandler(() => handler));
        services.SetupTicketingUIComponents(_ => new ContactList(
            new TicketingContact { TenantCode = Tenant, FriendlyID = "Alex Morgan", IsActive = true },
            new TicketingContact { TenantCode = Tenant, FriendlyID = "Dana Morgan", IsActive = false }));
        // The plain HttpClient shares the same handler. Passing false keeps the handler alive when
        // this client is disposed, so requests keep being recorded through the factory clients.
        services.AddSingleton(new HttpClient(handler, false));
    }

    public static BunitContext NewContext(RecordingHttpHandler handler)
    {
        var context = new BunitContext();
        // Loose mode makes JS interop calls that were not set up return default values instead of
        // throwing, so components that call into JavaScript can render.
        context.JSInterop.Mode = JSRuntimeMode.Loose;
        AddHostServices(context.Services, Settings(), handler);
        return context;
    }

    /// <summary>
    /// In the $$ raw string, single braces are literal JSON and double braces interpolate. For
    /// example, TicketJson("A1", 0) gives FriendlyID "A1", Title "Title A1", Status 0,
    /// RelatedRecordFriendlyID "R9" and a new _id, so no two generated tickets share an id.
    /// </summary>
    public static string TicketJson(string friendlyID, int status, string relatedRecord = "R9") =>
        $$"""{"_id":"{{Guid.NewGuid()}}","FriendlyID":"{{friendlyID}}","Title":"Title {{friendlyID}}","Status":{{status}},"TicketPriority":"High","RelatedRecordFriendlyID":"{{relatedRecord}}","AssignedToPersonFriendlyID":"Unassigned"}""";
}
