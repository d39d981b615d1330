/*
 * Lays out a horizontal row inside a ClickableFrame whose normal, released and pressed background
 * colours come from theme resources. The icon, label and arrow bind with source: this to the
 * button's own bindable properties. Setting Icon, Text, Size, IsRedirecting, TextColor or
 * IconColor therefore restyles the row in place without rebuilding it.
 */
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Clickable row of an icon Size units square in IconColor and Text in TextColor; with
    /// IsRedirecting an arrow at the end shows that the row opens another page.
    /// </summary>
    public class ImageTextButton : ClickableFrame
    {
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(ImageTextButton), default(ImageSource));
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(ImageTextButton), default(string));
        /// <summary>
        /// Bound to both WidthRequest and HeightRequest of the icon, so the icon stays square, 18
        /// by 18 unless set.
        /// </summary>
        public static readonly BindableProperty SizeProperty = BindableProperty.Create(nameof(Size), typeof(double), typeof(ImageTextButton), 18d);
        public static readonly BindableProperty IsRedirectingProperty = BindableProperty.Create(nameof(IsRedirecting), typeof(bool), typeof(ImageTextButton), false);
        /// <summary>
        /// Color.Default leaves the label's platform text colour; no theme resource backs this one,
        /// so callers set it for a themed look.
        /// </summary>
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(ImageTextButton), Color.Default);
        /// <summary>
        /// Tints both the leading icon and the trailing arrow.
        /// </summary>
        public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(ImageTextButton), Color.Default);

        public ImageTextButton()
        {
            // The row is 48 high with 24 on the left and 16 on the right, the same shape as
            // RedirectingTextButton, so the two kinds of row line up in one list.
            HasShadow = false;
            Padding = new Thickness(24, 0, 16, 0);
            HeightRequest = 48;
            // Normal and released share White100, so the row returns to its resting colour after a
            // press; Gray20 shows only while pressed.
            SetDynamicResource(BackgroundColorProperty, "White100");
            SetDynamicResource(BackgroundColorOnReleasedProperty, "White100");
            SetDynamicResource(BackgroundColorOnPressedProperty, "Gray20");

            var icon = new TintedImage { VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(Icon), source: this));
            icon.SetBinding(WidthRequestProperty, new Binding(nameof(Size), source: this));
            icon.SetBinding(HeightRequestProperty, new Binding(nameof(Size), source: this));
            icon.SetBinding(TintedImage.TintColorProperty, new Binding(nameof(IconColor), source: this));

            var text = new Label
            {
                FontSize = Styles.FontSizes.Basic16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            text.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            text.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));

            var arrow = new TintedImage { Source = "icon_arrow_right18px", VerticalOptions = LayoutOptions.Center };
            // A hidden arrow is left out of the StackLayout's layout, so without IsRedirecting the
            // text can use its width.
            arrow.SetBinding(IsVisibleProperty, new Binding(nameof(IsRedirecting), source: this));
            arrow.SetBinding(TintedImage.TintColorProperty, new Binding(nameof(IconColor), source: this));

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                Children = { icon, text, arrow }
            };
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public double Size
        {
            get => (double)GetValue(SizeProperty);
            set => SetValue(SizeProperty, value);
        }

        public bool IsRedirecting
        {
            get => (bool)GetValue(IsRedirectingProperty);
            set => SetValue(IsRedirectingProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color IconColor
        {
            get => (Color)GetValue(IconColorProperty);
            set => SetValue(IconColorProperty, value);
        }
    }
}
