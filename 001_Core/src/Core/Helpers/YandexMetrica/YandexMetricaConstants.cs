namespace Core.Helpers.YandexMetrica
{
    /// <summary>
    /// Values the analytics SDK is activated with.
    /// </summary>
    public static class YandexMetricaConstants
    {
        /// <summary>
        /// The application's AppMetrica API key, a placeholder to be replaced by the real key for
        /// a release build. An empty key turns the consent request off.
        /// </summary>
        public const string YandexMetricaApiKey = "YOUR_APPMETRICA_API_KEY";
    }
}
