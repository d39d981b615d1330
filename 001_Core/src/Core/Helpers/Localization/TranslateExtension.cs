using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.Localization
{
    /// <summary>
    /// XAML text by resource key. Gives a binding to the key's LocalizationData rather than the
    /// string, so the text follows LocalizationManager.SetLanguage. The service provider is not
    /// read, so ProvideValue(null) works from code.
    /// </summary>
    [ContentProperty(nameof(Key))]
    public class TranslateExtension : IMarkupExtension<BindingBase>
    {
        public string Key { get; set; }

        public BindingBase ProvideValue(IServiceProvider serviceProvider)
        {
            var localizationData = LocalizationManager.Instance.GetLocalizationData(Key);
            return new Binding(nameof(LocalizationData.Value), BindingMode.OneWay, source: localizationData);
        }

        object IMarkupExtension.ProvideValue(IServiceProvider serviceProvider)
        {
            return ProvideValue(serviceProvider);
        }
    }
}
