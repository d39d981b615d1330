using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.SearchTab
{
    /// <summary>
    /// The search tab of the main page; its view model is a ChannelSelectorVm.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChannelSelector : ContentView
    {
        /// <summary>
        /// True while the search field has the keyboard; the main page hides its tab bar meanwhile.
        /// </summary>
        public static readonly BindableProperty IsKeyboardVisibleProperty = BindableProperty.Create(
            nameof(IsKeyboardVisible), typeof(bool), typeof(ChannelSelector), false);

        public ChannelSelector()
        {
            InitializeComponent();

            SetBinding(IsKeyboardVisibleProperty, new Binding(nameof(SearchTree.IsKeyboardVisible), source: SearchTree));
        }

        public bool IsKeyboardVisible
        {
            get => (bool)GetValue(IsKeyboardVisibleProperty);
            set => SetValue(IsKeyboardVisibleProperty, value);
        }

        /// <summary>
        /// The tab switcher hides the tabs that are not shown. Leaving the tab closes the keyboard
        /// and drops a camera choice for a cell that was not finished.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName != nameof(IsVisible) || IsVisible)
            {
                return;
            }

            SearchTree?.HideKeyboard();
            (BindingContext as ChannelSelectorVm)?.OnHidden();
        }
    }
}
