using System;
using System.Globalization;
using Core.Helpers.Helpers;
using Xamarin.Forms;

namespace Core.Helpers.GUI.ValueConverters
{
    /// <summary>
    /// The icon of a view's layout: "icon_grid_" and the GridType's name in lower case, e.g.
    /// icon_grid_four or icon_grid_sixcustom. None, or a value that is not a GridType, has none.
    /// </summary>
    public class GridTypeToIconSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is GridType gridType) || gridType == GridType.None)
            {
                return null;
            }

            return ImageSource.FromFile("icon_grid_" + gridType.ToString().ToLowerInvariant());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
