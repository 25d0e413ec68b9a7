using Microsoft.AspNetCore.Components;

namespace Ticketing.UI.Components.Internal;

// A base class for Ticketing components to reduce redundancy
public class TicketingComponent : ComponentBase
{
    public async Task UpdateUI()
    {
        StateHasChanged();
        // Yields so a queued render can run before the caller continues.
        await Task.Yield();
    }
}
