using System.Collections.Generic;
using Core.Helpers.Helpers;
using Core.Helpers.Network;
using Reporter = Core.Helpers.YandexMetrica.YandexMetricaReporter;

/// <summary>
/// Services shared by the whole app, as code reaches them with <c>using static SharedLogic;</c>
/// or by the qualified name outside Core.Helpers (where SharedLogic.X means the namespace
/// Core.Helpers.SharedLogic instead). Both forms reach the same instances.
/// </summary>
public static class SharedLogic
{
    /// <summary>
    /// The one HttpClient for video streams and API requests. Callers set the authorization header
    /// before each request, as SharedHttpClientProvider asks.
    /// </summary>
    public static SharedHttpClientProvider SharedHttpClient { get; } = new SharedHttpClientProvider();

    /// <summary>
    /// Core.Helpers.SharedLogic.Rebranding under this name.
    /// </summary>
    public static class Rebranding
    {
        public static List<Language> AvailableLanguages => Core.Helpers.SharedLogic.Rebranding.AvailableLanguages;
    }

    /// <summary>
    /// Core.Helpers.YandexMetrica.YandexMetricaReporter under this name.
    /// </summary>
    public static class YandexMetricaReporter
    {
        /// <summary>
        /// Applies the user's consent; false stops all reports.
        /// </summary>
        public static bool IsEnabled
        {
            set => Reporter.IsConsentGiven = value;
        }

        public static void ReportEvent(string eventName, IDictionary<string, string> parameters = null)
        {
            Reporter.Report(eventName, parameters);
        }
    }
}
