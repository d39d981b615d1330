/*
 * Builds a three-column grid with the icon on the left, the title above the summary in the middle,
 * and the switch on the right spanning both rows. Each child view binds to this view's own
 * bindable properties, so callers only set or bind those properties. The summary colour is the one
 * value not bound: a property-changed callback swaps its resource key instead. Colours come from
 * dynamic resource keys, so they follow the app's resource dictionary at run time.
 */
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Settings row with a switch: optional Icon, Title and, while HasSummary is set, SummaryText
    /// under it (in red when IsSummaryWarning). IsToggled binds two-way; a tap anywhere on the row
    /// toggles it.
    /// </summary>
    public class SwitchField : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SwitchField), default(string));
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(SwitchField), default(ImageSource));
        /// <summary>
        /// Two-way by default, so a page binding IsToggled without a mode still gets the user's
        /// changes, whether they come from the switch or from a tap on the row.
        /// </summary>
        public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(SwitchField), false, BindingMode.TwoWay);
        public static readonly BindableProperty HasSummaryProperty = BindableProperty.Create(nameof(HasSummary), typeof(bool), typeof(SwitchField), false);
        public static readonly BindableProperty SummaryTextProperty = BindableProperty.Create(nameof(SummaryText), typeof(string), typeof(SwitchField), default(string));
        /// <summary>
        /// The callback runs only when the value changes, so the default false never fires it; the
        /// constructor's Gray100 already matches that state.
        /// </summary>
        public static readonly BindableProperty IsSummaryWarningProperty = BindableProperty.Create(nameof(IsSummaryWarning), typeof(bool), typeof(SwitchField), false, propertyChanged: OnIsSummaryWarningChanged);

        /// <summary>
        /// Kept as a field because the static change callback has to reach this instance's summary
        /// label to recolour it.
        /// </summary>
        private readonly Label _summary;

        public SwitchField()
        {
            var icon = new TintedImage { VerticalOptions = LayoutOptions.Center };
            // Dynamic rather than a fixed colour, so the tint follows the Gray100 resource if the
            // dictionary is swapped later.
            icon.SetDynamicResource(TintedImage.TintColorProperty, "Gray100");
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(Icon), source: this));

            var title = new Label { FontSize = Styles.FontSizes.Basic16, VerticalOptions = LayoutOptions.Center };
            title.SetDynamicResource(Label.TextColorProperty, "Dark100");
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            _summary = new Label { FontSize = Styles.FontSizes.Small14 };
            _summary.SetDynamicResource(Label.TextColorProperty, "Gray100");
            _summary.SetBinding(Label.TextProperty, new Binding(nameof(SummaryText), source: this));
            // Hidden rather than removed, so the grid keeps its layout and the summary appears
            // again as soon as HasSummary turns true.
            _summary.SetBinding(IsVisibleProperty, new Binding(nameof(HasSummary), source: this));

            var toggle = new Switch { VerticalOptions = LayoutOptions.Center };
            toggle.SetDynamicResource(Switch.OnColorProperty, "Accent100");
            // This two-way link and the outer two-way IsToggled form a chain: switch to IsToggled
            // to the page's binding, and back the same way.
            toggle.SetBinding(Switch.IsToggledProperty, new Binding(nameof(IsToggled), BindingMode.TwoWay, source: this));

            var layout = new Grid
            {
                Padding = new Thickness(24, 8),
                ColumnSpacing = 16,
                RowSpacing = 2,
                MinimumHeightRequest = 48,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star },
                    new ColumnDefinition { Width = GridLength.Auto }
                }
            };
            layout.Children.Add(icon, 0, 0);
            layout.Children.Add(title, 1, 0);
            layout.Children.Add(_summary, 1, 1);
            // The arguments are left, right, top and bottom, so the switch takes column 2 and rows
            // 0 to 1 and centres itself against the title and summary together.
            layout.Children.Add(toggle, 2, 3, 0, 2);

            var tap = new TapGestureRecognizer();
            // Only IsToggled is flipped; the switch follows through the two-way binding, so the
            // row and the switch cannot get out of step.
            tap.Tapped += (sender, e) => IsToggled = !IsToggled;
            layout.GestureRecognizers.Add(tap);

            Content = layout;
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public bool IsToggled
        {
            get => (bool)GetValue(IsToggledProperty);
            set => SetValue(IsToggledProperty, value);
        }

        public bool HasSummary
        {
            get => (bool)GetValue(HasSummaryProperty);
            set => SetValue(HasSummaryProperty, value);
        }

        public string SummaryText
        {
            get => (string)GetValue(SummaryTextProperty);
            set => SetValue(SummaryTextProperty, value);
        }

        public bool IsSummaryWarning
        {
            get => (bool)GetValue(IsSummaryWarningProperty);
            set => SetValue(IsSummaryWarningProperty, value);
        }

        /// <summary>
        /// True selects Red100 and false selects Gray100; setting a new dynamic resource replaces
        /// the key set in the constructor.
        /// </summary>
        private static void OnIsSummaryWarningChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((SwitchField)bindable)._summary.SetDynamicResource(Label.TextColorProperty, (bool)newValue ? "Red100" : "Gray100");
        }
    }
}
