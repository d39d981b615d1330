/*
 * Supplies fixed brand values for the Brirarel brand through the rebranding interface. Only the
 * cloud website is read from the environment, and it falls back to a fixed host when ReadAddress
 * returns null.
 */
using Core.Helpers.AppEnvironment;
using Core.Helpers.Helpers;

using System.Collections.Generic;

namespace Core.Helpers.Rebranding
{
    /// <summary>
    /// Brand settings for Brirarel: contacts, policy link, store review link and the languages
    /// offered.
    /// </summary>
    public class BrirarelRebranding : IRebranding
    {
        public Brand Brand => Brand.Brirarel;

        public bool AreLanguageSettingsAvailable => true;

        public string CloudWebsite => BaseEnvironmentService.ReadAddress(BaseEnvironmentService.CloudWebsiteVariable) ?? "cloud.vendor.example";

        public string AboutCloudWebsite => "pro.vendor.example/mcloud";

        public string SupportEmail => "support@vendor.example";

        public string UxEmail => "ux@vendor.example";

        public string PrivacyPolicyPage => "http://vendor.example/o-kompanii/politika-kompanii-obrabotki-personalnyix-dannyix-redakcziya.html";

        public string AppstoreUrl => "itms://itunes.apple.com/us/app/video-app/idYOUR_APP_ID?l=ru&ls=1&mt=8&action=write-review";

        /// <summary>
        /// A new list is built on each read, so a caller that changes it does not affect later
        /// reads.
        /// </summary>
        public List<Language> AvailableLanguages => new List<Language>()
        {
           Language.Ru,
           Language.En
        };
    }
}
