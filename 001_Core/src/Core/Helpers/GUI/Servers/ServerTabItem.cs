/*
 * Shows a tab as one centred image whose source follows the ImageSource property and whose tint
 * follows the tab's selection. The constructor builds the image and binds it to this tab, and
 * OnPropertyChanged recolours it whenever IsSelected changes.
 */
using Core.Helpers.GUI.Styles;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Sharpnado.Presentation.Forms.CustomViews.Tabs;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Servers
{
    /// <summary>
    /// Tab of the servers page (self-managed systems or cloud accounts) shown as its ImageSource:
    /// accent-tinted while selected, white otherwise.
    /// </summary>
    public class ServerTabItem : TabItem
    {
        public static readonly BindableProperty ImageSourceProperty = BindableProperty.Create(nameof(ImageSource), typeof(ImageSource), typeof(ServerTabItem), default(ImageSource));

        private readonly TintedImage _image;

        public ServerTabItem()
        {
            _image = new TintedImage
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 8),
                TintColor = Color.White
            };
            // With source: this, the image follows this tab's ImageSource whatever the
            // BindingContext is.
            _image.SetBinding(Image.SourceProperty, new Binding(nameof(ImageSource), source: this));
            Content = _image;
        }

        public ImageSource ImageSource
        {
            get => (ImageSource)GetValue(ImageSourceProperty);
            set => SetValue(ImageSourceProperty, value);
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            // The null check covers property changes that arrive before the constructor has
            // assigned _image.
            if (propertyName == IsSelectedProperty.PropertyName && _image != null)
            {
                _image.TintColor = IsSelected ? ColorResources.Accent100 : Color.White;
            }
        }
    }
}
