using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Core.Helpers.GUI.Dialogs;
using Core.Helpers.Helpers;
using Core.Helpers.Localization;
using Core.Helpers.Network;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xunit;

namespace Brirarel.Tests
{
    public class LocalizationTests
    {
        // A translated text is bound to the key's shared LocalizationData. What SetLanguage owes the
        // bound texts is one refresh per real change of language, none when the language stays the
        // same.
        [Fact]
        public void SetLanguageRefreshesTranslatedTextsOncePerChange()
        {
            var manager = LocalizationManager.Instance;
            manager.SetLanguage(Language.En);
            var binding = (Binding)((IMarkupExtension<BindingBase>)new TranslateExtension { Key = "Cancel" }).ProvideValue(null);
            var data = Assert.IsType<LocalizationData>(binding.Source);
            var refreshes = new List<string>();
            data.PropertyChanged += (sender, e) => refreshes.Add(e.PropertyName);

            try
            {
                manager.SetLanguage(Language.Ru);
                manager.SetLanguage(Language.Ru);

                Assert.Same(manager.GetLocalizationData("Cancel"), data);
                Assert.Equal(nameof(LocalizationData.Value), binding.Path);
                Assert.Equal(new[] { nameof(LocalizationData.Value) }, refreshes);
                Assert.Equal("ru-RU", LocalizationResource.Culture.Name);
                Assert.Equal("Отмена", data.Value);
                Assert.Equal("Отмена", LocalizationResource.Cancel);
            }
            finally
            {
                manager.SetLanguage(Language.En);
            }
        }

        // The [Description] of these enums is the resource key of the text shown for the value.
        [Theory]
        [InlineData(typeof(ServerConnectionState))]
        [InlineData(typeof(MessageDialogType))]
        [InlineData(typeof(Language))]
        [InlineData(typeof(ProportionMode))]
        public void EnumDescriptionKeysHaveTexts(Type enumType)
        {
            var keys = enumType.GetFields()
                .Select(field => field.GetCustomAttributes(typeof(DescriptionAttribute), false).Cast<DescriptionAttribute>().FirstOrDefault())
                .Where(description => description != null)
                .Select(description => description.Description);

            Assert.All(keys, key => Assert.False(string.IsNullOrEmpty(LocalizationManager.Instance.Translate(key)), key));
        }
    }
}
