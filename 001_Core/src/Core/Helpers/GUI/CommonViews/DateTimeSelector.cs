/*
 * Holds two layouts in one column and switches between them with DateTimeIsSelected. The
 * constructor builds both layouts and binds their controls to this control's bindable properties.
 * OnDateTimeIsSelectedChanged then flips their visibility whenever the flag changes. Inside the
 * control, only the tap on the unselected row sets the flag; it returns to false only through the
 * binding or a direct set. Picker edits flow back through two-way bindings to Date and Time as
 * separate values, and combining them is left to the bound model.
 */
using System;
using Plugin.CrossPlatformTintedImage.Abstractions;
using Xamarin.Forms;

namespace Core.Helpers.GUI.CommonViews
{
    /// <summary>
    /// One bound of a time filter. Unselected it offers NonSelectedText, and a tap selects it;
    /// selected it shows SelectedText with a date and a time picker. Date, Time and
    /// DateTimeIsSelected bind two-way.
    /// </summary>
    public class DateTimeSelector : ContentView
    {
        /// <summary>
        /// The default DateTime.Today is evaluated once, when the type is initialised, and is
        /// shared by every instance until Date is bound or set.
        /// </summary>
        public static readonly BindableProperty DateProperty = BindableProperty.Create(nameof(Date), typeof(DateTime), typeof(DateTimeSelector), DateTime.Today, BindingMode.TwoWay);
        /// <summary>
        /// A time of day, 00:00 by default, kept apart from Date.
        /// </summary>
        public static readonly BindableProperty TimeProperty = BindableProperty.Create(nameof(Time), typeof(TimeSpan), typeof(DateTimeSelector), default(TimeSpan), BindingMode.TwoWay);
        /// <summary>
        /// Bindable properties call propertyChanged only when the value changes, so the initial
        /// false never reaches the handler.
        /// </summary>
        public static readonly BindableProperty DateTimeIsSelectedProperty = BindableProperty.Create(nameof(DateTimeIsSelected), typeof(bool), typeof(DateTimeSelector), false, BindingMode.TwoWay, propertyChanged: OnDateTimeIsSelectedChanged);
        public static readonly BindableProperty SelectedTextProperty = BindableProperty.Create(nameof(SelectedText), typeof(string), typeof(DateTimeSelector), default(string));
        public static readonly BindableProperty NonSelectedTextProperty = BindableProperty.Create(nameof(NonSelectedText), typeof(string), typeof(DateTimeSelector), default(string));

        private readonly View _nonSelectedLayout;
        private readonly View _selectedLayout;

        public DateTimeSelector()
        {
            var calendarIcon = new TintedImage { Source = "icon_calendar18px", VerticalOptions = LayoutOptions.Center };
            calendarIcon.SetDynamicResource(TintedImage.TintColorProperty, "Accent100");

            var nonSelectedText = new Label
            {
                FontSize = Styles.FontSizes.Basic16,
                TextDecorations = TextDecorations.Underline,
                VerticalOptions = LayoutOptions.Center
            };
            nonSelectedText.SetDynamicResource(Label.TextColorProperty, "Accent100");
            nonSelectedText.SetBinding(Label.TextProperty, new Binding(nameof(NonSelectedText), source: this));

            var select = new TapGestureRecognizer();
            // Only selects; there is no control inside the view that clears the flag again.
            select.Tapped += (sender, e) => DateTimeIsSelected = true;
            _nonSelectedLayout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                Spacing = 16,
                HeightRequest = 48,
                Children = { calendarIcon, nonSelectedText },
                GestureRecognizers = { select }
            };

            var selectedText = new Label { FontSize = Styles.FontSizes.Small14 };
            selectedText.SetDynamicResource(Label.TextColorProperty, "Gray100");
            selectedText.SetBinding(Label.TextProperty, new Binding(nameof(SelectedText), source: this));

            var datePicker = new DatePicker { Format = "dd.MM.yyyy", FontSize = Styles.FontSizes.Basic16 };
            datePicker.SetDynamicResource(DatePicker.TextColorProperty, "Dark100");
            // Two-way, so a picked date updates Date, and a model change to Date moves the picker.
            datePicker.SetBinding(DatePicker.DateProperty, new Binding(nameof(Date), BindingMode.TwoWay, source: this));

            var timePicker = new TimePicker { Format = "HH:mm", FontSize = Styles.FontSizes.Basic16 };
            timePicker.SetDynamicResource(TimePicker.TextColorProperty, "Dark100");
            timePicker.SetBinding(TimePicker.TimeProperty, new Binding(nameof(Time), BindingMode.TwoWay, source: this));

            // Starts hidden to match the initial DateTimeIsSelected of false, because the change
            // handler does not run for the default value.
            _selectedLayout = new StackLayout
            {
                Spacing = 0,
                IsVisible = false,
                Children =
                {
                    selectedText,
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 24,
                        Children = { datePicker, timePicker }
                    }
                }
            };

            Padding = new Thickness(20, 8);
            Content = new StackLayout { Spacing = 0, Children = { _nonSelectedLayout, _selectedLayout } };
        }

        public DateTime Date
        {
            get => (DateTime)GetValue(DateProperty);
            set => SetValue(DateProperty, value);
        }

        public TimeSpan Time
        {
            get => (TimeSpan)GetValue(TimeProperty);
            set => SetValue(TimeProperty, value);
        }

        public bool DateTimeIsSelected
        {
            get => (bool)GetValue(DateTimeIsSelectedProperty);
            set => SetValue(DateTimeIsSelectedProperty, value);
        }

        public string SelectedText
        {
            get => (string)GetValue(SelectedTextProperty);
            set => SetValue(SelectedTextProperty, value);
        }

        public string NonSelectedText
        {
            get => (string)GetValue(NonSelectedTextProperty);
            set => SetValue(NonSelectedTextProperty, value);
        }

        private static void OnDateTimeIsSelectedChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var selector = (DateTimeSelector)bindable;
            var isSelected = (bool)newValue;
            // After each change exactly one of the two layouts is visible, e.g. true shows the
            // pickers and hides the underlined prompt.
            selector._selectedLayout.IsVisible = isSelected;
            selector._nonSelectedLayout.IsVisible = !isSelected;
        }
    }
}
