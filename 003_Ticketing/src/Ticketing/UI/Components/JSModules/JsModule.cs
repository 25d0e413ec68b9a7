/*
 * Base class for wrappers around a JavaScript module that is imported by path through the JS
 * runtime. Subclasses supply ModulePath and call LoadJsModule before they use _module. Disposing
 * releases the module reference only if it was loaded.
 */
using Microsoft.JSInterop;

namespace Ticketing.UI.Components.JSModules
{
    public abstract class JsModule : IAsyncDisposable
    {
        protected IJSObjectReference? _module;
        readonly IJSRuntime _jsRuntime;

        protected JsModule(IJSRuntime jsRuntime)
        {
            _jsRuntime = jsRuntime;
        }
        public abstract string ModulePath { get; }
        public async Task LoadJsModule()
        {
            _module = await _jsRuntime.InvokeAsync<IJSObjectReference>("import", ModulePath);
        }

        public async ValueTask DisposeAsync()
        {
            if (_module is not null)
            {
                await _module.DisposeAsync();
            }
        }
    }
}
