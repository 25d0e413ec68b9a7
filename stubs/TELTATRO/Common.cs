// Stand-in for the maker's platform framework (TELTATRO/B3): logging, exceptions, small extensions,
// tenants, session state, the current user and defined lists, read from settings. Sign-in is not rebuilt.
using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using TELTATRO.Common.ErrorHandling.Exceptions;
using TELTATRO.Common.OtherExtensions;
using TELTATRO.Common.Tenancy;
using TELTATRO.CRUD.DataAccess.Configuration;
using TELTATRO.StandIn;
using TELTATRO.UI.Core.Model;

namespace TELTATRO.Common.Logging
{
    public class LogMetaData
    {
        public string TenantCode { get; set; }

        public static LogMetaData Create(string tenantCode) => new() { TenantCode = tenantCode };
    }

    public interface IErrorLogger
    {
        void AddToErrorLog(Exception exception, LogMetaData logMetaData);
        void AddWarningToErrorLog(string warning, LogMetaData logMetaData);
    }

    public interface IEventLogger
    {
        void AddToErrorLog(Exception exception, LogMetaData logMetaData);
    }

    /// <summary>
    /// Writes each entry to the host's log and keeps it.
    /// </summary>
    public class ErrorLog(ILogger<ErrorLog> logger) : IErrorLogger, IEventLogger
    {
        public ConcurrentQueue<string> Entries { get; } = new();

        public void AddToErrorLog(Exception exception, LogMetaData logMetaData)
        {
            Entries.Enqueue(exception.GetBestRelevantMessage());
            logger.LogError(exception, "Tenant {TenantCode}: {Message} {Details}", logMetaData.TenantCode, exception.GetBestRelevantMessage(),
                (exception as SimpleFriendlyException)?.DebuggingDictionary?.ToJson());
        }

        public void AddWarningToErrorLog(string warning, LogMetaData logMetaData)
        {
            Entries.Enqueue(warning);
            logger.LogWarning("Tenant {TenantCode}: {Warning}", logMetaData.TenantCode, warning);
        }
    }
}

namespace TELTATRO.Common.ErrorHandling.Exceptions
{
    public class SimpleFriendlyException(string message, string hint, string? rawResult = null, Exception? innerException = null, Dictionary<string, object?>? debuggingDictionary = null)
        : Exception(message, innerException)
    {
        public string Hint { get; } = hint;
        public string? RawResult { get; } = rawResult;
        /// <summary>
        /// What the failed request was, written to the log with the error.
        /// </summary>
        public Dictionary<string, object?>? DebuggingDictionary { get; } = debuggingDictionary;
    }

    /// <summary>
    /// A failed call to a service: its status, its body, what was being done and a hint.
    /// </summary>
    public class GeneralServiceException : Exception
    {
        public HttpStatusCode StatusCode { get; }
        public string ResponseBody { get; }
        public string Hint { get; }

        public GeneralServiceException(HttpResponseMessage response, string whatWasBeingDone, string hint)
            : this(response.StatusCode, response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), whatWasBeingDone, hint)
        {
        }

        private GeneralServiceException(HttpStatusCode statusCode, string responseBody, string whatWasBeingDone, string hint)
            : base($"Could not {whatWasBeingDone}: {(int)statusCode} {statusCode}. {responseBody}".Trim())
        {
            StatusCode = statusCode;
            ResponseBody = responseBody;
            Hint = hint;
        }
    }
}

namespace TELTATRO.Common.OtherExtensions
{
    public static class JsonExtensions
    {
        public static string ToJson(this object value) => JsonConvert.SerializeObject(value);
    }

    public static class StringExtensions
    {
        public static string EnsureLastSlash(this string url) => url.EndsWith('/') ? url : url + "/";

        public static string EnsureNoLastSlash(this string url) => url.TrimEnd('/');
    }

    public static class UriExtensions
    {
        public static Uri ToAbsoluteUri(string url) => new(url, UriKind.Absolute);
    }

