/*
 * Code-behind for a settings page built on BaseContentPage, with its XAML compiled at build time.
 */
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.Localization;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ApplicationSettingsPage : BaseContentPage
    {
        public ApplicationSettingsPage()
        {
            // Builds the controls from the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
