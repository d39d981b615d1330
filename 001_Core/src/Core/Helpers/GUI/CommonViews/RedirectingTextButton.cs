/*
 * Builds a fixed row inside a ClickableFrame, with the same padding, height and state colours as
 * ImageTextButton. The main label binds to Text and the smaller grey label binds to SubText.
 * OnSubTextChanged shows the smaller label only while SubText has characters. Its own bindable
 * properties are just these two strings, and all colours come from theme resources.
 */
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Clickable settings row that opens another page: Text, then SubText (a current value, left
    /// out while empty) and an arrow at the end.
    /// </summary>
    public class RedirectingTextButton : ClickableFrame
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(RedirectingTextButton), default(string));
        /// <summary>
        /// Besides the binding, the change handler is what hides the label for an empty value; the
        /// binding alone would leave a blank label in the row.
        /// </summary>
        public static readonly BindableProperty SubTextProperty = BindableProperty.Create(nameof(SubText), typeof(string), typeof(RedirectingTextButton), default(string), propertyChanged: OnSubTextChanged);

        private readonly Label _subText;

        public RedirectingTextButton()
        {
            HasShadow = false;
            Padding = new Thickness(24, 0, 16, 0);
            HeightRequest = 48;
            SetDynamicResource(BackgroundColorProperty, "White100");
            SetDynamicResource(BackgroundColorOnReleasedProperty, "White100");
            SetDynamicResource(BackgroundColorOnPressedProperty, "Gray20");

            // FillAndExpand gives the main text the free width, so SubText and the arrow sit at
            // the right end; when space runs short, TailTruncation cuts the main text, not the
            // value.
            var text = new Label
            {
                FontSize = Styles.FontSizes.Basic16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                LineBreakMode = LineBreakMode.TailTruncation
            };
            text.SetDynamicResource(Label.TextColorProperty, "Dark100");
            text.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));

            // Starts hidden because the change handler does not run for the default null.
            _subText = new Label
            {
                FontSize = Styles.FontSizes.Small14,
                VerticalOptions = LayoutOptions.Center,
                IsVisible = false
            };
            _subText.SetDynamicResource(Label.TextColorProperty, "Gray100");
            _subText.SetBinding(Label.TextProperty, new Binding(nameof(SubText), source: this));

            var arrow = new TintedImage { Source = "icon_arrow_right18px", VerticalOptions = LayoutOptions.Center };
            arrow.SetDynamicResource(TintedImage.TintColorProperty, "Gray100");

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 8,
                Children = { text, _subText, arrow }
            };
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public string SubText
        {
            get => (string)GetValue(SubTextProperty);
            set => SetValue(SubTextProperty, value);
        }

        /// <summary>
        /// Null and "" both hide the label, and any other string shows it, e.g. "Auto"; a hidden
        /// label leaves no extra gap before the arrow.
        /// </summary>
        private static void OnSubTextChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((RedirectingTextButton)bindable)._subText.IsVisible = !string.IsNullOrEmpty((string)newValue);
        }
    }
}
