// Stands in for Plugin.CrossPlatformTintedImage's TintedImage: an Image with a bindable TintColor,
// created in code (ServersManagementPage) and in many XAML files, where Styles and DataTriggers set
// TintColor. Without a platform renderer the tint is only held, not drawn.
using Xamarin.Forms;

namespace Plugin.CrossPlatformTintedImage.Abstractions
{
    public class TintedImage : Image
    {
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImage), Color.Transparent);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
