/*
 * Checks, in one xUnit test kept out of parallel runs, that analytics events and errors sent
 * through reporter classes of the same name in three namespaces reach a recording SDK only while
 * consent is on and an SDK is set. The recording SDK keeps each event name with its parameters and
 * each error message in call order. The final assertions filter those lists by the messages this
 * test sent, so anything else reaching the SDK does not fail the test. The finally block resets
 * the process-wide SDK and consent so later tests start without either.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.Helpers.YandexMetrica;
using Xunit;

namespace Brirarel.Tests
{
    /// <summary>
    /// The analytics reporter's consent and SDK are process-wide, so these tests run alone.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class AnalyticsReporterState
    {
        public const string Name = "Analytics reporter state";
    }

    [Collection(AnalyticsReporterState.Name)]
    public class AppServicesTests
    {
        // Analytics consent: whichever form of the reporter the code calls, events and
        // errors reach the SDK the Android part hands in only while consent is applied; the review
        // prompt counts analytics as enabled only when a report would arrive.
        [Fact]
        public void ReportsReachTheHandedInSdkOnlyWithConsent()
        {
            var sdk = new RecordingSdk();
            var injected = new YandexMetricaReporter();
            var sent = new[] { "denied event", "settings changed", "rated 2", "without sdk", "denied error", "crash" };

            try
            {
                YandexMetricaReporter.SetSdk(sdk);
                global::SharedLogic.YandexMetricaReporter.IsEnabled = false;
                Core.Helpers.SharedLogic.YandexMetricaReporter.ReportEvent("denied event");
                Core.Helpers.SharedLogic.YandexMetricaReporter.ReportError(new InvalidOperationException(), "denied error");
                Assert.False(injected.IsEnabled);

                Core.Helpers.SharedLogic.YandexMetricaReporter.IsEnabled = true;
                global::SharedLogic.YandexMetricaReporter.ReportEvent("settings changed", new Dictionary<string, string> { { "hideBar", "True" } });
                injected.ReportEvent("rated 2");
                Core.Helpers.SharedLogic.YandexMetricaReporter.ReportError(new InvalidOperationException(), "crash");
                Assert.True(injected.IsEnabled);

                // With the SDK removed, the instance reports disabled even though consent is still
                // on, and the event sent next is expected to be lost.
                YandexMetricaReporter.SetSdk(null);
                injected.ReportEvent("without sdk");
                Assert.False(injected.IsEnabled);

                // Of the six messages, only the two events and the one error sent between enabling
                // consent and removing the SDK are expected to arrive. "denied event" and "denied
                // error" come before consent, and "without sdk" comes after SetSdk(null).
                Assert.Equal(new[] { "settings changed", "rated 2" }, sdk.Events.Select(e => e.Name).Where(sent.Contains));
                Assert.Equal("True", sdk.Events.First(e => e.Name == "settings changed").Parameters["hideBar"]);
                Assert.Equal(new[] { "crash" }, sdk.Errors.Where(sent.Contains));
            }
            finally
            {
                YandexMetricaReporter.SetSdk(null);
                YandexMetricaReporter.IsConsentGiven = false;
            }
        }

        private class RecordingSdk : IYandexMetricaSdk
        {
            public List<(string Name, IDictionary<string, string> Parameters)> Events { get; } = new List<(string, IDictionary<string, string>)>();

            public List<string> Errors { get; } = new List<string>();

            public void ReportEvent(string eventName, IDictionary<string, string> parameters)
            {
                Events.Add((eventName, parameters));
            }

            public void ReportError(string message, Exception exception)
            {
                Errors.Add(message);
            }
        }
    }
}
