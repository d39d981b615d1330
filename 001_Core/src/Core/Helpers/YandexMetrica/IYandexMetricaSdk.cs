using System;
using System.Collections.Generic;

namespace Core.Helpers.YandexMetrica
{
    /// <summary>
    /// The reporting calls of the AppMetrica SDK, which only the platform project can reach. It
    /// hands an implementation to <see cref="YandexMetricaReporter.SetSdk"/> once it has activated
    /// the SDK.
    /// </summary>
    public interface IYandexMetricaSdk
    {
        /// <summary>
        /// parameters is null for an event without attributes.
        /// </summary>
        void ReportEvent(string eventName, IDictionary<string, string> parameters);

        /// <summary>
        /// exception may be null when the failure carried no exception object.
        /// </summary>
        void ReportError(string message, Exception exception);
    }
}
