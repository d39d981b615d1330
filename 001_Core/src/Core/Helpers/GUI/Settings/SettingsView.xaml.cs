/*
 * Code-behind for a titled view whose XAML layout is compiled at build time.
 */
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsView : ContentViewWithTitle
    {
        public SettingsView()
        {
            // Builds the elements declared in the XAML, so it must run before they are used.
            InitializeComponent();
        }
    }
}
