/*
 * One-way binding converter that multiplies a numeric bound value by a relative size factor.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Core.Helpers.Services
{
    class RelativeContentSizeConverter : IValueConverter
    {
        private double relativeSize;

        public double RelativeSize 
        {
            get
            {
                return relativeSize;
            }
            // Zero is stored as 1, meaning full size. Values above 1 are read as percentages, so
            // 50 becomes 0.5, while values up to 1 are kept as fractions.
            set
            {
                if (value == 0)
                    relativeSize = 1;
                else if (value > 1)
                    relativeSize = value / 100;
                else
                    relativeSize = value;
            }
        }        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Parses the value's string form with the current thread culture, not the culture
            // argument; a non-numeric value makes Parse throw.
            var doubleValue = Double.Parse(value.ToString());
            return RelativeSize * doubleValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back always throws, so this converter suits only one-way bindings.
            throw new NotImplementedException();
        }
    }
}
