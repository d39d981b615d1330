/*
 * Xamarin.Forms page whose only code loads its build-time-compiled XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Core.Helpers.GUI.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class VideoSettingsPage : GUI.CommonViews.BaseContentPage
    {
        public VideoSettingsPage()
        {
            // Without this call, the XAML-defined controls are never created.
            InitializeComponent();
        }
    }
}
