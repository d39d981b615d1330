using System.Collections.Generic;
using Core.Helpers.Helpers;
using Core.Helpers.Rebranding;

namespace Core.Helpers.SharedLogic
{
    /// <summary>
    /// The brand's values for code that reads them statically, taken from the Brirarel brand's
    /// IRebranding.
    /// </summary>
    public static class Rebranding
    {
        private static readonly IRebranding _brand = new BrirarelRebranding();

        /// <summary>
        /// A new list on each read, as BrirarelRebranding gives it; the first entry is the default
        /// language.
        /// </summary>
        public static List<Language> AvailableLanguages => _brand.AvailableLanguages;

        public static bool AreLanguageSettingsAvailable => _brand.AreLanguageSettingsAvailable;

        public static string PrivacyPolicyPage => _brand.PrivacyPolicyPage;

        public static string SupportEmail => _brand.SupportEmail;

        public static string UxEmail => _brand.UxEmail;
    }
}
