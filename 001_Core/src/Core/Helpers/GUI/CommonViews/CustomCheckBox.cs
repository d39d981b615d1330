using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// Three-state check box for tree nodes: IsChecked is null when only some of a node's children
    /// are checked. The platform renderer draws it in Color and writes the user's taps back to
    /// IsChecked, which binds two-way.
    /// </summary>
    public class CustomCheckBox : View
    {
        public static readonly BindableProperty IsCheckedProperty = BindableProperty.Create(nameof(IsChecked), typeof(bool?), typeof(CustomCheckBox), false, BindingMode.TwoWay);
        public static readonly BindableProperty ColorProperty = BindableProperty.Create(nameof(Color), typeof(Color), typeof(CustomCheckBox), Color.Default);

        public bool? IsChecked
        {
            get => (bool?)GetValue(IsCheckedProperty);
            set => SetValue(IsCheckedProperty, value);
        }

        public Color Color
        {
            get => (Color)GetValue(ColorProperty);
            set => SetValue(ColorProperty, value);
        }
    }
}
