using System;
using System.Collections.Generic;
using Core.Helpers.Logging;
using Reporter = Core.Helpers.YandexMetrica.YandexMetricaReporter;

namespace Core.Helpers.SharedLogic
{
    /// <summary>
    /// The analytics reporter as the shared code and the Android part call it, statically. Every
    /// call goes to Core.Helpers.YandexMetrica.YandexMetricaReporter, which keeps the consent.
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

        public static void ReportError(Exception exception, string message)
        {
            Reporter.ReportError(exception, message);
        }

        public static void SetLogger(ILogger logger)
        {
            Reporter.SetLogger(logger);
        }
    }
}
