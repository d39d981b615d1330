/*
 * Page code-behind deriving from BaseContentPage, with its XAML compiled at build time.
 */
using Core.Helpers.GUI.CommonViews;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsPage : BaseContentPage
    {
        public SettingsPage()
        {
            // Builds the XAML-declared controls; they cannot be used before this runs.
            InitializeComponent();
        }
    }
}
