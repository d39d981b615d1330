// Stands in for Sharpnado's tab items, as MainTabbedPage.xaml uses them: a Style for BottomTabItem
// sets TabItem.SelectedTabColor, TabTextItem.UnselectedLabelColor, BottomTabItem.UnselectedIconColor,
// IconSize=22 and IsTextVisible=False; each BottomTabItem sets IconImageSource (and one its own
// GestureRecognizers); the TabButton sets ButtonHeightRequest, IconImageSource, TapCommand and
// IsVisible, and its IsEnabled is set from code. The project's ServerTabItem derives from TabItem.
// A tap on a tab selects it in its TabHostView (that handling is added with the tab to the host,
// after the tab's own recognizers); a tap on the TabButton runs TapCommand instead, since a
// TabButton is never selected and is not counted in the host's SelectedIndex.
using System.Windows.Input;
using Xamarin.Forms;

namespace Sharpnado.Presentation.Forms.CustomViews.Tabs
{
    public abstract class TabItem : ContentView
    {
        public static readonly BindableProperty SelectedTabColorProperty = BindableProperty.Create(
            nameof(SelectedTabColor), typeof(Color), typeof(TabItem), Color.Default);

        public static readonly BindableProperty IsSelectedProperty = BindableProperty.Create(
            nameof(IsSelected), typeof(bool), typeof(TabItem), false,
            propertyChanged: (b, o, n) =>
            {
                var tab = (TabItem)b;
                if ((bool)n)
                    tab.Host?.OnTabSelected(tab);
            });

        private readonly TapGestureRecognizer _tap = new TapGestureRecognizer();
        private TabHostView _host;

        protected TabItem()
        {
            _tap.Tapped += (s, e) =>
            {
                if (IsEnabled)
                    OnTapped();
            };
        }

        public Color SelectedTabColor
        {
            get => (Color)GetValue(SelectedTabColorProperty);
            set => SetValue(SelectedTabColorProperty, value);
        }

        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }

        /// <summary>
        /// The TabHostView whose Tabs hold this item, if any. The tab's tap handling comes with it,
        /// after the tab's own recognizers, as the library adds it when the tab is added.
        /// </summary>
        internal TabHostView Host
        {
            get => _host;
            set
            {
                GestureRecognizers.Remove(_tap);
                if (value != null)
                    GestureRecognizers.Add(_tap);
                _host = value;
            }
        }

        internal virtual bool IsSelectable => true;

        internal virtual void OnTapped()
        {
            if (IsSelectable)
                IsSelected = true;
        }
    }

    public abstract class TabTextItem : TabItem
    {
        public static readonly BindableProperty UnselectedLabelColorProperty = BindableProperty.Create(
            nameof(UnselectedLabelColor), typeof(Color), typeof(TabTextItem), Color.Default);

        public Color UnselectedLabelColor
        {
            get => (Color)GetValue(UnselectedLabelColorProperty);
            set => SetValue(UnselectedLabelColorProperty, value);
        }
    }

    /// <summary>A bottom-bar tab showing its icon, IconSize square.</summary>
    public class BottomTabItem : TabTextItem
    {
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(
            nameof(IconImageSource), typeof(ImageSource), typeof(BottomTabItem));

        public static readonly BindableProperty UnselectedIconColorProperty = BindableProperty.Create(
            nameof(UnselectedIconColor), typeof(Color), typeof(BottomTabItem), Color.Default);

        public static readonly BindableProperty IconSizeProperty = BindableProperty.Create(
            nameof(IconSize), typeof(double), typeof(BottomTabItem), 30d);

        public static readonly BindableProperty IsTextVisibleProperty = BindableProperty.Create(
            nameof(IsTextVisible), typeof(bool), typeof(BottomTabItem), true);

        public BottomTabItem()
        {
            var icon = new Image { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconImageSource), source: this));
            icon.SetBinding(WidthRequestProperty, new Binding(nameof(IconSize), source: this));
            icon.SetBinding(HeightRequestProperty, new Binding(nameof(IconSize), source: this));
            Content = icon;
        }

        public ImageSource IconImageSource
        {
            get => (ImageSource)GetValue(IconImageSourceProperty);
            set => SetValue(IconImageSourceProperty, value);
        }

        public Color UnselectedIconColor
        {
            get => (Color)GetValue(UnselectedIconColorProperty);
            set => SetValue(UnselectedIconColorProperty, value);
        }

        public double IconSize
        {
            get => (double)GetValue(IconSizeProperty);
            set => SetValue(IconSizeProperty, value);
        }

        public bool IsTextVisible
        {
            get => (bool)GetValue(IsTextVisibleProperty);
            set => SetValue(IsTextVisibleProperty, value);
        }
    }

    /// <summary>A button among the tabs: never selected, a tap runs TapCommand.</summary>
    public class TabButton : TabItem
    {
        public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(
            nameof(IconImageSource), typeof(ImageSource), typeof(TabButton));

        public static readonly BindableProperty ButtonHeightRequestProperty = BindableProperty.Create(
            nameof(ButtonHeightRequest), typeof(double), typeof(TabButton), -1d);

        public static readonly BindableProperty TapCommandProperty = BindableProperty.Create(
            nameof(TapCommand), typeof(ICommand), typeof(TabButton));

        public TabButton()
        {
            var icon = new Image { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
            icon.SetBinding(Image.SourceProperty, new Binding(nameof(IconImageSource), source: this));
            icon.SetBinding(HeightRequestProperty, new Binding(nameof(ButtonHeightRequest), source: this));
            Content = icon;
        }

        public ImageSource IconImageSource
        {
            get => (ImageSource)GetValue(IconImageSourceProperty);
            set => SetValue(IconImageSourceProperty, value);
        }

        public double ButtonHeightRequest
        {
            get => (double)GetValue(ButtonHeightRequestProperty);
            set => SetValue(ButtonHeightRequestProperty, value);
        }

        public ICommand TapCommand
        {
            get => (ICommand)GetValue(TapCommandProperty);
            set => SetValue(TapCommandProperty, value);
        }

        internal override bool IsSelectable => false;

        internal override void OnTapped()
        {
            if (TapCommand?.CanExecute(null) == true)
                TapCommand.Execute(null);
        }
    }
}
