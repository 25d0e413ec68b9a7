/*
 * Runs the ticketing background jobs inside the API host. RtsJob holds the polling loop, and each
 * subclass supplies whether it is enabled, when it is due and the work for one tenant. A fresh DI
 * scope is created for each tenant, so scoped services such as the senders are not shared between
 * tenants, and one tenant's failure does not stop the next. The notification job runs on every
 * pass. The daily summary job runs once a day, inside a window. Both jobs wait
 * DelayBetweenJobExecutionsInMinutes between passes.
 */
using Microsoft.Extensions.Options;
using TELTATRO.Common.Logging;
using TELTATRO.Common.Tenancy;
using Ticketing.Core.ApplicationServices;
using Ticketing.Core.Configuration;

namespace Ticketing.API;

/// <summary>
/// An RTS job: checks its settings at start, then every DelayBetweenJobExecutionsInMinutes runs its
/// work for each tenant of the tenant catalog, in a scope of its own, logging a tenant's failure.
/// </summary>
public abstract class RtsJob(IServiceScopeFactory scopes, ITenantCatalog tenantCatalog, IErrorLogger errorLogger, IOptions<TicketingRTSConfiguration> options)
    : BackgroundService
{
    protected TicketingRTSConfiguration Configuration => options.Value;

    protected abstract bool IsEnabled { get; }

    protected abstract bool IsDue(DateTime utcNow);

    protected abstract Task Run(IServiceProvider services, string tenantCode, CancellationToken stoppingToken);

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Validation runs once, before the loop. If it throws, ExecuteAsync faults, and by default
        // .NET then stops the host.
        Configuration.ValidateConfiguration();
        // A job whose IsEnabled is false at start returns at once and never runs.
        while (IsEnabled && !stoppingToken.IsCancellationRequested)
        {
            if (IsDue(DateTime.UtcNow))
            {
                foreach (var tenant in tenantCatalog.GetTenants())
                {
                    // The scope is disposed at the end of each tenant's iteration, along with the
                    // scoped services it created.
                    using var scope = scopes.CreateScope();
                    try
                    {
                        await Run(scope.ServiceProvider, tenant.Code, stoppingToken);
                    }
                    catch (Exception ex)
                    {
                        errorLogger.AddToErrorLog(ex, LogMetaData.Create(tenant.Code));
                    }
                }
            }
            // The delay starts after the pass ends, so with 5 minutes and a 2-minute pass, passes
            // begin about 7 minutes apart. Cancellation during the delay throws, which ends the
            // loop at shutdown.
            await Task.Delay(TimeSpan.FromMinutes(Configuration.DelayBetweenJobExecutionsInMinutes), stoppingToken);
        }
    }
}

/// <summary>
/// Sends the queued ticket notifications while IsTicketNotificationHostedServiceEnabled.
/// </summary>
public class TicketNotificationHostedService(IServiceScopeFactory scopes, ITenantCatalog tenantCatalog, IErrorLogger errorLogger, IOptions<TicketingRTSConfiguration> options)
    : RtsJob(scopes, tenantCatalog, errorLogger, options)
{
    protected override bool IsEnabled => Configuration.IsTicketNotificationHostedServiceEnabled;

    /// <summary>
    /// This job is due on every pass, so it runs once per delay period.
    /// </summary>
    protected override bool IsDue(DateTime utcNow) => true;

    protected override Task Run(IServiceProvider services, string tenantCode, CancellationToken stoppingToken) =>
        services.GetRequiredService<TicketNotificationEmailSender>().ProcessNotifications(tenantCode, Configuration, stoppingToken);
}

/// <summary>
/// Sends the daily summary emails once a day, at the first check within JobExecutionCheckMinutesWindow
/// minutes after WhenToRunDailySummaryJobUTC, while IsDailySummaryHostedServiceEnabled.
/// </summary>
public class DailySummaryHostedService(IServiceScopeFactory scopes, ITenantCatalog tenantCatalog, IErrorLogger errorLogger, IOptions<TicketingRTSConfiguration> options)
    : RtsJob(scopes, tenantCatalog, errorLogger, options)
{
    /// <summary>
    /// _lastRun lives only in memory, so after a restart inside the window the job runs again that
    /// day.
    /// </summary>
    private DateTime _lastRun = DateTime.MinValue;

    protected override bool IsEnabled => Configuration.IsDailySummaryHostedServiceEnabled;

    protected override bool IsDue(DateTime utcNow)
    {
        var scheduled = utcNow.Date + Configuration.WhenToRunDailySummaryJobUTC.ToTimeSpan();
        // With a 06:00 schedule and a 10-minute window, a check at 06:03 is due and sets _lastRun
        // to 06:03. A check at 06:08 is not due, because 06:03 >= 06:00. If the delay is longer
        // than the window, checks at 05:58 and 06:13 both miss, and that day has no run.
        if (utcNow < scheduled || utcNow >= scheduled.AddMinutes(Configuration.JobExecutionCheckMinutesWindow) || _lastRun >= scheduled)
            return false;
        _lastRun = utcNow;
        return true;
    }

    protected override Task Run(IServiceProvider services, string tenantCode, CancellationToken stoppingToken) =>
        services.GetRequiredService<DailySummaryEmailSender>().SendDailySummaryEmails(tenantCode);
}
