/*
 * Builds a two-column grid in code: the icon sits in the auto-width column, and the title, entry
 * and warning are stacked in the wide one. Every inner control binds with source: this to this
 * view's bindable properties. Text is two-way on both the property and the entry binding, so
 * typing updates the bound model and a model change updates the entry. The warning's text and its
 * visibility are separate properties, so a message can stay set while HasWarning hides it.
 */
using System;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Labelled text field of the editor pages: Icon on the left, Title above the entry and, while
    /// HasWarning is set, Warning under it. Text binds two-way. Focused is raised when the entry
    /// inside gets the focus, so behaviours attached to the field can react to it.
    /// </summary>
    public class InputField : ContentView
    {
        public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(InputField), default(string));
        /// <summary>
        /// Two-way by default, so a plain Text binding in XAML writes typed text back without
        /// naming a mode.
        /// </summary>
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(InputField), default(string), BindingMode.TwoWay);
        public static readonly BindableProperty IconProperty = BindableProperty.Create(nameof(Icon), typeof(ImageSource), typeof(InputField), default(ImageSource));
        public static readonly BindableProperty WarningProperty = BindableProperty.Create(nameof(Warning), typeof(string), typeof(InputField), default(string));
        public static readonly BindableProperty HasWarningProperty = BindableProperty.Create(nameof(HasWarning), typeof(bool), typeof(InputField), false);
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create(nameof(IsPassword), typeof(bool), typeof(InputField), false);
        /// <summary>
        /// Passed on to the entry, so a page can ask for a numeric or email keyboard for this
        /// field.
        /// </summary>
        public static readonly BindableProperty KeyboardProperty = BindableProperty.Create(nameof(Keyboard), typeof(Keyboard), typeof(InputField), Keyboard.Default);

        public InputField()
        {
            var icon = new TintedImage { VerticalOptions = LayoutOptions.Center };
            icon.SetDynamicResource(TintedImage.TintColorProperty, "Gray100");
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(Icon), source: this));

            var title = new Label { FontSize = Styles.FontSizes.Small12 };
            title.SetDynamicResource(Label.TextColorProperty, "Gray100");
            title.SetBinding(Label.TextProperty, new Binding(nameof(Title), source: this));

            var entry = new Entry { FontSize = Styles.FontSizes.Basic16 };
            entry.SetDynamicResource(Entry.TextColorProperty, "Dark100");
            entry.SetBinding(Entry.TextProperty, new Binding(nameof(Text), BindingMode.TwoWay, source: this));
            entry.SetBinding(Entry.IsPasswordProperty, new Binding(nameof(IsPassword), source: this));
            entry.SetBinding(InputView.KeyboardProperty, new Binding(nameof(Keyboard), source: this));
            // Re-raised with this view as sender through the new Focused event. Code holding the
            // field as a VisualElement subscribes to the hidden base event instead and is not told
            // of the entry's focus.
            entry.Focused += (sender, e) => Focused?.Invoke(this, e);

            var warning = new Label { FontSize = Styles.FontSizes.Small12 };
            warning.SetDynamicResource(Label.TextColorProperty, "Red100");
            warning.SetBinding(Label.TextProperty, new Binding(nameof(Warning), source: this));
            // Visibility follows HasWarning alone, whatever Warning holds.
            warning.SetBinding(IsVisibleProperty, new Binding(nameof(HasWarning), source: this));

            var layout = new Grid
            {
                Padding = new Thickness(24, 0),
                ColumnSpacing = 16,
                RowSpacing = 0,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = GridLength.Auto },
                    new ColumnDefinition { Width = GridLength.Star }
                }
            };
            // The title alone fills row 0, so the icon in row 1 lines up with the entry rather
            // than with the title above it.
            layout.Children.Add(title, 1, 0);
            layout.Children.Add(icon, 0, 1);
            layout.Children.Add(entry, 1, 1);
            // In the same column as the entry, so the warning text starts where the typed text
            // starts.
            layout.Children.Add(warning, 1, 2);
            Content = layout;
        }

        /// <summary>
        /// The entry inside got the focus.
        /// </summary>
        public new event EventHandler<FocusEventArgs> Focused;

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public ImageSource Icon
        {
            get => (ImageSource)GetValue(IconProperty);
            set => SetValue(IconProperty, value);
        }

        public string Warning
        {
            get => (string)GetValue(WarningProperty);
            set => SetValue(WarningProperty, value);
        }

        public bool HasWarning
        {
            get => (bool)GetValue(HasWarningProperty);
            set => SetValue(HasWarningProperty, value);
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set => SetValue(IsPasswordProperty, value);
        }

        public Keyboard Keyboard
        {
            get => (Keyboard)GetValue(KeyboardProperty);
            set => SetValue(KeyboardProperty, value);
        }
    }
}
