/*
 * Base page for content pages: the constructor turns on the iOS safe area, loads the XAML and
 * blanks the back-button title, and three bindable flags are exposed for derived pages and
 * bindings to set. Of the three, only the toolbar flag acts in this class, through its change
 * callback.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.CommonViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public abstract partial class BaseContentPage : ContentPage
    {
        public static BindableProperty IsToolBarAvailableProperty = BindableProperty.Create(nameof(IsToolBarAvailable), typeof(bool), typeof(BaseContentPage), true, BindingMode.Default, propertyChanged: IsToolBarAvailablePropertyChanged);
        /// <summary>
        /// Both of these flags are one-way, with defaults true and false; this class only stores
        /// them.
        /// </summary>
        public static BindableProperty IsLandscapeOrientationAvailableProperty = BindableProperty.Create(nameof(IsLandscapeOrientationAvailable), typeof(bool), typeof(BaseContentPage), true, BindingMode.OneWay);
        public static BindableProperty IsAdjustableForKeyboardProperty = BindableProperty.Create(nameof(IsAdjustableForKeyboard), typeof(bool), typeof(BaseContentPage), false, BindingMode.OneWay);

        protected BaseContentPage()
        {
            // Keeps page content inside the iOS safe area; the platform-specific call has no
            // effect on other platforms.
            On<iOS>().SetUseSafeArea(true);

            InitializeComponent();
            // An empty title leaves the back button with no text when this page is the previous
            // one in a NavigationPage.
            Xamarin.Forms.NavigationPage.SetBackButtonTitle(this, string.Empty);
        }

        public bool IsToolBarAvailable
        {
            get => (bool)GetValue(IsToolBarAvailableProperty);
            set => SetValue(IsToolBarAvailableProperty, value);
        }

        public bool IsLandscapeOrientationAvailable
        {
            get => (bool)GetValue(IsLandscapeOrientationAvailableProperty);
            set => SetValue(IsLandscapeOrientationAvailableProperty, value);
        }

        public bool IsAdjustableForKeyboard
        {
            get => (bool)GetValue(IsAdjustableForKeyboardProperty);
            set => SetValue(IsAdjustableForKeyboardProperty, value);
        }

        /// <summary>
        /// Only a change to false acts: clearing ToolbarItems removes all items, and setting the
        /// flag back to true does not restore them.
        /// </summary>
        private static void IsToolBarAvailablePropertyChanged(BindableObject bindable, object oldvalue, object newvalue)
        {
            if ((bool)newvalue)
            {
                return;
            }

            (bindable as BaseContentPage)?.ToolbarItems.Clear();
        }
    }
}
