using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// ImageButton whose image is drawn in TintColor, the way TintedImage draws its image. The
    /// platform renderer does the tinting; Color.Default leaves the image as it is.
    /// </summary>
    public class TintedImageButton : ImageButton
    {
        public static readonly BindableProperty TintColorProperty = BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(TintedImageButton), Color.Default);

        public Color TintColor
        {
            get => (Color)GetValue(TintColorProperty);
            set => SetValue(TintColorProperty, value);
        }
    }
}
