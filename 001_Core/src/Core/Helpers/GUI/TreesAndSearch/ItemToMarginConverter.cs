using System;
using System.Globalization;
using Xamarin.Forms;

namespace Core.Helpers.GUI.TreesAndSearch
{
    /// <summary>
    /// Indents a tree row by its node's level, so children sit to the right of their folder.
    /// </summary>
    public class ItemToMarginConverter : IValueConverter
    {
        private const double LeftMargin = 10;
        private const double IndentPerLevel = 20;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var level = (value as TreeNodeVm)?.Level ?? 0;
            return new Thickness(LeftMargin + level * IndentPerLevel, 0, 0, 0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
