/*
 * Builds a settings row with a hidden inline editor under it. A tap on the row copies the bounds
 * and Value into a Stepper and shows the editor. Done writes the stepper's number back to Value
 * and hides the editor; Cancel only hides it. The pending number lives only in the _stepper field,
 * which the constructor's handlers, OpenEditor and CloseEditor share. Bounds are copied only when
 * the editor opens, so changing MinNumber or MaxNumber while it is open takes effect at the next
 * open.
 */
using Xamarin.Forms;

namespace Core.Helpers.GUI.Settings
{
    /// <summary>
    /// Settings row for a whole number from MinNumber to MaxNumber: Title, the current Value and,
    /// while HasSummary is set, SummaryText. A tap opens an editor under the row where the number
    /// is stepped; DoneText keeps it as Value, CancelText drops it. Value binds two-way.
    /// </summary>
    public class CustomNumberPicker : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(CustomNumberPicker), default(string));
        /// <summary>
        /// Because the default mode is TwoWay, the assignment made on Done reaches the bound source
        /// even if the binding names no mode.
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create(nameof(Value), typeof(int), typeof(CustomNumberPicker), 0, BindingMode.TwoWay);
        public static readonly BindableProperty MinNumberProperty = BindableProperty.Create(nameof(MinNumber), typeof(int), typeof(CustomNumberPicker), 0);
        /// <summary>
        /// With these defaults and no bounds set, the range is 0 to 100.
        /// </summary>
        public static readonly BindableProperty MaxNumberProperty = BindableProperty.Create(nameof(MaxNumber), typeof(int), typeof(CustomNumberPicker), 100);
        public static readonly BindableProperty HasSummaryProperty = BindableProperty.Create(nameof(HasSummary), typeof(bool), typeof(CustomNumberPicker), false);
        public static readonly BindableProperty SummaryTextProperty = BindableProperty.Create(nameof(SummaryText), typeof(string), typeof(CustomNumberPicker), default(string));
        public static readonly BindableProperty DoneTextProperty = BindableProperty.Create(nameof(DoneText), typeof(string), typeof(CustomNumberPicker), default(string));
        public static readonly BindableProperty CancelTextProperty = BindableProperty.Create(nameof(CancelText), typeof(string), typeof(CustomNumberPicker), default(string));

        /// <summary>
        /// Holds the number being edited, so Value stays unchanged until Done.
        /// </summary>
        private readonly Stepper _stepper;
        private readonly View _editor;

        public CustomNumberPicker()
        {
            var title = new Label { FontSize = Styles.FontSizes.Basic16, HorizontalOptions = LayoutOptions.StartAndExpand };
            title.SetDynamicResource(Label.TextColorProperty, "Dark100");
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            var value = new Label { FontSize = Styles.FontSizes.Basic16, HorizontalOptions = LayoutOptions.End };
            value.SetDynamicResource(Label.TextColorProperty, "Accent100");
            value.SetBinding(Label.TextProperty, new Binding(nameof(Value), source: this));

            var summary = new Label { FontSize = Styles.FontSizes.Small14 };
            summary.SetDynamicResource(Label.TextColorProperty, "Gray100");
            summary.SetBinding(Label.TextProperty, new Binding(nameof(SummaryText), source: this));
            // The summary stays hidden while HasSummary is false, even if SummaryText is set.
            summary.SetBinding(IsVisibleProperty, new Binding(nameof(HasSummary), source: this));

            var row = new StackLayout
            {
                Spacing = 2,
                Padding = new Thickness(24, 12),
                Children =
                {
                    new StackLayout { Orientation = StackOrientation.Horizontal, Children = { title, value } },
                    summary
                }
            };
            var open = new TapGestureRecognizer();
            // Tapping the row while the editor is open runs OpenEditor again, which resets the
            // stepper to Value and drops any pending steps.
            open.Tapped += (sender, e) => OpenEditor();
            row.GestureRecognizers.Add(open);

            _stepper = new Stepper { Increment = 1, VerticalOptions = LayoutOptions.Center };
            var pendingValue = new Label { FontSize = Styles.FontSizes.Basic16, VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.StartAndExpand };
            pendingValue.SetDynamicResource(Label.TextColorProperty, "Dark100");
            // The format shows the stepper's double without decimals, so 7.0 reads as "7".
            pendingValue.SetBinding(Label.TextProperty, new Binding(nameof(Stepper.Value), stringFormat: "{0:0}", source: _stepper));

            var cancel = CreateEditorButton(nameof(CancelText), CloseEditor);
            var done = CreateEditorButton(nameof(DoneText), () =>
            {
                // The cast is exact because the stepper starts from an int and moves in steps of
                // 1.
                Value = (int)_stepper.Value;
                CloseEditor();
            });

            // The editor starts hidden, and it sits under the row in the outer stack, so showing
            // it pushes the content below it down.
            _editor = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 24,
                Padding = new Thickness(24, 0, 24, 12),
                IsVisible = false,
                Children = { pendingValue, _stepper, cancel, done }
            };

            Content = new StackLayout { Spacing = 0, Children = { row, _editor } };
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public int Value
        {
            get => (int)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public int MinNumber
        {
            get => (int)GetValue(MinNumberProperty);
            set => SetValue(MinNumberProperty, value);
        }

        public int MaxNumber
        {
            get => (int)GetValue(MaxNumberProperty);
            set => SetValue(MaxNumberProperty, value);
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

        public string DoneText
        {
            get => (string)GetValue(DoneTextProperty);
            set => SetValue(DoneTextProperty, value);
        }

        public string CancelText
        {
            get => (string)GetValue(CancelTextProperty);
            set => SetValue(CancelTextProperty, value);
        }

        /// <summary>
        /// Builds an underlined accent label that acts as a link. Its text is bound by name to a
        /// string property of this control, and a tap runs onTapped.
        /// </summary>
        private Label CreateEditorButton(string textProperty, System.Action onTapped)
        {
            var button = new Label
            {
                FontSize = Styles.FontSizes.Basic16,
                TextDecorations = TextDecorations.Underline,
                VerticalOptions = LayoutOptions.Center
            };
            button.SetDynamicResource(Label.TextColorProperty, "Accent100");
            // textProperty names a property of this control, such as nameof(DoneText), so the
            // label follows later changes to that text.
            button.SetBinding(Label.TextProperty, new Binding(textProperty, source: this));
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) => onTapped();
            button.GestureRecognizers.Add(tap);
            return button;
        }

        /// <summary>
        /// The stepper starts from Value, held within MinNumber and MaxNumber. A stepper refuses a
        /// minimum that is not below its maximum, so the maximum goes first unless it would fall
        /// under the present minimum.
        /// </summary>
        private void OpenEditor()
        {
            // Example: the stepper's range is 200 to 500 and the new bounds are 0 to 10. Ten is
            // not above 200, so the minimum drops to 0 first, and only then can the maximum fall
            // to 10. With new bounds of 200 to 500 from a range of 0 to 100, 500 is above 0, so
            // the maximum is raised before the minimum.
            if (MaxNumber > _stepper.Minimum)
            {
                _stepper.Maximum = MaxNumber;
                _stepper.Minimum = MinNumber;
            }
            else
            {
                _stepper.Minimum = MinNumber;
                _stepper.Maximum = MaxNumber;
            }

            // Value is set after the bounds, so a stepper coerces it into the new range. For
            // example, a Value of 150 with a maximum of 100 shows 100, and Done would store 100.
            _stepper.Value = Value;
            _editor.IsVisible = true;
        }

        /// <summary>
        /// Only hides the editor. The stepper keeps its number, but the next OpenEditor overwrites
        /// it.
        /// </summary>
        private void CloseEditor()
        {
            _editor.IsVisible = false;
        }
    }
}
