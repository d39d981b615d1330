using System;
using System.Globalization;
using Core.Helpers.GUI.Utils;
using Xamarin.Forms;

namespace Core.Helpers.GUI.ValueConverters
{
    /// <summary>
    /// An enum value as the text of its [Description] key in the current language; other values
    /// as their ToString().
    /// </summary>
    public class EnumToLocalizedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is Enum enumValue ? enumValue.GetLocalizedDescription() : value?.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
