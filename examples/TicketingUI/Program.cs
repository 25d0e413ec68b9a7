using TELTATRO.Common.SessionState;
using TELTATRO.StandIn;
using Ticketing.UI.Components.SessionState;
using Ticketing.UI.DataAccess.Extensions;
using TicketingUI;
using TicketingUI.Components;

// An example host of the ticketing components: it registers what the components need, and shows them on one page.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddPlatformStandIn(builder.Configuration);
builder.Services.AddTicketingDataAccess();
builder.Services.SetupTicketingUIComponents(_ => new ContactsFromSettings(builder.Configuration));
builder.Services.AddHttpClient();
builder.Services.AddScoped(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient());
builder.Services.AddScoped<IUserSessionState, BlazorWASMUserSessionState>();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
