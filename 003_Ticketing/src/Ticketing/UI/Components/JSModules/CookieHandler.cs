/*
 * Wraps a JavaScript cookie module in three calls that set, read and delete a cookie by name. Each
 * call loads the module on first use, so callers need no separate setup step.
 */
using Microsoft.JSInterop;

namespace Ticketing.UI.Components.JSModules
{
    public class CookieHandler : JsModule
    {
        public override string ModulePath => "./_content/Ticketing.UI.Components/cookieHandler.js";
        public CookieHandler(IJSRuntime jsRuntime) : base(jsRuntime) { }


        public async ValueTask SetCookieValue(string name, string value, bool isEssential = true, int expiresInDays = 360)
        {
            if (_module == null) await LoadJsModule();
            // When the caller gives no expiry, it defaults to 360 days.
            await _module.InvokeVoidAsync("createCookie", name, value, expiresInDays);
        }

        public async ValueTask<string> GetCookieValue(string name)
        {
            if (_module == null) await LoadJsModule();
            return await _module.InvokeAsync<string>("getCookie", name);
        }

        public async ValueTask DeleteCookie(string name)
        {
            if (_module == null) await LoadJsModule();
            await _module.InvokeVoidAsync("deleteCookie", name);
        }
    }
}
