using System;
using System.Globalization;
using Xamarin.Forms;

namespace Core.Helpers.GUI.ValueConverters
{
    /// <summary>
    /// True for false and false for true, both ways; a value that is not a bool counts as false.
    /// </summary>
    public class InverseBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(value is bool b && b);
        }
    }
}
