/*
 * Code-behind for a page built from compiled XAML, extending BaseContentPage with no logic of its
 * own.
 */
namespace Core.Helpers.GUI.Settings
{
    using Core.Helpers.GUI.CommonViews;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FeedbackSettingsPage : BaseContentPage
    {
        public FeedbackSettingsPage()
        {
            // Creates the controls declared in the XAML, so it must run before they are used.
            InitializeComponent();
        }
    }
}
