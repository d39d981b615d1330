using System;
using System.Collections.Generic;
using Core.Helpers.Logging;

namespace Core.Helpers.YandexMetrica
{
    /// <summary>
    /// Sends analytics events and errors to AppMetrica. Nothing leaves the device unless the
    /// user's consent is applied (IsConsentGiven) and the platform has handed in the activated SDK
    /// (SetSdk); otherwise reports are dropped. The state is shared: every instance and the static
    /// SharedLogic.YandexMetricaReporter forms report through the same switch.
    /// </summary>
    public class YandexMetricaReporter
    {
        private static volatile bool _isConsentGiven;
        private static volatile IYandexMetricaSdk _sdk;
        private static volatile ILogger _logger;

        /// <summary>
        /// True while reports reach analytics: consent applied and the SDK handed in. Consent
        /// given during this run counts only once the platform has activated the SDK.
        /// </summary>
        public bool IsEnabled => _isConsentGiven && _sdk != null;

        /// <summary>
        /// The user's consent as applied to the running app: set at start from the stored setting
        /// and when the user answers the agreement. The SharedLogic forms call it IsEnabled.
        /// </summary>
        public static bool IsConsentGiven
        {
            get => _isConsentGiven;
            set => _isConsentGiven = value;
        }

        public void ReportEvent(string eventName, IDictionary<string, string> parameters = null)
        {
            Report(eventName, parameters);
        }

        /// <summary>
        /// Whether the app asks the user for analytics consent at all: only a build that carries an
        /// API key can send anything.
        /// </summary>
        public static bool IsYandexMetricaAgreementEnabled()
        {
            return !string.IsNullOrEmpty(YandexMetricaConstants.YandexMetricaApiKey);
        }

        /// <summary>
        /// null takes the SDK away again, which stops all reports.
        /// </summary>
        public static void SetSdk(IYandexMetricaSdk sdk)
        {
            _sdk = sdk;
        }

        /// <summary>
        /// The logger that records reports the SDK refused.
        /// </summary>
        public static void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        public static void Report(string eventName, IDictionary<string, string> parameters = null)
        {
            var sdk = _sdk;
            if (!_isConsentGiven || sdk == null)
            {
                return;
            }

            try
            {
                sdk.ReportEvent(eventName, parameters);
            }
            catch (Exception e)
            {
                // Analytics never breaks the caller. The message-only overload is used because
                // the exception overload reports to analytics again.
                _logger?.LogError("7f0c2d1e-5b7a-4c39-9e61-2a8d4f3b6c05", $"Analytics event \"{eventName}\" was not sent: {e.Message}");
            }
        }

        public static void ReportError(Exception exception, string message)
        {
            var sdk = _sdk;
            if (!_isConsentGiven || sdk == null)
            {
                return;
            }

            try
            {
                sdk.ReportError(message, exception);
            }
            catch (Exception e)
            {
                _logger?.LogError("c3e9a4b7-1d26-4f58-8b0e-6f2a7d91c4e3", $"Analytics error \"{message}\" was not sent: {e.Message}");
            }
        }
    }
}
