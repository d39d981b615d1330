/*
 * Maps a QuickCommandIconType to the 18px image file drawn on a quick command, for one-way
 * bindings from the view. Any other value, null included, gives no image instead of an error, and
 * converting back throws.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Core.Helpers.SmartAssistant.Chat
{
    /// <summary>
    /// The icon drawn on a quick command of the panel for its QuickCommandIconType.
    /// </summary>
    public class QuickCommandIconTypeToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value of another type, or null, gets no image rather than an exception.
            if (!(value is QuickCommandIconType iconType))
            {
                return null;
            }

            switch (iconType)
            {
                case QuickCommandIconType.Channel:
                    return ImageSource.FromFile("icon_camera18px");
                case QuickCommandIconType.Views:
                    return ImageSource.FromFile("icon_views18px");
                case QuickCommandIconType.User:
                    return ImageSource.FromFile("icon_user18px");
                case QuickCommandIconType.Home:
                    return ImageSource.FromFile("icon_home18px");
                case QuickCommandIconType.Report:
                    return ImageSource.FromFile("icon_report18px");
                case QuickCommandIconType.CheckAll:
                    return ImageSource.FromFile("icon_check_all18px");
                case QuickCommandIconType.Notification:
                    return ImageSource.FromFile("icon_bell18px");
                case QuickCommandIconType.Clock:
                    return ImageSource.FromFile("icon_clock18px");
                // An enum member without a case here gets no image, so a new icon type needs its
                // own case.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only conversion from source to target is supported, so a TwoWay binding on this
            // converter throws here.
            throw new NotSupportedException();
        }
    }
}
