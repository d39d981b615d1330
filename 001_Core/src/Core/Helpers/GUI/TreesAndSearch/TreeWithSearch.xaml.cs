using System;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.TreesAndSearch
{
    /// <summary>
    /// Search field over the channel tree of a ChannelSearchBaseViewModel: the tree while the field
    /// is empty, the list of found items while something is typed.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TreeWithSearch : ContentView
    {
        /// <summary>
        /// Run with the camera node tapped in the tree; unset, a tap on a camera does nothing.
        /// </summary>
        public static readonly BindableProperty OpenCameraCommandProperty = BindableProperty.Create(
            nameof(OpenCameraCommand), typeof(ICommand), typeof(TreeWithSearch));

        /// <summary>
        /// True while the search field has the focus, that is while the keyboard is up for it.
        /// </summary>
        public static readonly BindableProperty IsKeyboardVisibleProperty = BindableProperty.Create(
            nameof(IsKeyboardVisible), typeof(bool), typeof(TreeWithSearch), false);

        public TreeWithSearch()
        {
            InitializeComponent();
        }

        public ICommand OpenCameraCommand
        {
            get => (ICommand)GetValue(OpenCameraCommandProperty);
            set => SetValue(OpenCameraCommandProperty, value);
        }

        public bool IsKeyboardVisible
        {
            get => (bool)GetValue(IsKeyboardVisibleProperty);
            set => SetValue(IsKeyboardVisibleProperty, value);
        }

        /// <summary>
        /// Takes the focus from the search field, which hides the keyboard.
        /// </summary>
        public void HideKeyboard()
        {
            SearchField.Unfocus();
        }

        private void OnSearchBarFocusChanged(object sender, FocusEventArgs e)
        {
            IsKeyboardVisible = e.IsFocused;
        }

        /// <summary>
        /// The results are already listed while typing, so the keyboard's search key only closes
        /// the keyboard.
        /// </summary>
        private void OnSearchButtonPressed(object sender, EventArgs e)
        {
            HideKeyboard();
        }
    }
}
