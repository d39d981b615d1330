/*
 * Declares a page derived from BaseContentPage whose content comes from XAML compiled at build
 * time.
 */
using Core.Helpers.GUI.CommonViews;
using Core.Helpers.GUI.Servers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Core.Helpers.GUI.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PushSettingsPage : BaseContentPage
    {
        public PushSettingsPage()
        {
            // Builds the controls declared in XAML; none of them exist before this call.
            InitializeComponent();
        }
    }
}
