using System;
using System.Globalization;
using Core.Helpers.GUI.Styles;
using Xamarin.Forms;

namespace Core.Helpers.GUI.TreesAndSearch
{
    /// <summary>
    /// Stripes the tree rows: IsEven rows are white, the others light gray.
    /// </summary>
    public class ItemRowToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool isEven && !isEven ? ColorResources.LightGray50 : Color.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
