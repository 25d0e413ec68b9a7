/*
 * Keeps the user's selected tenant, data store and secondary data store, plus any named cookies,
 * in browser cookies through a CookieHandler that each instance creates. Each getter reads one
 * fixed cookie name and returns whatever the script returns, with no default. Each setter writes
 * that same name, taking either a domain object's code or name or the raw string. The fixed
 * selections use the handler's default expiry, while SetUserCookie passes isEssential false.
 */
using TELTATRO.Common.SessionState;
using TELTATRO.Common.Tenancy;
using Microsoft.JSInterop;
using Ticketing.UI.Components.JSModules;

namespace Ticketing.UI.Components.SessionState
{
    // Store session state in cookies
    public class BlazorWASMUserSessionState : IUserSessionState
    {
        private readonly CookieHandler _cookieHandler;

        public BlazorWASMUserSessionState(IJSRuntime jsRuntime)
        {
            // The handler is created here rather than injected, so its JS module loads on this
            // instance's first cookie call.
            _cookieHandler = new CookieHandler(jsRuntime);
        }

        public async Task<string> GetActiveTenantCode()
        {
            var tenantCode = await _cookieHandler.GetCookieValue("SelectedTenantCode");
            return tenantCode;
        }

        public async Task<string> GetActiveDataStoreName()
        {
            var dataStoreName = await _cookieHandler.GetCookieValue("SelectedDataStoreName");
            return dataStoreName;
        }

        public async Task<string> GetActiveSecondaryDataStoreName()
        { 
            var secondaryDataStoreName = await _cookieHandler.GetCookieValue("SelectedSecondaryDataStoreName");
            return secondaryDataStoreName;
        }

        public async Task<string> GetUserCookie(string cookieName)
        {
            var cookieValue = await _cookieHandler.GetCookieValue(cookieName);
            return cookieValue;
        }

        public async Task SetActiveTenant(Tenant tenant)
        {
            // Stores the tenant's Code, which is the value GetActiveTenantCode reads back.
            await _cookieHandler.SetCookieValue("SelectedTenantCode", tenant.Code);
        }

        public async Task SetActiveTenant(string tenantCode)
        {
            await _cookieHandler.SetCookieValue("SelectedTenantCode", tenantCode);
        }

        public async Task SetActiveDataStore(DataStoreConfiguration dataStoreConfiguration)
        {
            // Stores the configuration's Name under the key that GetActiveDataStoreName reads.
            await _cookieHandler.SetCookieValue("SelectedDataStoreName", dataStoreConfiguration.Name);
        }

        public async Task SetActiveDataStore(string dataStoreName)
        {
            await _cookieHandler.SetCookieValue("SelectedDataStoreName", dataStoreName);
        }

        public async Task SetActiveSecondaryDataStore(DataStoreConfiguration secondaryDataStore)
        {
            await _cookieHandler.SetCookieValue("SelectedSecondaryDataStoreName", secondaryDataStore.Name);
        }

        public async Task SetActiveSecondaryDataStore(string secondaryDataStoreName)
        {
            await _cookieHandler.SetCookieValue("SelectedSecondaryDataStoreName", secondaryDataStoreName);
        }

        public async Task DeactivateSecondaryDataStore()
        {
            // Deletes the secondary catalog cookie and then the secondary data store cookie. After
            // that, GetActiveSecondaryDataStoreName returns whatever the script gives for a
            // missing cookie.
            await DeleteUserCookie("SelectedSecondaryCatalogName");
            await DeleteUserCookie("SelectedSecondaryDataStoreName");
        }

        public async Task SetUserCookie(string cookieName, string cookieValue)
        {
            // The named arguments keep the default expiry while marking the cookie as
            // non-essential.
            await _cookieHandler.SetCookieValue(name: cookieName, value: cookieValue, isEssential: false);
        }

        public async Task DeleteUserCookie(string cookieName)
        {
            await _cookieHandler.DeleteCookie(cookieName);
        }
    }
}
