/*
 * Converts a bound value to a bool for one-way bindings only; ConvertBack throws, so a TwoWay
 * binding fails when it writes back.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Core.Helpers.GUI.ValueConverters
{
    /// <summary>
    /// True when the text is null or empty.
    /// </summary>
    public class EmptyStringToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Values that are not strings go through ToString(): null and "" give true, while " "
            // or the number 0 give false.
            return string.IsNullOrEmpty(value?.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
