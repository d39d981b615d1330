/*
 * Keeps one shared instance that turns a Language value into a CultureInfo, hands that culture to
 * LocalizationResource and to every cached LocalizationData, then raises LanguageChanged.
 * GetLocalizationData keeps one object per key, which is what lets SetLanguage refresh them all at
 * once. Translate reads strings for CurrentCulture from the resource set named by ResourceId.
 */
namespace Core.Helpers.Localization {
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using System.Resources;
    using Core.Helpers.Helpers;

    /// <summary>
    /// Типа сервис локализации. Умеет менять текущий язык и по ключам выдавать текст текущего языка.
    /// </summary>
    public class LocalizationManager {
        /// <summary>
        /// Base name of the embedded resource set, looked up in the assembly that contains
        /// TranslateExtension.
        /// </summary>
        private const string ResourceId = "Core.Helpers.Localization.LocalizationResource";

        private static LocalizationManager _localizationManager;
        private readonly ResourceManager _resourceManager;
        private readonly Dictionary<string, LocalizationData> _keyToLocalizationDataDictionary = new Dictionary<string, LocalizationData>();

        public event EventHandler<Language> LanguageChanged;

        public CultureInfo CurrentCulture { get; private set; }

        public static LocalizationManager Instance {
            get {
                // Created lazily on first access with no lock, so the first access decides when
                // the ResourceManager is built.
                return _localizationManager ?? (_localizationManager = new LocalizationManager());
            }
        }

        private LocalizationManager() {
            _resourceManager = new ResourceManager(ResourceId, typeof(TranslateExtension).GetTypeInfo().Assembly);
        }

        public void SetLanguage(Language language) {
            CultureInfo culture;
            switch (language) {
                case Language.Ru:
                    culture = new CultureInfo("ru-RU", false);
                    break;
                case Language.En:
                    culture = new CultureInfo("en-US", false);
                    break;
                default:
                    culture = CultureInfo.CurrentCulture;
                    break;
            }

            // The first call always goes on, because CurrentCulture starts as null. A later call
            // that resolves to an equal culture returns early, so no LocalizationData is refreshed
            // and no event is raised.
            if (CurrentCulture != null && CurrentCulture.Equals(culture)) {
                return;
            }

            CurrentCulture = culture;

            LocalizationResource.Culture = CurrentCulture;

            foreach (var localizationData in _keyToLocalizationDataDictionary.Values) {
                localizationData.ChangeLanguage();
            }

            // Subscribers receive the requested Language rather than the culture it resolved to.
            // Values other than Ru and En fall back to the system culture.
            LanguageChanged?.Invoke(this, language);
        }

        public LocalizationData GetLocalizationData(string key) {
            // Repeated keys return the same instance, and a null key makes the dictionary throw
            // ArgumentNullException.
            if (_keyToLocalizationDataDictionary.TryGetValue(key, out var localizationData)) {
                return localizationData;
            }
            else {
                localizationData = new LocalizationData(key);
                _keyToLocalizationDataDictionary.Add(key, localizationData);
                return localizationData;
            }
        }

        public string Translate(string key) {
            // Before the first SetLanguage call, CurrentCulture is null and ResourceManager uses
            // the current UI culture. A key with no entry yields null.
            var val = _resourceManager.GetString(key, CurrentCulture);
            return val;
        }
    }
}
