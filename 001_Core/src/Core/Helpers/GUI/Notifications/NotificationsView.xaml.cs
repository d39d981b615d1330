/*
 * Code-behind for a compiled XAML notifications view that keeps its TitleContent bound to the same
 * context as the view.
 */
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Notifications
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NotificationsView : ContentViewWithTitle
    {
        public NotificationsView()
        {
            InitializeComponent();
            BindingContextChanged += OnBindingContextChanged;
        }

        private void OnBindingContextChanged(object sender, System.EventArgs e)
        {
            // Copied on every change, so TitleContent's bindings resolve against the view's
            // current context.
            TitleContent.BindingContext = BindingContext;
        }
    }
}