    public static class ExceptionExtensions
    {
        /// <summary>
        /// The message of the exception that wrappers hide, with its hint when it has one.
        /// </summary>
        public static string GetBestRelevantMessage(this Exception exception, bool includeHint = true)
        {
            while (exception is AggregateException or TargetInvocationException && exception.InnerException != null)
                exception = exception.InnerException;

            var hint = exception switch
            {
                SimpleFriendlyException friendly => friendly.Hint,
                GeneralServiceException service => service.Hint,
                _ => null
            };
            return includeHint && !string.IsNullOrEmpty(hint) ? $"{exception.Message} {hint}" : exception.Message;
        }
    }
}

namespace TELTATRO.Common.Tenancy
{
    public class Tenant
    {
        public string Code { get; set; }
        public string DataStoreName { get; set; }
    }

    public class DataStoreConfiguration
    {
        public string Name { get; set; }
    }

    public interface ITenantCatalog
    {
        ICollection<Tenant> GetTenants();
        DataStoreConfiguration GetDataStoreConfiguration(string tenantCode);
    }

    /// <summary>
    /// The tenants listed in the settings.
    /// </summary>
    public class SettingsTenantCatalog(IOptionsMonitor<PlatformSettings> options) : ITenantCatalog
    {
        public ICollection<Tenant> GetTenants() => options.CurrentValue.Tenants;

        public DataStoreConfiguration GetDataStoreConfiguration(string tenantCode)
        {
            var tenant = options.CurrentValue.Tenants.FirstOrDefault(x => x.Code == tenantCode)
                         ?? throw new ArgumentException($"Tenant '{tenantCode}' is not in the tenant catalog.");
            return new DataStoreConfiguration { Name = tenant.DataStoreName };
        }
    }
}

namespace TELTATRO.Common.SessionState
{
    public interface IUserSessionState
    {
        Task<string> GetActiveTenantCode();
        Task<string> GetActiveDataStoreName();
        Task<string> GetActiveSecondaryDataStoreName();
        Task<string> GetUserCookie(string cookieName);
        Task SetActiveTenant(Tenant tenant);
        Task SetActiveTenant(string tenantCode);
        Task SetActiveDataStore(DataStoreConfiguration dataStoreConfiguration);
        Task SetActiveDataStore(string dataStoreName);
        Task SetActiveSecondaryDataStore(DataStoreConfiguration secondaryDataStore);
        Task SetActiveSecondaryDataStore(string secondaryDataStoreName);
        Task DeactivateSecondaryDataStore();
        Task SetUserCookie(string cookieName, string cookieValue);
        Task DeleteUserCookie(string cookieName);
    }
}

namespace TELTATRO.IdentityClient.Basic.Queries
{
    public interface ICurrentUserQueries
    {
        Task<string> GetCurrentUserDisplayName();
    }

    /// <summary>
    /// The user named in the settings; there is no sign-in.
    /// </summary>
    public class SettingsCurrentUserQueries(IOptionsMonitor<PlatformSettings> options) : ICurrentUserQueries
    {
        public Task<string> GetCurrentUserDisplayName() => Task.FromResult(options.CurrentValue.CurrentUserDisplayName);
    }
}

namespace TELTATRO.UI.Core.Model
{
    public class DefinedListItem
    {
        public string DefinedListValue { get; set; }
    }
}

namespace TELTATRO.CRUD.DataAccess.Configuration
{
    /// <summary>
    /// Defined lists by data store name, then by list type.
    /// </summary>
    public class CRUDDataAccessConfiguration
    {
        public Dictionary<string, Dictionary<string, string[]>> DefinedLists { get; set; } = [];
    }
}

namespace TELTATRO.CRUD.DataAccess
{
    public interface IDataListQuery
    {
        Task<ICollection<DefinedListItem>> GetDefinedListItems(string dataStoreName, string definedListType);
    }

    public class SettingsDataListQuery(IOptionsMonitor<CRUDDataAccessConfiguration> options) : IDataListQuery
    {
        public Task<ICollection<DefinedListItem>> GetDefinedListItems(string dataStoreName, string definedListType)
        {
            if (!options.CurrentValue.DefinedLists.TryGetValue(dataStoreName ?? "", out var lists) || !lists.TryGetValue(definedListType, out var values))
                throw new KeyNotFoundException($"No defined list '{definedListType}' in data store '{dataStoreName}'.");
            return Task.FromResult<ICollection<DefinedListItem>>(values.Select(x => new DefinedListItem { DefinedListValue = x }).ToList());
        }
    }
}
