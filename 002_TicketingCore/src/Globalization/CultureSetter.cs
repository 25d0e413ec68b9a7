using System.Globalization;

namespace Ticketing.Core.Globalization;

/// <summary>
/// By default, the apps we are building do not support localization. Consistency in culture is
/// needed to make the apps stable and thread safe.  This code helps us set the culture to the one we want
/// to use for all processes.
/// </summary>
public static class CultureSetter
{
    /// <summary>
    /// Sets the process-wide defaults for new threads and also the calling thread, which the
    /// defaults do not change.
    /// </summary>
    private static void SetCurrentCulture(string cultureName)
    {
        var currentCulture = new CultureInfo(cultureName);
        CultureInfo.DefaultThreadCurrentCulture = currentCulture;
        CultureInfo.DefaultThreadCurrentUICulture = currentCulture;
        Thread.CurrentThread.CurrentCulture = currentCulture;
        Thread.CurrentThread.CurrentUICulture = currentCulture;

        // Replaces any previously registered Newtonsoft default settings with one holding only
        // this culture.
        Newtonsoft.Json.JsonConvert.DefaultSettings = () => new Newtonsoft.Json.JsonSerializerSettings
        {
            Culture = currentCulture,
        };
    }

    /// <summary>
    /// Call early at startup so threads started later pick up the default culture.
    /// </summary>
    public static void ApplyEnUsCulture()
    {
        SetCurrentCulture("en-US");
    }
}
