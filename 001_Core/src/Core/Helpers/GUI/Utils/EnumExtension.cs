using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Core.Helpers.Localization;

namespace Core.Helpers.GUI.Utils
{
    /// <summary>
    /// Texts for enum values. A value's [Description] holds the resource key of its text, or a
    /// fixed name where the text is not translated.
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// The value's [Description], or its name when it has none. Aliases of a value share its
        /// description.
        /// </summary>
        public static string GetDescription(this Enum value)
        {
            return FindDescription(value) ?? value.ToString();
        }

        /// <summary>
        /// The text of the description key in the current language; the key itself when there is
        /// no text for it, and the value's name when it has no description.
        /// </summary>
        public static string GetLocalizedDescription(this Enum value)
        {
            var key = FindDescription(value);
            if (key == null)
            {
                return value.ToString();
            }

            var text = LocalizationManager.Instance.Translate(key);
            return string.IsNullOrEmpty(text) ? key : text;
        }

        private static string FindDescription(Enum value)
        {
            return value.GetType()
                .GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(field => Equals(field.GetValue(null), value))
                .Select(field => field.GetCustomAttribute<DescriptionAttribute>()?.Description)
                .FirstOrDefault(description => description != null);
        }
    }
}
