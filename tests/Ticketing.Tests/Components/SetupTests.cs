/*
 * Checks two parts of the host setup. The first is the session state class, which reads and writes
 * cookies through its JavaScript module; it uses bUnit's JS interop in the default strict mode,
 * where any call not set up throws. The second is AddTicketingDataAccess: a provider built with
 * ComponentServices.AddHostServices must resolve every client interface and give each named
 * HttpClient its base address. Removing the TicketingAPIURL setting must make options validation
 * fail when the ticketing client is created.
 */
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Ticketing.Core.Domain.ReadModel.QueryHandlers;
using Ticketing.Core.Queries;
using Ticketing.UI.Components.SessionState;
using Ticketing.UI.DataAccess.Commands;
using Ticketing.UI.DataAccess.DataGenerator;
using Ticketing.UI.DataAccess.NoteStream;
using Ticketing.UI.DataAccess.Queries;
using static Ticketing.Tests.Components.ComponentServices;

namespace Ticketing.Tests.Components;

public class SetupTests
{
    [Fact]
    public async Task SessionStateReadsAndWritesThroughTheCookieModule()
    {
        using var context = new BunitContext();
        var module = context.JSInterop.SetupModule("./_content/Ticketing.UI.Components/cookieHandler.js");
        // In strict mode the module name, identifier and arguments must match the call exactly, or
        // the invocation throws.
        module.Setup<string>("getCookie", "SelectedTenantCode").SetResult("T1");
        module.SetupVoid("createCookie", "SelectedDataStoreName", "Store2", 360).SetVoidResult();
        module.SetupVoid("deleteCookie", "SelectedSecondaryCatalogName").SetVoidResult();
        module.SetupVoid("deleteCookie", "SelectedSecondaryDataStoreName").SetVoidResult();
        // The state object is built directly on the bUnit JS runtime, so every cookie read and
        // write goes through the module set up above.
        var state = new BlazorWASMUserSessionState(context.JSInterop.JSRuntime);

        Assert.Equal("T1", await state.GetActiveTenantCode());
        await state.SetActiveDataStore("Store2");
        await state.DeactivateSecondaryDataStore();

        // Invocations are listed in call order. Deactivating the secondary data store deletes two
        // cookies, one for the catalog name and one for the data store name.
        Assert.Equal(["getCookie", "createCookie", "deleteCookie", "deleteCookie"], module.Invocations.Select(x => x.Identifier));
    }

    [Fact]
    public void AddTicketingDataAccessGivesEachClientItsBaseAddressAndNeedsTheTicketingAPIURL()
    {
        var services = new ServiceCollection();
        AddHostServices(services, Settings(), new RecordingHttpHandler((_, _) => default));
        using var provider = services.BuildServiceProvider();
        // Clients are resolved from a scope, so scoped registrations resolve as well as
        // singletons.
        using var scope = provider.CreateScope();

        foreach (var client in new[] { typeof(ITicketCommands), typeof(ICurrentTicketQueries), typeof(IHiddenEventQueries), typeof(IHiddenEventCommands),
                     typeof(INotificationSubscriberTicketSummaryAPIQueries), typeof(INoteStreamCommands), typeof(IDataGeneratorQueries), typeof(ITicketingContactQueries) })
            Assert.NotNull(scope.ServiceProvider.GetRequiredService(client));
        var factory = provider.GetRequiredService<IHttpClientFactory>();
        // Base addresses are compared as strings. The notes and ids settings have no trailing
        // slash, but the resulting addresses end in one.
        Assert.Equal(TicketingAPIURL, factory.CreateClient("TicketingClientTicketing").BaseAddress!.ToString());
        Assert.Equal("http://platform.test/notes/", factory.CreateClient("TicketingClientNoteStream").BaseAddress!.ToString());
        Assert.Equal("http://platform.test/ids/", factory.CreateClient("TicketingClientDataGenerator").BaseAddress!.ToString());

        var settings = Settings();
        settings.Remove("TicketingClientAppConfiguration:TicketingAPIURL");
        var withoutURL = new ServiceCollection();
        // A second provider is built from settings that lack TicketingAPIURL; the rest of the host
        // setup is unchanged.
        AddHostServices(withoutURL, settings, new RecordingHttpHandler((_, _) => default));
        using var failing = withoutURL.BuildServiceProvider();
        // Nothing fails until the named client is created. The OptionsValidationException then
        // names the missing setting.
        var error = Assert.Throws<OptionsValidationException>(() => failing.GetRequiredService<IHttpClientFactory>().CreateClient("TicketingClientTicketing"));
        Assert.Contains("TicketingAPIURL", error.Message);
    }
}
