using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Switch whose track is tinted OnColor when on and OffTintColor when off; the platform
    /// renderer applies the tint, and Color.Default leaves the theme's track.
    /// </summary>
    public class CustomSwitch : Switch
    {
        public static readonly BindableProperty OffTintColorProperty = BindableProperty.Create(nameof(OffTintColor), typeof(Color), typeof(CustomSwitch), Color.Default);

        public Color OffTintColor
        {
            get => (Color)GetValue(OffTintColorProperty);
            set => SetValue(OffTintColorProperty, value);
        }
    }
}
