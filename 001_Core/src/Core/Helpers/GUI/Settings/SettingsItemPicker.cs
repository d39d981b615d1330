/*
 * A ClickableFrame styled as a 48-unit settings row, with the name on the left and the chosen
 * value in accent colour at the right end. The frame's own command is bound to SelectItemCommand,
 * so a tap runs whatever command is bound there. The row holds no selection of its own.
 * SelectedItemName changes only when the command's owner updates the value bound to it.
 */
using System.Windows.Input;
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;

namespace Core.Helpers.GUI.Settings
{
    /// <summary>
    /// Settings row for a choice among several values: ItemName with the chosen SelectedItemName
    /// after it. A tap runs SelectItemCommand, which offers the values.
    /// </summary>
    public class SettingsItemPicker : ClickableFrame
    {
        public static readonly BindableProperty ItemNameProperty = BindableProperty.Create(nameof(ItemName), typeof(string), typeof(SettingsItemPicker), default(string));
        public static readonly BindableProperty SelectedItemNameProperty = BindableProperty.Create(nameof(SelectedItemName), typeof(string), typeof(SettingsItemPicker), default(string));
        public static readonly BindableProperty SelectItemCommandProperty = BindableProperty.Create(nameof(SelectItemCommand), typeof(ICommand), typeof(SettingsItemPicker), default(ICommand));

        public SettingsItemPicker()
        {
            HasShadow = false;
            Padding = new Thickness(24, 0, 16, 0);
            HeightRequest = 48;
            // Colours come from dynamic resources, so a change to the resource dictionary
            // recolours the row without rebuilding it.
            SetDynamicResource(BackgroundColorProperty, "White100");
            SetDynamicResource(BackgroundColorOnReleasedProperty, "White100");
            // While pressed the row shows Gray20, and on release it returns to White100, the same
            // colour as its resting background.
            SetDynamicResource(BackgroundColorOnPressedProperty, "Gray20");
            // Binding to this control's property means that a command replaced after construction
            // still reaches the frame.
            SetBinding(CommandProperty, new Binding(nameof(SelectItemCommand), source: this));

            var itemName = new Label
            {
                FontSize = Styles.FontSizes.Basic16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand
            };
            itemName.SetDynamicResource(Label.TextColorProperty, "Dark100");
            itemName.SetBinding(Label.TextProperty, new Binding(nameof(ItemName), source: this));

            var selectedItemName = new Label
            {
                FontSize = Styles.FontSizes.Basic16,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End
            };
            selectedItemName.SetDynamicResource(Label.TextColorProperty, "Accent100");
            selectedItemName.SetBinding(Label.TextProperty, new Binding(nameof(SelectedItemName), source: this));

            Content = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                Children = { itemName, selectedItemName }
            };
        }

        public string ItemName
        {
            get => (string)GetValue(ItemNameProperty);
            set => SetValue(ItemNameProperty, value);
        }

        public string SelectedItemName
        {
            get => (string)GetValue(SelectedItemNameProperty);
            set => SetValue(SelectedItemNameProperty, value);
        }

        public ICommand SelectItemCommand
        {
            get => (ICommand)GetValue(SelectItemCommandProperty);
            set => SetValue(SelectItemCommandProperty, value);
        }
    }
}
