/*
 * Per-brand settings: the Brand, whether language settings are offered and which languages, cloud
 * and privacy pages, the app store URL, and the support and UX emails.
 */
using System.Collections.Generic;
using Core.Helpers.Helpers;

namespace Core.Helpers.Rebranding {
  public interface IRebranding {
    Brand Brand { get; }
    bool AreLanguageSettingsAvailable { get; }
    string CloudWebsite { get; }
    string AboutCloudWebsite { get; }
    string SupportEmail { get; }
    string UxEmail { get; }
    string PrivacyPolicyPage { get; }
    string AppstoreUrl { get; }
    List<Language> AvailableLanguages { get; }
    }
}
